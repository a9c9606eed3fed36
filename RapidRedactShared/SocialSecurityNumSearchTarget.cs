using System.Collections.Generic;

namespace RapidRedact
{
    /// <summary>
    /// Matches nine digits in 3-2-4 groups. The backreference makes both separators agree, so
    /// "123-45-6789" matches but "123-45.6789" does not.
    /// </summary>
    public class SocialSecurityNumSearchTarget : CannedSearchTarget
    {
        // SSN starting in 000 or 9xx cannot be a valid SSN.
        //RapidRedact uses the SocialSecurityNumber regex from the RedactionExpression class.
        private static string pattern = @"\b(?!000)(?!9\d{2})\d{3}([ .-]?)(?!00)\d{2}\1(?!0000)\d{4}\b";
        public static readonly string CannedSearchTargetName = "Social Security Numbers";
        public static readonly string redactionSource = "SocialSecurityNumber";

        public SocialSecurityNumSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, pattern, exemptionCodes, showLine)
        {
            Name = CannedSearchTargetName;
            RedactionSource = redactionSource;
            // TargetCode reuses the redaction source string.
            TargetCode = redactionSource;
        }
    }
}

/*
 * Defines the canned email-address target: a fixed pattern goes to the CannedSearchTarget
 * constructor, which compiles it and rejects an empty pattern. The constructor then sets the
 * display name, and uses the source string as both the redaction source and the target code.
 */
using System.Collections.Generic;

namespace RapidRedact
{
    public class EmailAddressSearchTarget : CannedSearchTarget
    {
        public static readonly string CannedSearchTargetName = "Email Addresses";
        //RapidRedact uses the SimpleEmailAddress regex from the RedactionExpression class.
        private static string pattern = @"\b[^\s]+@[^\.][^\s]{1,}\.[A-Za-z]{2,10}\b";
        public static readonly string redactionSource = "EmailAddress";

        public EmailAddressSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, pattern, exemptionCodes, showLine)
        {
            Name = CannedSearchTargetName;
            RedactionSource = redactionSource;
            TargetCode = redactionSource;
        }
    }
}

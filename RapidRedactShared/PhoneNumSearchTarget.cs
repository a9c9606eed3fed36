using System.Collections.Generic;

namespace RapidRedact
{
    // This is an apparently-American phone number;
    // it allows parentheses around the first 3 digits;
    // it allows any kind of space, hyphen, dot or slash between sections;
    // it requires 3 digits, then 3 more, then 4;
    // it requires a word boundary both before and after.
    // A 10-digit string (maybe in quotes, maybe with non-breaking spaces) will match,
    // as will 10 digits with spaces, hyphens, dots and/or slashes in any locations;
    // more than 10 digits won’t match; 11 or more consecutive ones, or with only spaces, etc. between,
    // fail because of the word boundary requirements.
    public class PhoneNumSearchTarget : CannedSearchTarget
    {
        //RapidRedact uses the USTelephone regex from the RedactionExpression class.
        private static string pattern = @"((\(\d{3}\)?)|(\b\d{3}))([\s-./]?)(\d{3})([\s-./]?)(\d{4})\b";
        public static readonly string CannedSearchTargetName = "US Phone Numbers";
        public static readonly string redactionSource = "US_PhoneNumber";

        /// <summary>
        /// The pattern is fixed. Only the id, exemption codes and showLine vary between instances.
        /// </summary>
        public PhoneNumSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, pattern, exemptionCodes, showLine)
        {
            // These are set after the base constructor runs, so they replace whatever it assigned;
            // RedactionSource and TargetCode share one value.
            Name = CannedSearchTargetName;
            RedactionSource = redactionSource;
            TargetCode = redactionSource;
        }
    }
}

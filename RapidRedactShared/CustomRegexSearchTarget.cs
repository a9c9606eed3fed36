using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    /// <summary>
    /// A user-named target. Its name is used as both Name and TargetCode, while RedactionSource is
    /// always "CustomRegularExpression".
    /// </summary>
    public class CustomRegexSearchTarget : SearchTarget
    {
        public static readonly string redactionSource = "CustomRegularExpression";

        /// <summary>
        /// Defaults to case-sensitive matching.
        /// </summary>
        public CustomRegexSearchTarget(
            System.Guid id,
            string name,
            string regexPattern,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            :this(id, name, regexPattern, true, exemptionCodes, showLine)
        {
        }

        /// <summary>
        /// IgnoreCase is added only when caseSensitive is false. The pattern is compiled in the
        /// base call, so a malformed pattern throws from Regex before the checks below.
        /// </summary>
        public CustomRegexSearchTarget(
            System.Guid id,
            string name,
            string regexPattern,
            bool caseSensitive,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, 
                  caseSensitive?new Regex(regexPattern):new Regex(regexPattern, RegexOptions.IgnoreCase),
                  exemptionCodes, showLine)
        {
            // Rejects an empty pattern, which Regex itself would accept.
            if (regexPattern == null || regexPattern.Length == 0)
            {
                throw new System.ArgumentException("Cannot make a custom regular expression redaction target without target text");
            }
            this.regexPattern = regexPattern;
            this.caseSensitive = caseSensitive;
            RedactionSource = redactionSource;

            // The old app parses out the name from the string passed indicating the target type,
            // but here the name is just a stored string, passsed into the constructor. 
            Name = name;

            // The TargetCode mechanism isn’t used very broadly yet, but the way to use it for this case presumably
            // will be to look for it in the regex target element, EG:
            // <Regex targetCode="foo">
            // Hard-coding the name to the target code seems like it will simplify the XML,
            // because the RedactionSource and the Target Code will be identical. 
            TargetCode = name;
        }

        private string regexPattern;
        private bool caseSensitive;

        public bool IsCaseSensitive
        {
            get
            {
                return caseSensitive;
            }
        }
    }
}

using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    /// <summary>
    /// API targets need to have code names, but there's no code name item in SearchTarget. 
    /// Add classes for the Canned targets from the RedTrap GUI, with constants for the names.
    /// </summary>
    public class CreditCardNumSearchTarget : CannedSearchTarget
    {
        /// <summary>
        /// This regex covers the common credit card number formats,
        /// plus the boundary assertions added in the case of RapidRedact.
        ///
        /// The boundary regex is a lookbehind {(?<=\D)|\b} followed by an alternation of the credit card regexes {(?:A)|(?:B)}. 
        /// Credit card regexes are: 
        ///     (1\d\d(?:\d[- ]?){12}),
        ///     (3[0689]\d(?:\d[- ]?){11}),
        ///     (35\d(?:\d[- ]?){13}),
        ///     (3[47]\d(?:\d[- ]?){12}),
        ///     (4\d\d(?:\d[- ]?){10}), 
        ///     (4\d\d(?:\d[- ]?){13}),
        ///     (4\d\d(?:\d[- ]?){16}), 
        ///     and ([56]\d\d(?:\d[- ]?){9,16}).
        /// These are followed by lookahead +  alternation {(?=\D)|\b}.
        /// </summary>
        private const string Pattern = @"(?:(?<=\D)|\b)((?:1\d\d(?:\d[- ]?){12})|(?:3[0689]\d(?:\d[- ]?){11})|(?:35\d(?:\d[- ]?){13})|(?:3[47]\d(?:\d[- ]?){12})|(?:4\d\d(?:\d[- ]?){10})|(?:4\d\d(?:\d[- ]?){13})|(?:4\d\d(?:\d[- ]?){16})|(?:[56]\d\d(?:\d[- ]?){9,16}))(?:(?=\D)|\b)";

        public static readonly string CannedSearchTargetName = "Credit Card Numbers";
        public static readonly string redactionSource = "CreditCardNumber";

        /// <summary>
        /// RedactionSource and TargetCode both take redactionSource, so GetName maps either of them
        /// back to CannedSearchTargetName.
        /// </summary>
        public CreditCardNumSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, Pattern, exemptionCodes, showLine)
        {
            RedactionSource = redactionSource;
            Name = CannedSearchTargetName;
            TargetCode = redactionSource;
        }

        /// <summary>
        /// Only regex matches that also pass the Luhn check are returned, so a digit run of the
        /// right shape can still be dropped.
        /// </summary>
        public override IEnumerable<SearchResult> Search(string text)
        {
            List<SearchResult> results;

            results = GetSearchResults(text);

            // Remove any results that aren't valid credit card numbers.
            results.RemoveAll(IsInvalidChecksum);

            return results;
        }

        /// <summary>
        /// Returns true for results to remove. The spaces and hyphens that the pattern allows are
        /// stripped before the check, e.g. "4111-1111-1111-1111" is checked as 4111111111111111,
        /// which passes.
        /// </summary>
        private static bool IsInvalidChecksum(SearchResult result)
        {
            StringBuilder builder;
            string candidate;

            builder = new StringBuilder();
            candidate = result.Match.Value;
            for (int i = 0; i < candidate.Length; ++i)
            {
                char c;
                c = candidate[i];
                if (char.IsDigit(c))
                {
                    builder.Append(c);
                }
            }
            return !IsValidCreditCardNumber(builder.ToString());
        }
    }
}

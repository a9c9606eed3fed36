/*
 * Finds runs of exactly nine digits between word boundaries; Search then drops each match whose
 * digits fail the Luhn check in IsValidCreditCardNumber.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    public class FigiCardNumSearchTarget : CannedSearchTarget
    {
        private static string pattern = @"\b\d{9}\b";
        public static readonly string CannedSearchTargetName = "FIGI Card Numbers";
        public static readonly string redactionSource = "FigiCardNumber";

        public FigiCardNumSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, pattern, exemptionCodes, showLine)
        {
            Name = CannedSearchTargetName;
            RedactionSource = redactionSource;
            TargetCode = redactionSource;
        }

        public override IEnumerable<SearchResult> Search(string text)
        {
            List<SearchResult> results;

            results = GetSearchResults(text);

            // Remove any results that aren't FIGI numbers.
            results.RemoveAll(IsInvalidChecksum);

            return results;
        }

        private static bool IsInvalidChecksum(SearchResult result)
        {
            // The match is all digits, so it is checked as it is. With nine digits the 2nd, 4th,
            // 6th and 8th are doubled, so 123456782 sums to 40 and stays, while 123456789 sums to
            // 47 and is dropped.
            string candidate = result.Match.Value;
            // Like Credit Cards, FIGI cards use the Luhn algorithm for validation.
            return !IsValidCreditCardNumber(candidate);
        }
    }
}

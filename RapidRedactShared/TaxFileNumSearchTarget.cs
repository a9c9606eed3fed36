using System.Collections.Generic;
using System.Text.RegularExpressions;
using OCL_Logging;

namespace RapidRedact
{
    public class TaxFileNumSearchTarget : CannedSearchTarget
    {
        // Australian tax file numbers can be written as 9-digit or 8-digit values
        // and may be divided in 3-digit groups by single whitespace characters.
        private static string pattern = @"(?:(?:^|\D)(\d{2})|(?:^|\D|1)(\d{3}))\s?(\d{3})\s?(\d{3})\b";

        public static readonly string CannedSearchTargetName = "Australian Tax File Numbers";
        public static readonly string redactionSource = "TaxFileNumber";

        public TaxFileNumSearchTarget(
            System.Guid id,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, pattern, exemptionCodes, showLine)
        {
            Name = CannedSearchTargetName;
            RedactionSource = redactionSource;
            TargetCode = redactionSource;
        }

        /// <summary>
        /// Regex matches are kept only when their digits pass the modulus 11 checksum.
        /// </summary>
        public override IEnumerable<SearchResult> Search(string text)
        {
            List<SearchResult> results;

            results = GetSearchResults(text);
            results.RemoveAll(IsInvalid);
            return results;
        }

        private bool IsInvalid(SearchResult result)
        {
            GroupCollection groups;
            string candidate;
            
            groups = result.Match.Groups;
            // Only one of groups 1 and 2 takes part in a match and the other is empty, so the
            // candidate has 8 or 9 digits.
            candidate = groups[1].Value + groups[2].Value + groups[3].Value + groups[4].Value;
            return !IsValidTaxFileNumber(candidate);
        }

        private bool IsValidTaxFileNumber(string number)
        {
            bool result;

            // These are the factors used in the modulus 11 checksum:
            // digit:  1, 2, 3, 4, 5, 6, 7, 8, 9;
            // factor: 10, 7, 8, 4, 6, 3, 5, 2, 1 (thanks, Wikipedia!)
            // For 8-digit numbers, drop the factor 2.

            result = false;
            switch (number.Length)
            {
                case 8:
                    result = (TFNWeightedSum(number, factors8) % 11 == 0);
                    break;
                case 9:
                    // 9-digit numbers can be either a complete8-digit number with a separator or a truncated 9-digit,
                    // so test them either way.
                    result = (TFNWeightedSum(number, factors9) % 11 == 0 || (TFNWeightedSum(number.Substring(1, 8), factors8) % 11 == 0) && number.StartsWith("1"));
                    break;
                default:
                    Log.Warning(string.Format("Unexpected length ({0} characters) for Tax File Number candidate.", number.Length), 1);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Example: "123456782" sums 10+14+24+16+30+18+35+16+2 = 165, which is 15 × 11, so it is
        /// valid.
        /// </summary>
        private int[] factors9 = { 10, 7, 8, 4, 6, 3, 5, 2, 1 };
        private int[] factors8 = { 10, 7, 8, 4, 6, 3, 5, 1 };

        private int TFNWeightedSum(string number, int[] factors)
        {
            int result;

            // Each digit needs its own factor. The switch only passes strings whose length matches
            // the array.
            if (number.Length != factors.Length)
            {
                throw new System.ArgumentException("Cannot calculate weighted sum unless there is exactly 1 factor per digit");
            }

            result = 0;
            for (int i = 0; i < factors.Length; i++)
            {
                result += factors[i]*(number[i] - '0');
            }
            return result;
        }
     }
}

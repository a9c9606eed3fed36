using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RapidRedact
{
    /// <summary>
    /// To support Canned Search Targets in the API, programs need to be able to refer to the targets using simple,
    /// unambiguous identifiers. 
    /// 
    /// The SearchTarget class provides this for Custom targets, which are named by users.
    /// 
    /// This class provides names for the “built-in” targets and constructors for them. 
    /// It also extends the SearchTarget constructor to validate those canned targets.
    /// </summary>
    public abstract class CannedSearchTarget : SearchTarget
    {
        protected string regexPattern; // Needed so MakRegex methods can access it.

        /// <summary>
        /// Maps each canned redactionSource to its display name. Dictionary.Add throws on a
        /// duplicate key, so every redactionSource must be distinct, or the type initializer fails
        /// and this class becomes unusable.
        /// </summary>
        static CannedSearchTarget()
        {
            targetNames = new Dictionary<string, string>();
            targetNames.Add(SocialSecurityNumSearchTarget.redactionSource, SocialSecurityNumSearchTarget.CannedSearchTargetName);
            targetNames.Add(CreditCardNumSearchTarget.redactionSource, CreditCardNumSearchTarget.CannedSearchTargetName);
            targetNames.Add(EmailAddressSearchTarget.redactionSource, EmailAddressSearchTarget.CannedSearchTargetName);
            targetNames.Add(FigiCardNumSearchTarget.redactionSource, FigiCardNumSearchTarget.CannedSearchTargetName);
            targetNames.Add(TaxFileNumSearchTarget.redactionSource, TaxFileNumSearchTarget.CannedSearchTargetName);
            targetNames.Add(PhoneNumSearchTarget.redactionSource, PhoneNumSearchTarget.CannedSearchTargetName);
        }

        private readonly static Dictionary<string, string> targetNames;
        /// <summary>
        /// Sources with no entry, such as a custom target's source, are returned unchanged. A null
        /// argument makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static string GetName(string redactionSource)
        {
            if (targetNames.ContainsKey(redactionSource))
            {
                return targetNames[redactionSource];
            }
            else
            {
                return redactionSource;
            }
        }

        /// <summary>
        /// The base call compiles the pattern before the check below runs, so a null pattern
        /// already throws from Regex. The check is what rejects an empty pattern, which Regex
        /// accepts.
        /// </summary>
        protected CannedSearchTarget(
            System.Guid id,
            string regexPattern,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
            : base(id, new Regex(regexPattern), exemptionCodes, showLine)
        {
            if (regexPattern == null || regexPattern.Length == 0)
            {
                throw new System.ArgumentException("Cannot make a canned redaction target without target text");
            }
            this.regexPattern = regexPattern;
        }

        /// <summary>
        /// Luhn check over a string of ASCII digits only; any other character gives a digit value
        /// outside 0-9. An empty string sums to 0 and counts as valid. Example: "79927398713" sums
        /// to 70, so it is valid.
        /// </summary>
        protected static bool IsValidCreditCardNumber(string number)
        {
            int sum;
            bool doDouble;
            bool result;

            sum = 0;
            // Starting the doubling on the first digit only for even lengths means every second
            // digit counted from the right is doubled, and the rightmost check digit never is.
            doDouble = number.Length % 2 == 0;

            for (int i = 0; i < number.Length; ++i)
            {
                int digit;
                int mod;

                digit = number[i] - '0';
                if (doDouble)
                {
                    mod = 2 * digit;
                    // Adds the digits of the doubled value, e.g. 8 doubles to 16, which adds 1 + 6
                    // = 7.
                    sum += mod / 10 + mod % 10;
                }
                else
                {
                    sum += digit;
                }
                doDouble = !doDouble;
            }
            result = sum % 10 == 0;
            return result;
        }

        /// <summary>
        /// Looks targets up by display name, not by redactionSource, using an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        internal static SearchTarget MakeSearchTarget(
            System.Guid id,
            string regexName,
            List<ExemptionCode> exemptionCodes,
            bool showLine)
        {
            if (regexName == CreditCardNumSearchTarget.CannedSearchTargetName)
            {
                return new CreditCardNumSearchTarget(id, exemptionCodes, showLine);
            }
            if (regexName == EmailAddressSearchTarget.CannedSearchTargetName)
            {
                return new EmailAddressSearchTarget(id, exemptionCodes, showLine);
            }
            if (regexName == FigiCardNumSearchTarget.CannedSearchTargetName)
            {
                return new FigiCardNumSearchTarget(id, exemptionCodes, showLine);
            }
            if (regexName == PhoneNumSearchTarget.CannedSearchTargetName)
            {
                return new PhoneNumSearchTarget(id, exemptionCodes, showLine);
            }
            if (regexName == SocialSecurityNumSearchTarget.CannedSearchTargetName)
            {
                return new SocialSecurityNumSearchTarget(id, exemptionCodes, showLine);
            }
            if (regexName == TaxFileNumSearchTarget.CannedSearchTargetName)
            {
                return new TaxFileNumSearchTarget(id, exemptionCodes, showLine);
            }
            // It’s an error if we don’t know the target;
            // but throwing an exception from the middle of a constructor is problematic.
            // Instead, return an invalid target, and the caller will notice and throw.
            return null;
        }
    }
}

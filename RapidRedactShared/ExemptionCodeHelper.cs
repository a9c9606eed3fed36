/*
 * Copies exemption codes between the product's list of ExemptionCode objects and the viewer's
 * TrapezeExemptionCodes. Codes keep their order in both directions. The ShowLine flag is set going
 * to the viewer's form but dropped coming back from it.
 */
using System.Collections.Generic;
using OCL_Trapeze;

namespace RapidRedact
{
    /// <summary>
    /// Converts exemption codes to and from the form the viewer (Trapeze) keeps on a redaction.
    /// </summary>
    public static class ExemptionCodeHelper
    {
        /// <summary>
        /// An empty list gives an empty Codes collection; a null list throws when the loop starts.
        /// </summary>
        public static TrapezeExemptionCodes ToTrapezeFormat(List<ExemptionCode> exemptionCodes, bool showLine)
        {
            var trapezeExCodes = new TrapezeExemptionCodes { ShowLine = showLine };
            foreach (ExemptionCode exCode in exemptionCodes)
            {
                // Each code becomes a pair with the code as key and the description as value.
                trapezeExCodes.Codes.Add(new KeyValuePair<string, string>(exCode.Code, exCode.Description));
            }
            return trapezeExCodes;
        }

        /// <summary>
        /// ShowLine is not carried over, so the list that comes back has no trace of it.
        /// </summary>
        public static List<ExemptionCode> FromTrapezeFormat(TrapezeExemptionCodes trapezeExCodes)
        {
            var exemptionCodes = new List<ExemptionCode>();
            foreach (KeyValuePair<string, string> code in trapezeExCodes.Codes)
            {
                exemptionCodes.Add(new ExemptionCode(code.Key, code.Value));
            }
            return exemptionCodes;
        }

        /// <summary>
        /// Builds the viewer's form from a search target's own codes and ShowLine flag.
        /// </summary>
        public static TrapezeExemptionCodes MakeTrapezeExCodes(SearchTarget target)
        {
            return ToTrapezeFormat(target.ExemptionCodes, target.ShowLine);
        }
    }
}

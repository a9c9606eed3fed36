#region Using statements

using System.Windows.Forms;
using OCL_Logging;

#endregion

namespace RapidRedact
{
    /// <summary>
    /// Canned values for level of Redacted Output Resolution, Color and Compression
    /// </summary>
    public enum RedactedOutputQuality
    {
        /// <summary>
        /// No values are canned
        /// </summary>
        Custom      = 0, 

        /// <summary>
        /// High LOROC
        /// </summary>
        High        = 1, 

        /// <summary>
        /// Medium LOROC
        /// </summary>
        Medium      = 2, 

        /// <summary>
        /// Low LOROC
        /// </summary>
        Low         = 3
    }
}

#region Using statements

using System.Windows.Forms;
using OCL_Logging;

#endregion

namespace RapidRedact
{
    /// <summary>
    /// The allowable settings for redacted output resolution
    /// </summary>
    public enum RedactedOutputResolution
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

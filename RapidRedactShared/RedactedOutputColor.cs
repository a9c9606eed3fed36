#region Using statements

using System.IO;
using System.Windows.Forms;
using OCL_Logging;

#endregion

namespace RapidRedact
{
    /// <summary>
    /// An indication of whether redacted output files are black and white, grayscale, or full color.
    /// </summary>
    public enum RedactedOutputColor
    {
        /// <summary>
        /// File quality is black and white.
        /// </summary>
        BlackAndWhite      = 0,

        /// <summary>
        /// File quality is grayscale.
        /// </summary>
        GrayScale          = 1,

        /// <summary>
        /// File quality is full color.
        /// </summary>
        Color              = 2
      }
}

#region Using statements

using System.IO;
using System.Windows.Forms;
using OCL_Logging;

#endregion

namespace RapidRedact
{
    /// <summary>
    /// An indication of whether redacted output files use lossy or lossless compression.
    /// </summary>
    public enum RedactedOutputCompression
    {
        /// <summary>
        /// File compression is lossy.
        /// </summary>
        Lossy       = 0, 

        /// <summary>
        /// File compression is lossless.
        /// </summary>
        Lossless    = 1
      }
}

namespace RapidRedact
{
    /// <summary>
    /// An indication of the quality level of saved redact files.
    /// </summary>
    public enum FinalizeQuality
    {
        /// <summary>
        /// File quality is low.
        /// </summary>
        Low = 0,

        /// <summary>
        /// File quality is medium.
        /// </summary>
        Medium = 1, 

        /// <summary>
        /// File quality is high.
        /// </summary>
        High = 2
    }
}

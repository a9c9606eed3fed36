namespace RapidRedact
{
    /// <summary>
    /// Indicates which pages are redacted when redacting a a set of pages.
    /// </summary>
    public enum PageSetTypes
    {
        /// <summary>
        /// All pages are redacted (the default)
        /// </summary>
        All = 0, 

        /// <summary>
        /// Only the odd pages are redacted.
        /// </summary>
        Odd = 1, 

        /// <summary>
        /// Only the even pages are redacted.
        /// </summary>
        Even = 2, 

        /// <summary>
        /// Only custom pages are redacted.
        /// </summary>
        Custom = 3
    }
}

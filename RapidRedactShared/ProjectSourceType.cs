namespace RapidRedact
{

    /// <summary>
    /// Source of data for Rapid Redact
    /// </summary>
    public enum ProjectSourceType
    {
        /// <summary>Not sure</summary>
        Unknown = 0,
        /// <summary>local drive or network location/</summary>
        FileSystem = 1,
        /// <summary>Enterprise Content Management system</summary>
        ECM = 2,
        /// <summary>Content Manager (e.g., TRIM, OnBase)</summary>
        ContentManager = 3
    }
}

namespace RapidRedact
{
    /// <summary>
    /// Where a Content Manager project keeps its redaction outputs, saved as JSON beside the logs.
    /// </summary>
    public class ContentManagerConfig
    {
        /// <summary>
        /// Compared with ContentManagerHelper's current version on load; a file with a different
        /// value is replaced by defaults.
        /// </summary>
        public int Version { get; set; }
        public ContentManagerRedactOutputConfig Redacted { get; set; }
        public ContentManagerRedactOutputConfig Audit { get; set; }
        public ContentManagerRedactOutputConfig Working { get; set; }
        public ContentManagerRedactOutputConfig Reports { get; set; }
        /// <summary>
        /// Stays 0 in the defaults unless the record's processed-originals field supplies a value.
        /// </summary>
        public long ProcessedOriginalsUri { get; set; }
        /// <summary>
        /// The record URI of the project file, as a string. It is set when the project is loaded
        /// from or saved to Content Manager.
        /// </summary>
        public string ProjectDocumentId { get; set; }
    }

    public class ContentManagerRedactOutputConfig
    {
        /// <summary>
        /// MakeDefaultRedactDocumentConfig sets 2 here; ContainerUri stays 0 unless a record field
        /// sets it.
        /// </summary>
        public long DefaultRecordTypeUri { get; set; }
        public long ContainerUri { get; set; }
    }
}

namespace RapidRedactShared
{
    /// <summary>
    /// The redaction business rules tell the system the format of the redacted documents. This is irrespective of the formats
    /// of the input documents, or the choice of search engine. If draft documents are requested, they are always PDF format.
    /// DontCare allows the system to change format to the best one for whatever is driving the system at the moment.
    /// </summary>
    public enum DocumentFormats
    {
        /// <summary>
        /// Pdf has value zero, so a field left unset reads as Pdf rather than DontCare.
        /// </summary>
        Pdf,
        Tiff,
        DontCare
    };
}

namespace RapidRedactShared
{
    /// <summary>
    /// The redaction business rules say where the final documents will be sent. This is not the destination for intermediate 
    /// documents, only the saved finished documents
    /// </summary>
    public enum DestinationMedia
    {
        /// <summary>
        /// File has value zero, so an unset DestinationMedia field reads as File.
        /// </summary>
        File,
        Email,
        Printer,
        Trim,
        Ecm,
        ContentManager
    };
}

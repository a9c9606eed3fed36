namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Defines the event handler for the event that asks for each page and for each OCR
  /// region to be modified by a redaction region.
  /// </summary>
  public delegate void InsertRedactionAnnotationDelegate(object sender, InsertRedactionAnnotationEventArgs e);
}

namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Defines an event handler for sending OCR+pdf files to be redacted
  /// </summary>
  public delegate void PageRedactedDelegate(object sender, PageRedactedEventArgs e);
}

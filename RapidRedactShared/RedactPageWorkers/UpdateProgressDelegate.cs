namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Defines the type of the redaction progress event handler
  /// </summary>
  public delegate void UpdateProgressDelegate(object sender, UpdateProgressEventArgs e);
}

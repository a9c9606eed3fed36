namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Delegate type for SetAnnotations event
  /// </summary>
  public delegate void SetAnnotationsDelegate(object sender, SetAnnotationsEventArgs e);
}

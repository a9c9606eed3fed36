namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Delegate type for GetAnnotations event
  /// </summary>
  public delegate void GetAnnotationsDelegate(object sender, GetAnnotationsEventArgs e);
}

namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Event handler type for showing a warning
  /// </summary>
  public delegate void ShowWarningDelegate(object sender, ShowWarningEventArgs e);
}

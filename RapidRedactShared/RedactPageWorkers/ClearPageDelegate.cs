namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Handler for ClearPage event
  /// </summary>
  public delegate void ClearPageDelegate(object sender, ClearPageEventArgs e);
}

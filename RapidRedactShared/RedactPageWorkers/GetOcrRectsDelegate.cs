namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Handler for GetRegionsToRedact event
  /// </summary>
  public delegate void GetOcrRectsDelegate(object sender, GetOcrRectsEventArgs e);
}

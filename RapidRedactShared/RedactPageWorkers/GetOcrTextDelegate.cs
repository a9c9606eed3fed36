namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Handler for RequestSearch event
  /// </summary>
  public delegate void GetOcrTextDelegate(object sender, GetOcrTextEventArgs e);
}

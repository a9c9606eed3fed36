namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Defines an event handler for the request to exclude a page from search
  /// </summary>
  public delegate void GetOkToSearchPageDelegate(object sender, GetOkToSearchPageEventArgs e);
}

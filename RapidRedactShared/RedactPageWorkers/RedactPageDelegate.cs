namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Event handler signature to set a word/pattern match on a page
  /// </summary>
  public delegate void RedactPageDelegate(object sender, RedactPageEventArgs e);
}

namespace RapidRedact.RedactPageWorkers
{
  /// <summary>
  /// Delegate type for SetAnnotationGroups event
  /// </summary>
  public delegate void SetAnnotationGroupsDelegate(object sender, SetAnnotationGroupsEventArgs e);
}

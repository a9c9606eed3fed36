namespace RapidRedact.ExCodeGroups
{
  /// <summary>
  /// An individual exemption code that can be included in an ExCodeMenu
  /// </summary>
  public class ExCodeLeaf : IExCodeGroupItem
  {
    /// <summary>
    /// Create leaf item from an exemption code
    /// </summary>
    /// <param name="exCode">The exemption item</param>
    public ExCodeLeaf(ExemptionCode exCode)
    {
      // The code and description are read through ExemptionCode on each access, not copied. A null
      // exCode makes Name and Description throw NullReferenceException.
      ExemptionCode = exCode;
    }

    /// <summary>
    /// Create leaf item from an exemption code
    /// </summary>
    /// <param name="code">The exemption code</param>
    /// <param name="description">The exemption description</param>
    public ExCodeLeaf(string code, string description)
      : this(new ExemptionCode(code, description))
    {
    }

    /// <summary>
    /// The exemption code
    /// </summary>
    public ExemptionCode ExemptionCode { get; private set; }

    /// <summary>
    /// The exemption name
    /// </summary>
    public string Name { get { return ExemptionCode.Code; } }

    /// <summary>
    /// The exemption description
    /// </summary>
    public string Description { get { return ExemptionCode.Description; } }

    /// <summary>
    /// True iff this item is an exemption menu; always false since this is a leaf item
    /// </summary>
    public bool IsMenu {get { return false; }}
  }
}

/*
 * Pairs a region's LCID code with a description; IsCurrent is true when the code equals the
 * current culture's LCID.
 */
using System.Globalization;

namespace RapidRedact.ExCodeGroups
{
  public class ExCodeRegion
  {
    public ExCodeRegion(int code, string description)
    {
      Code = code;
      Description = description;
    }

    public int Code { get; private set; }

    public string Description { get; private set; }

    public bool IsCurrent
    {
      get { return Code == CultureInfo.CurrentCulture.LCID; }
    }
  }
}

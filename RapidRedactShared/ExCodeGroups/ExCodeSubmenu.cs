using System.Collections.Generic;

namespace RapidRedact.ExCodeGroups
{
  /// <summary>
  /// A sub-menu of exemption codes; cannot be added to an ExCodeGroup by itself
  /// </summary>
  public class ExCodeSubmenu : ExCodeMenu, IExCodeGroupItem
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name of menu</param>
    public ExCodeSubmenu(string name)
      : base(name, null)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name of menu</param>
    /// <param name="items">Initial set of menu items</param>
    public ExCodeSubmenu(string name, List<IExCodeGroupItem> items)
      : base(name, items)
    {
    }

    /// <summary>
    /// Returns null, since it doesn't apply to submenus; is not part of the actual Ini file
    /// </summary>
    public string Description
    {
      // Always null, unlike ExCodeGroup, so code reading Description from any IExCodeGroupItem
      // must allow null.
      get { return null; }
    }
  }
}

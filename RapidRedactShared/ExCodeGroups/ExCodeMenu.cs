using System;
using System.Collections.Generic;

namespace RapidRedact.ExCodeGroups
{
  /// <summary>
  /// A menu of exemption codes (can refer to either a top-level menu 
  /// or a sub-menu)
  /// </summary>
  public abstract class ExCodeMenu
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Menu name</param>
    /// <param name="items">Initial set of items in this menu</param>
    protected ExCodeMenu(string name, List<IExCodeGroupItem> items)
    {
      // Null, empty or whitespace-only names are rejected. A valid name is stored untrimmed,
      // keeping any surrounding spaces.
      if (name == null || name.Trim().Length == 0)
      {
        throw new ArgumentException("Please provide a name for the exemption codes menu.");
      }

      Name = name;
      // A null list becomes empty. A passed list is kept by reference, so later Add and ClearItems
      // change the caller's list too.
      Items = items ?? new List<IExCodeGroupItem>();
    }

    /// <summary>
    /// Returns true since an ExCodeMenu is a group of exemption codes
    /// </summary>
    public bool IsMenu { get { return true; } }

    /// <summary>
    /// Name of the exemption code menu
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Set of items in this menu; each item can be either a menu (i.e., a sub-menu) 
    /// or an individual exemption code
    /// </summary>
    public ICollection<IExCodeGroupItem> Items { get; private set; }

    /// <summary>
    /// Clear menu items
    /// </summary>
    public void ClearItems()
    {
      Items.Clear();
    }

    /// <summary>
    /// Add the indicated item to this menu
    /// </summary>
    public void Add(IExCodeGroupItem item)
    {
      Items.Add(item);
    }

    /// <summary>
    /// Add indicated exemption code to this menu
    /// </summary>
    public void Add(ExemptionCode exCode )
    {
      // Wraps the code in a leaf so it can sit in Items beside submenus.
      ExCodeLeaf item = new ExCodeLeaf(exCode);
      Add(item);
    }
  }
}

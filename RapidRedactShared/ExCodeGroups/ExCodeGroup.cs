using System.Collections.Generic;

namespace RapidRedact.ExCodeGroups
{
  /// <summary>
  /// A group of exemption codes; a top-level menu of exemption codes
  /// </summary>
  public class ExCodeGroup : ExCodeMenu, IExCodeGroupItem
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name of menu</param>
    /// <param name="storage">Where the underlying data will come from/go</param>
    public ExCodeGroup( string name, ExCodeGroupStorage storage)
      : this(name,name,null,null,storage)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name of menu</param>
    /// <param name="description">Exemption code display description</param>
    /// <param name="storage">Where the underlying data will come from/go</param>
    public ExCodeGroup(string name, string description, ExCodeGroupStorage storage )
      : this(name, description, null, null, storage)
    {
      
    }

    /// <summary>
    /// Complete constructor
    /// </summary>
    /// <param name="name">Name of menu</param>
    /// <param name="description">Name of group (long form)</param>
    /// <param name="items">Initial list of menu/submenu items</param>
    /// <param name="regions">Initial list of regions</param>
    /// <param name="storage">Where the underlying data will come from/go</param>
    public ExCodeGroup(string name, string description, List<IExCodeGroupItem> items, List<ExCodeRegion> regions, ExCodeGroupStorage storage)
      : base(name, items)
    {
      Description = description;
      Storage = storage;
      // A null list becomes empty, meaning valid for all locales. A passed list is kept by
      // reference, so Add and ClearRegions also change the caller's list.
      _regions = regions ?? new List<ExCodeRegion>();
    }

    /// <summary>
    /// True iff this exemption code group can be edited
    /// </summary>
    public bool Editable { get { return Storage == ExCodeGroupStorage.Registry; } }

    /// <summary>
    /// Source of this exemption code group's data and where it will be written, if applicable
    /// </summary>
    public ExCodeGroupStorage Storage { get; private set; }

    /// <summary>
    /// Name of group (long form)
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Name of group (short form)
    /// </summary>
    public string ShortName { get { return Name; } }

    /// <summary>
    /// Name of group (long form)
    /// </summary>
    public string LongName { get { return Description; } }

    /// <summary>
    /// True iff this exemption code group is visible
    /// </summary>
    public bool IsVisible
    {
      // An assigned value overrides the region check. Until then, visibility follows the current
      // culture on every read. Once set, it cannot go back to following the culture.
      get { return _isVisible ?? InRegion(); }
      set { _isVisible = value; }
    }

    /// <summary>
    /// Clear regions (make it valid for all locales)
    /// </summary>
    public void ClearRegions()
    {
      // With no regions InRegion returns true, so this makes the group visible everywhere unless
      // IsVisible was set.
      _regions.Clear();
    }

    /// <summary>
    /// Add a region
    /// </summary>
    public void Add(ExCodeRegion region)
    {
      _regions.Add(region);
    }

    /// <summary>
    /// Regions (locales) where this exemption code group is valid
    /// </summary>
    public IEnumerable<ExCodeRegion> Regions { get { return _regions; } }

    /// <summary>
    /// Returns true iff this region is one of the current regions
    /// </summary>
    /// <returns>True iff valid for the current locale</returns>
    private bool InRegion()
    {
      // No regions means no locale restriction.
      if (_regions.Count == 0)
      {
        return true;
      }

      // One region matching the current culture is enough, and order does not matter.
      foreach (ExCodeRegion region in _regions)
      {
        if (region.IsCurrent)
        {
          return true;
        }
      }
      return false;
    }

    private readonly List<ExCodeRegion> _regions;

    /// <summary>
    /// Null means IsVisible was never assigned, so visibility comes from the regions.
    /// </summary>
    private bool? _isVisible;
  }
}

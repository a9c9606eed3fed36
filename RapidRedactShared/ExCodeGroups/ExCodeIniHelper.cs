/*
 * Reads and writes exemption code groups as INI files, where each menu is a section whose
 * child-list key names its items' sections, comma separated. Reading starts at a primary root
 * section, falls back to an alternate root, and recurses through MakeMenuContent and MakeItem to
 * build submenus and leaves, with regions taken from a list of hex LCIDs. Writing first collects
 * every old section name reachable from the root. It then rewrites the tree under new section
 * names numbered by two static counters, and finally deletes the old sections that were not
 * reused. Build errors are rewrapped with the section name and then the file name.
 */
#region Using statements

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using OCL_Persist;

#endregion

namespace RapidRedact.ExCodeGroups
{
  /// <summary>
  /// Only GetGroups uses the instance and its folder path; reading and writing single files are
  /// static and take an explicit path.
  /// </summary>
  public class ExCodeIniHelper
  {
    #region Ctor

    /// <summary>
    /// Create exemption code set using folder of exemption code INI files
    /// </summary>
    /// <param name="folderPath">path to folder of exemption code INI files</param>
    public ExCodeIniHelper(string folderPath)
    {
      _folderPath = folderPath;
    }

    #endregion

    /// <summary>
    /// Retrieve exemption codes as ini files
    /// </summary>
    public List<ExCodeGroup> GetGroups()
    {
      List<ExCodeGroup> groups = new List<ExCodeGroup>();

      // Only the top folder is searched, and an exception from any one file propagates, so one bad
      // file fails the whole call.
      foreach (string filePath in Directory.GetFiles(_folderPath, "*.ini"))
      {
        ExCodeGroup group = ReadFromFile(filePath);
        // A null group means neither root section had a child list; such files are skipped without
        // error.
        if (group != null)
        {
          groups.Add(group);
        }
      }

      return groups;
    }

    /// <summary>
    /// Read ExCodes from an ini file
    /// </summary>
    /// <param name="filePath">Path to ini file containing exemption codes</param>
    /// <returns>New instance of ExCode</returns>
    public static ExCodeGroup ReadFromFile(string filePath)
    {
      if (string.IsNullOrEmpty(filePath))
      {
        throw new ArgumentException("Please provide the name of an exemption code file to read.");
      }
      if (!File.Exists(filePath))
      {
        throw new ArgumentException(string.Format("Failed to read exemption codes; file \"{0}\" not found.", filePath));
      }

      IniFile iniFile = new IniFile(filePath);

      // The alternate root is tried only when the primary has no items, so a file holding both is
      // read from the primary only.
      return MakeGroup(RootSectionName, filePath, iniFile) ?? MakeGroup(AltRootSectionName, filePath, iniFile);
    }

    public static void WriteToFile( ExCodeGroup group, string filePath )
    {
      IniFile iniFile = new IniFile(filePath);
      // Old names must be gathered before the root is deleted, since the walk starts from the
      // root's child list.
      List<string> oldSectionNames = GetSectionNames(RootSectionName, iniFile);

      iniFile.DeleteSection(RootSectionName);
      iniFile.SetValue(RootSectionName, GroupNameKey, group.Name);
      iniFile.SetValue(RootSectionName, GroupDescriptionKey, group.Description);
      WriteRegions(RootSectionName, iniFile, group);
      // The counters are static, so they are shared by every call and restart at 1 here; numbering
      // is depth first in item order, e.g. leaf A, submenu S holding leaf B, then leaf C become Ex
      // Code 1, Ex Code Submenu 1, Ex Code 2 and Ex Code 3.
      _nextExCodeNum = _nextSubmenuNum = 1;
      string menu = WriteContent(iniFile, group, oldSectionNames);
      // Written after the content so the root's child list holds the names just assigned; this key
      // and the root section share the same text.
      iniFile.SetValue(RootSectionName, ChildListKey, menu);
      // Whatever is left was not reused by the new numbering, e.g. five old leaves rewritten as
      // three leave Ex Code 4 and Ex Code 5 to delete.
      DeleteSections(oldSectionNames, iniFile);
    }

    private static ExCodeGroup MakeGroup(string groupSectionName, string filePath, IniFile iniFile)
    {
      try
      {
        List<IExCodeGroupItem> menuContent = MakeMenuContent(groupSectionName, iniFile);
        // No child list under this section means this root is absent, which lets ReadFromFile try
        // the other one.
        if (menuContent == null)
        {
          return null;
        }

        // The defaults keep the name non-blank, as the menu base constructor requires, when keys
        // are missing; the description falls back to the name.
        string groupName = iniFile.GetValue(groupSectionName, GroupNameKey, "Unnamed group");
        string groupDescription = iniFile.GetValue(groupSectionName, GroupDescriptionKey, groupName);
        ExCodeGroup group = new ExCodeGroup(groupName, groupDescription, ExCodeGroupStorage.IniFile);
        foreach (IExCodeGroupItem item in menuContent)
        {
          group.Add(item);
        }

        // An empty Languages value gives no regions, which makes the group visible in every
        // locale.
        foreach (ExCodeRegion region in MakeRegions(groupSectionName, iniFile))
        {
          group.Add(region);
        }

        return group;
      }
      catch (Exception e)
      {
        // Only the inner message is appended to the file name; the inner exception is kept for its
        // full chain.
        string fileName = Path.GetFileName(filePath);
        throw new Exception(string.Format("Failed to make exemption code group from file \"{0}\". {1}", fileName, e.Message), e);
      }

    }

    /// <summary>
    /// Make exemption code menu content from indicated section in the indicated iniFile
    /// </summary>
    /// <param name="sectionName">INI-file section defining of menu</param>
    /// <param name="iniFile">INI-file from which to read</param>
    /// <returns>The list of menu contents</returns>
    private static List<IExCodeGroupItem> MakeMenuContent(string sectionName, IniFile iniFile)
    {
      string childList = iniFile.GetValue(sectionName, ChildListKey, "");

      // Returning null rather than an empty list is how callers tell a missing or empty child list
      // from a section with items.
      if (childList == "")
      {
        return null;
      }

      // Names are split on commas without trimming, so each must match its section name exactly,
      // spaces included.
      string[] childCodeNames = childList.Split(new char[]{','});
      List<IExCodeGroupItem> items = new List<IExCodeGroupItem>(childCodeNames.Length);

      foreach (string childCodeName in childCodeNames)
      {
        IExCodeGroupItem item = MakeItem(childCodeName, iniFile);
        items.Add(item);
      }

      return items;
    }

    /// <summary>
    /// Each child is first tried as a menu, which recurses through MakeMenuContent; only sections
    /// without a child list become leaves.
    /// </summary>
    private static IExCodeGroupItem MakeItem(string sectionName, IniFile iniFile)
    {
      List<IExCodeGroupItem> subMenuContent = MakeMenuContent(sectionName, iniFile);

      // A sub-menu may be empty: it is told by its list of items, empty or not
      if (subMenuContent != null || iniFile.GetValue(sectionName, ChildListKey, null) != null)
      {
        // An empty submenu still needs a list here, because MakeMenuContent returned null for it.
        return MakeSubmenu(subMenuContent ?? new List<IExCodeGroupItem>(), sectionName, iniFile);
      }

      return MakeLeaf(sectionName, iniFile);
    }

    private static IExCodeGroupItem MakeLeaf(string sectionName, IniFile iniFile)
    {
      try
      {
        // Missing keys give placeholder texts rather than an error.
        string code = iniFile.GetValue(sectionName, ExCodeCodeKey, "No code");
        string description = iniFile.GetValue(sectionName, ExCodeDescKey, "No description");

        return new ExCodeLeaf(code, description);
      }
      catch (Exception e)
      {
        throw new Exception(string.Format("Failed to make exemption code \"{0}\"", sectionName), e);
      }
    }

    private static IExCodeGroupItem MakeSubmenu(List<IExCodeGroupItem> menuContent, string sectionName, IniFile iniFile)
    {
      try
      {
        // The submenu name is read from the Code key, the same key a leaf uses for its code.
        string menuName = iniFile.GetValue(sectionName, SubmenuNameKey, "Unnamed sub-menu");
        return new ExCodeSubmenu(menuName, menuContent);
      }
      catch (Exception e)
      {
        throw new Exception(string.Format("Failed to make exemption code sub-menu \"{0}\"", sectionName), e);
      }
    }

    private static IEnumerable<ExCodeRegion> MakeRegions(string rootSectionName, IniFile iniFile)
    {
      string regionsText = iniFile.GetValue(rootSectionName, RegionsKey, "");

      if (regionsText == "")
      {
        return new List<ExCodeRegion>();
      }

      // Each entry must be bare hex digits, as WriteRegions writes them; a space after a comma
      // makes the parse below fail.
      string[] regionCodes = regionsText.Split(new char[] { ',' });
      List<ExCodeRegion> regions = new List<ExCodeRegion>(regionCodes.Length);

      foreach (string regionCode in regionCodes)
      {
        ExCodeRegion region = MakeRegion(regionCode);
        regions.Add(region);
      }

      return regions;
    }

    private static ExCodeRegion MakeRegion(string codeText)
    {
      try
      {
        // Parsed as hex, e.g. "0409" gives 1033; non-hex text, spaces or overflow throw and are
        // rewrapped below with the raw text.
        int code = int.Parse(codeText, NumberStyles.AllowHexSpecifier);
        // The description is null when no culture has this LCID.
        string description = GetDescription(code);
        return new ExCodeRegion(code, description);
      }
      catch (Exception e)
      {
        throw new Exception(string.Format("Failed to make region \"{0}\" is not a valid code", codeText), e);
      }
    }

    /// <summary>
    /// Gets the (English) description for indicated LCID
    /// </summary>
    private static string GetDescription(int lcid)
    {
      // A linear search over the culture list that is fetched once into Cultures.
      foreach (CultureInfo culture in Cultures)
      {
        if (culture.LCID == lcid)
        {
          return culture.EnglishName;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the comma-separated section names of the menu's items, writing each item's section
    /// as it goes and recursing through WriteSubmenu.
    /// </summary>
    private static string WriteContent(IniFile iniFile, ExCodeMenu menu, ICollection<string> oldNames)
    {
      int count = 0;
      StringBuilder menuText = new StringBuilder();
      foreach (IExCodeGroupItem item in menu.Items)
      {
        count++;
        string itemName = item.IsMenu
          ? WriteSubmenu(iniFile, (ExCodeSubmenu)item, oldNames)
          : WriteExemptionCode(iniFile, (ExCodeLeaf)item);
        if (oldNames.Contains(itemName)) { oldNames.Remove(itemName); } // Section will be rewritten/reused, so don't delete it later
        // The comma goes before every item but the first, e.g. three items give "a,b,c".
        if (count > 1) { menuText.Append(","); }
        menuText.Append( itemName );
      }

      return menuText.ToString();
    }

    /// <summary>
    /// Add section names recursively for use in cleaning up the INI file
    /// </summary>
    /// <param name="parentName">Section whose child sections are collected</param>
    /// <param name="iniFile">INI-file from which to read</param>
    private static List<string> GetSectionNames(string parentName, IniFile iniFile)
    {
      List<string> sectionNames = new List<string>();
      AddSectionNames(sectionNames, parentName, iniFile);
      return sectionNames;
    }

    /// <summary>
    /// Depth-first walk of child lists; the Contains check means a repeated or shared section is
    /// collected and walked only once.
    /// </summary>
    private static void AddSectionNames(ICollection<string> sectionNames, string parentName, IniFile iniFile)
    {
      string childList = iniFile.GetValue(parentName, ChildListKey, "");
      if (childList == "")
      {
        return;
      }

      foreach (string sectionName in childList.Split(new char[] { ',' }))
      {
        if ( !sectionNames.Contains(sectionName) )
        {
          sectionNames.Add(sectionName);
          AddSectionNames(sectionNames, sectionName, iniFile);
        }

      }
    }

    private static void DeleteSections(IEnumerable<string> sectionNames, IniFile iniFile)
    {
      foreach (string sectionName in sectionNames)
      {
        iniFile.DeleteSection(sectionName);
      }
    }

    private static string WriteSubmenu(IniFile iniFile, ExCodeMenu subMenu, ICollection<string> oldNames)
    {
      string menuName = NextSubmenuSectionName();
      // Clearing first removes keys left over from an old section with the same name.
      iniFile.DeleteSection(menuName);
      iniFile.SetValue(menuName, SubmenuNameKey, subMenu.Name);

      string menuText = WriteContent(iniFile, subMenu, oldNames);
      // The child list is written only after the children, once their section names are known.
      iniFile.SetValue(menuName, ChildListKey, menuText);

      return menuName;
    }

    private static string WriteExemptionCode(IniFile iniFile, ExCodeLeaf leaf)
    {
      ExemptionCode exCode = leaf.ExemptionCode;
      string name = NextExCodeSectionName();
      // Clearing first removes keys left over from an old section with the same name.
      iniFile.DeleteSection(name);
      iniFile.SetValue(name, ExCodeCodeKey, exCode.Code);
      iniFile.SetValue(name, ExCodeDescKey, exCode.Description);

      return name;
    }

    private const string RootSectionName = "ExemptionCodes";
    private const string AltRootSectionName = "Exempt";

    private const string GroupNameKey = "DisplayName";
    private const string GroupDescriptionKey = "Name";
    private const string RegionsKey = "Languages";

    private const string SubmenuNameKey = "Code";
    private const string SubmenuDescKey = "Text";
    private const string ChildListKey = "ExemptionCodes";

    private const string ExCodeCodeKey = "Code";
    private const string ExCodeDescKey = "Text";

    /// <summary>
    /// All cultures are fetched once per process and reused by GetDescription.
    /// </summary>
    private static readonly CultureInfo[] Cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

    private readonly string _folderPath;

    /// <summary>
    /// These numbering counters are static and are reset only in WriteToFile.
    /// </summary>
    private static int _nextExCodeNum;

    private static int _nextSubmenuNum;

    /// <summary>
    /// Post-increment, so the first name after a reset is Ex Code 1.
    /// </summary>
    private static string NextExCodeSectionName()  { return string.Format("Ex Code {0}", _nextExCodeNum++); }

    private static string NextSubmenuSectionName() { return string.Format("Ex Code Submenu {0}", _nextSubmenuNum++); }

    /// <summary>
    /// Writes each region code as at least four uppercase hex digits, comma separated, e.g. 1033
    /// and 3084 give "0409,0C0C"; with no regions the value is empty, which reads back as valid
    /// everywhere.
    /// </summary>
    private static void WriteRegions( string rootSectionName, IniFile iniFile, ExCodeGroup group )
    {
      int regionCount = 0;
      StringBuilder regionText = new StringBuilder();
      foreach (ExCodeRegion region in group.Regions)
      {
        regionCount ++;
        if ( regionCount > 1) { regionText.Append(","); }
        regionText.AppendFormat("{0:X4}", region.Code );
      }

      iniFile.SetValue(rootSectionName, RegionsKey, regionText.ToString());
    }
    
  }
}

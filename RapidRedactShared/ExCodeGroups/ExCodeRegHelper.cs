/*
 * Stores exemption code groups under one registry key path. SetGroups writes, in list order, an
 * indexed Order value naming each group and a Show value holding its visibility, serializes only
 * registry-stored groups into consecutively numbered binary values, and then deletes stale entries
 * past the new end. GetGroups reads binary values from number 1 until the first missing one, while
 * GetGroup(index, ...) applies stored order and visibility to groups the caller already holds by
 * name. Each binary value is a 20-byte header, then one 12-byte record per item in depth-first
 * order, then NUL-terminated ASCII strings at absolute offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using OCL_Persist;

namespace RapidRedact.ExCodeGroups
{
  public class ExCodeRegHelper
  {
    #region Ctor

    /// <summary>
    /// Create exemption code set using registry
    /// </summary>
    /// <param name="registryPath">registry path holding the exemption code values</param>
    public ExCodeRegHelper(string registryPath)
    {
      _registryPath = registryPath;
    }

    #endregion

    /// <summary>
    /// index counts every group from 1 for Order and Show, while regGroupCount counts only registry
    /// groups for the binary values, so the two numberings differ when INI groups are mixed in.
    /// </summary>
    public void SetGroups(List<ExCodeGroup> groups)
    {
      int regGroupCount = 0;
      int index = 1;
      foreach (ExCodeGroup group in groups)
      {
        SetGroup(group, index++, ref regGroupCount);
      }

      // index is now one past the last group written, so Order and Show values left by a longer
      // earlier list are removed.
      ClearOrdering(index);
      ClearRegGroups(regGroupCount);
    }

    private void SetGroup(ExCodeGroup group, int index, ref int regGroupCount)
    {
      char prefix = GetPrefix(group);

      // The value holds a one-letter prefix plus the long name, e.g. a visible INI group named
      // Legal at position 2 gives Order 2 = sLegal and Show 2 = sLegal=1.
      SetRegString("Order", index, "{0}{1}", prefix, group.LongName);
      SetRegString("Show", index, "{0}{1}={2}", prefix, group.LongName, group.IsVisible ? 1 : 0);

      if (group.Storage == ExCodeGroupStorage.Registry)
      {
        // Incremented before naming, so the first registry group is written as Exemption Code 1.
        regGroupCount++;
        byte[] bytes = MakeBytes(group);
        string valueName = GetValueName(regGroupCount);
        RegistryHelper.SetBinary(bytes, valueName, _registryPath);
      }
    }

    /// <summary>
    /// Gets the prefix that should be attached to this item's group's long name
    /// as it is written to the registry's "Order" and "Show" values.
    /// 's' indicates the item is read from an INI file, 'x' means the item lives
    /// in the registry.
    /// </summary>
    /// <param name="group">The exemption code group in question</param>
    /// <returns>'s' or 'x', depending on the group's storage</returns>
    private char GetPrefix( ExCodeGroup group )
    {
      switch (group.Storage)
      {
        case ExCodeGroupStorage.IniFile: return 's';
        case ExCodeGroupStorage.Registry: return 'x';
        default:
          throw new ArgumentException(string.Format("Failed to get prefix: unknown group storage {0}", group.Storage));
      }
    }

    /// <summary>
    /// Create binary array suitable for storing as a single large binary value in the registry
    /// </summary>
    private static byte[] MakeBytes(ExCodeGroup group)
    {
      // The header and records fix where the strings start, so string offsets can be made absolute
      // before the strings are written; one item gives stringBase 20 + 12 = 32.
      int itemCount = CountItems(group);
      int stringBase = BaseOffset + itemCount * BytesPerItem;

      MemoryStream groupsStream = new MemoryStream();
      MemoryStream stringsStream = new MemoryStream();
      int stringsOffset = 0;
      int nameStart;
      int descriptionStart;
      using (BinaryWriter regListWriter = new BinaryWriter(groupsStream, Encoding))
      using (BinaryWriter stringWriter = new BinaryWriter(stringsStream, Encoding))
      {
        nameStart = stringsOffset;
        stringsOffset += Write(stringWriter, group.ShortName);

        descriptionStart = stringsOffset;
        stringsOffset += Write(stringWriter, group.LongName);

        // Starting at -1 makes the first item index 0 and gives top-level items parent -1, the key
        // MakeGroup uses for the group itself.
        int nextIndex = -1;
        WriteItems(group.Items, regListWriter, stringWriter, stringBase, ref stringsOffset, ref nextIndex);
      }

      // GetBuffer can return an array longer than what was written, so the copies below pass
      // explicit lengths.
      byte[] regListBytes = groupsStream.GetBuffer();
      byte[] stringBytes = stringsStream.GetBuffer();

      // E.g. short name G, long name Grp and one leaf A/Alpha: strings G at 0, Grp at 2, A at 6
      // and Alpha at 8 end at 14, so the blob is 46 bytes with header 0, 1, 32, 34, 46 and record
      // 38, -1, 40.
      int dataBytes = stringBase + stringsOffset;
      byte[] bytes = new byte[dataBytes];

      using (BinaryWriter writer = new BinaryWriter(new MemoryStream(bytes)))
      {
        // The first header field is written as zero and, like the total length, is skipped when
        // read.
        writer.Write(0);
        writer.Write(itemCount);
        writer.Write(stringBase + nameStart); // Offset to title
        writer.Write(stringBase + descriptionStart); // Offset to description
        writer.Write(dataBytes);

        writer.Write(regListBytes, 0, itemCount * BytesPerItem);
        writer.Write(stringBytes, 0, stringsOffset);
      }

      return bytes;
    }

    /// <summary>
    /// Writes records in pre-order, and a submenu's index becomes the parent of its children, e.g.
    /// items A, S holding B, then C get indexes 0 to 3 with parents -1, -1, 1, -1.
    /// </summary>
    private static void WriteItems(ICollection<IExCodeGroupItem> items, BinaryWriter groupsWriter, BinaryWriter stringWriter, int stringBase, ref int stringsOffset, ref int currentIndex)
    {
      int parentIndex = currentIndex;

      foreach (IExCodeGroupItem item in items)
      {
        currentIndex++;

        var codeStart = stringsOffset;
        stringsOffset += Write(stringWriter, item.Name);

        var descriptionStart = stringsOffset;
        // Submenus report a null description, so their name is stored in both fields.
        stringsOffset += Write(stringWriter, item.Description ?? item.Name);

        groupsWriter.Write(stringBase + codeStart);
        groupsWriter.Write(parentIndex);
        groupsWriter.Write(stringBase + descriptionStart);

        if (item.IsMenu)
        {
          WriteItems(((ExCodeMenu) item).Items, groupsWriter, stringWriter, stringBase, ref stringsOffset, ref currentIndex);
        }
      }
    }

    /// <summary>
    /// Counts nested items recursively, so the record count matches what WriteItems writes.
    /// </summary>
    private static int CountItems(ExCodeMenu menu)
    {
      int count = menu.Items.Count;
      foreach (IExCodeGroupItem item in menu.Items)
      {
        if ( item.IsMenu )
        {
          count += CountItems((ExCodeMenu)item);
        }
      }
      return count;
    }

    /// <summary>
    /// The return value counts characters plus the NUL; ASCII encoding gives one byte per
    /// character, so it matches the bytes written.
    /// </summary>
    private static int Write(BinaryWriter writer, string value)
    {
      byte[] bytes = Encoding.GetBytes(value);
      writer.Write(bytes);
      writer.Write((byte) 0);
      return value.Length + 1;
    }

    private void ClearOrdering(int index)
    {
      // The bound is recomputed each pass by enumerating the key, and it drops as values are
      // deleted, e.g. an old maximum of 5 with 3 groups deletes 4 and 5 and then stops at 6.
      for (; index <= GetMaxGroupIndex(); index++)
      {
        DeleteRegString("Order", index);
        DeleteRegString("Show", index);
      }
    }

    private void ClearRegGroups(int regGroupCount)
    {
      // Deleting only the value just past the last one written is enough for GetGroups, which
      // stops at the first missing number.
      RegistryHelper.DeleteValue(GetValueName(regGroupCount + 1), _registryPath);
    }

    /// <summary>
    /// Returns the largest N among value names exactly of the form Order N or Show N, or 0 when
    /// there are none; other names leave the maximum unchanged.
    /// </summary>
    public int GetMaxGroupIndex()
    {
      int index = 0;
      foreach (string valueName in RegistryHelper.GetValueNames(_registryPath))
      {
        int thisIndex = GetGroupIndex(valueName, "Order") ?? GetGroupIndex(valueName, "Show") ?? index;
        if (thisIndex > index)
        {
          index = thisIndex;
        }
      }
      return index;
    }

    private static int? GetGroupIndex(string valueName, string title)
    {
      try
      {
        Regex regex = new Regex(string.Format(@"^{0} (\d+)$", title));
        Match match = regex.Match(valueName);
        // Digits too long for an int make int.Parse throw, and the catch treats that name as no
        // match.
        return match.Success ? int.Parse(match.Groups[1].Value) : (int?) null;
      }
      catch (Exception)
      {
        return null;
      }
      
    }

    /// <summary>
    /// Returns null when Order N is missing or names a group the caller does not hold; otherwise it
    /// sets that same object's visibility from Show N.
    /// </summary>
    public ExCodeGroup GetGroup(int index, Dictionary<string, ExCodeGroup> groupsByName)
    {
      string orderText = GetRegString("Order", index);
      if (orderText == null)
      {
        return null;
      }

      string groupName = GetGroupName(orderText);
      if (!groupsByName.ContainsKey(groupName))
      {
        return null;
      }

      ExCodeGroup group = groupsByName[groupName];

      string showText = GetRegString("Show", index);
      if (showText == null)
      {
        return group;
      }

      // Only values ending in =1 or =0 set IsVisible; anything else leaves it unset, so visibility
      // keeps following the group's regions.
      bool? visible = GetIsVisible(showText);
      if (visible != null)
      {
        group.IsVisible = visible.Value;
      }

      return group;
    }

    private string GetRegString(string title, int index)
    {
      return RegistryHelper.GetString( string.Format("{0} {1}", title, index), _registryPath, null);
    }

    private void SetRegString(string title, int index, string format, params object[] args)
    {
      string valueName = string.Format("{0} {1}", title, index);
      RegistryHelper.SetString(string.Format(format, args), valueName, _registryPath);
    }

    private void DeleteRegString(string title, int index)
    {
      RegistryHelper.DeleteValue(string.Format("{0} {1}", title, index), _registryPath);
    }

    private static string GetGroupName(string orderText)
    {
      // Drops the one-character s or x prefix written by GetPrefix.
      return orderText.Substring(1);
    }

    private static bool? GetIsVisible(string showText)
    {
      if (showText.EndsWith("=1")) {return true;}
      if (showText.EndsWith("=0")) {return false;}
      return null;
    }

    public List<ExCodeGroup> GetGroups()
    {
      List<ExCodeGroup> groups = new List<ExCodeGroup>(); 
      ExCodeGroup group;
      int groupNum = 1;
      // Numbers are read from 1 upward, and the first missing or empty value ends the list, so any
      // later groups after a gap are not read.
      while ((group = GetGroup(groupNum++)) != null)
      {
        groups.Add(group);
      }

      return groups;
    }

    private ExCodeGroup GetGroup(int groupNum)
    {
      // A missing value comes back as this empty default, which marks the end of the list.
      byte[] defaultValue = new byte[0];
      byte[] bytes = RegistryHelper.GetBinary(GetValueName(groupNum), _registryPath, defaultValue);
      if (bytes.Length == 0)
      {
        return null;
      }

      return GetGroup(bytes);
    }

    private static ExCodeGroup GetGroup(byte[] bytes)
    {
      using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
      {
        // Skips the leading zero field; the total length is skipped below as well, since offsets
        // index the whole array directly.
        reader.ReadInt32();

        int itemCount = reader.ReadInt32();

        string groupName = GetString(bytes, reader.ReadInt32());
        string groupDesc = GetString(bytes, reader.ReadInt32());

        reader.ReadInt32();

        List<RegListItem> regItems = ReadList(reader, itemCount);

        return MakeGroup(groupName, groupDesc, regItems, bytes);
      }
    }

    private static List<RegListItem> ReadList(BinaryReader reader, int itemCount)
    {
      List<RegListItem> regItems = new List<RegListItem>(itemCount);
      for (int i = 0; i < itemCount; i++)
      {
        RegListItem regItem = new RegListItem
        {
          CodeOffset   = reader.ReadInt32(),
          ParentIndex  = reader.ReadInt32(),
          DescOffset   = reader.ReadInt32()
        };
        regItems.Add(regItem);
      }
      return regItems;
    }

    private static ExCodeGroup MakeGroup(string shortName, string longName, IList<RegListItem> regItems, byte[] bytes)
    {
      ExCodeGroup group = new ExCodeGroup(shortName, longName, ExCodeGroupStorage.Registry);

      // Key -1 maps to the group itself, matching the parent index of top-level records.
      Dictionary<int, ExCodeMenu> parents = new Dictionary<int, ExCodeMenu>(){{-1, group}};

      // Every submenu is created first so each record's parent is already in the map; only indexes
      // named as a parent become submenus, so a submenu with no children reads back as a leaf.
      AddSubmenus(parents, regItems, bytes);

      for (int index = 0; index < regItems.Count; index++)
      {
        // Records are in pre-order, so appending in index order rebuilds each menu in its written
        // order; a submenu record yields the object already in the map.
        IExCodeGroupItem item = GetMenu(parents, index) ?? MakeExCode(bytes, regItems[index]);
        parents[regItems[index].ParentIndex].Items.Add(item);
      }


      return group;
    }

    private static void AddSubmenus(IDictionary<int, ExCodeMenu> parents, IList<RegListItem> regItems, byte[] bytes)
    {
      foreach (RegListItem item in regItems)
      {
        int parentIndex = item.ParentIndex;
        if (!parents.ContainsKey(parentIndex))
        {
          // The parent record's code string becomes the submenu name; its description offset is
          // not read.
          ExCodeSubmenu parent = MakeSubmenu(bytes, regItems[parentIndex]);
          parents.Add(parentIndex, parent);
        }
      }
    }

    private static IExCodeGroupItem GetMenu(IDictionary<int, ExCodeMenu> menus, int index)
    {
      if (!menus.ContainsKey(index))
      {
        return null;
      }
      return menus[index] as IExCodeGroupItem;
    }

    private static ExCodeSubmenu MakeSubmenu(byte[] bytes, RegListItem item)
    {
      string name   = GetString(bytes, item.CodeOffset);
      return new ExCodeSubmenu(name);
    }

    private static ExCodeLeaf MakeExCode(byte[] bytes, RegListItem item)
    {
      string code = GetString(bytes, item.CodeOffset);
      string desc = GetString(bytes, item.DescOffset);
      return new ExCodeLeaf(code, desc);
    }

    private static string GetString(byte[] bytes, int index)
    {
      StringBuilder sb = new StringBuilder();
      // Stops at the NUL terminator or the end of the array, mapping each byte straight to a
      // character as the ASCII writer produced it.
      for (int i = index; i < bytes.Length && bytes[i] != 0; i++)
      {
        sb.Append( (char)bytes[i] );
      }
      return sb.ToString();
    }

    /// <summary>
    /// Binary value names run Exemption Code 1, 2 and so on, counting registry groups only.
    /// </summary>
    private static string GetValueName(int groupNum) { return string.Format("Exemption Code {0}", groupNum); }

    /// <summary>
    /// On disk the record's fields run code offset, parent index, description offset, which is not
    /// the order declared here.
    /// </summary>
    private class RegListItem
    {
      public int ParentIndex { get; set; }
      public int CodeOffset  { get; set; }
      public int DescOffset  { get; set; }
    }

    /// <summary>
    /// Five 32-bit header fields: zero, item count, name offset, description offset and total
    /// length.
    /// </summary>
    private const int BaseOffset = 20;

    private const int BytesPerItem = 12;

    private readonly string _registryPath;

    private static readonly Encoding Encoding = new ASCIIEncoding();
  }
}

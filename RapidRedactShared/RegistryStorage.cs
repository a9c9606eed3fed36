using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Win32;
using OCL_Logging;
using OCL_Persist;

namespace RapidRedact
{
  /// <summary>
  /// A medium and format pair, stored as one numbered registry subkey.
  /// </summary>
  public class OutputDestination
  {
    public readonly OutputMedium Medium;
    public readonly OutputFormat Format;

    public static List<OutputDestination> MakeListOfOne(OutputMedium medium, OutputFormat format)
    {
      OutputDestination destination = new OutputDestination(medium, format);
      return new List<OutputDestination>(1) { destination };
    }

    public OutputDestination(OutputMedium medium, OutputFormat format)
    {
      Medium = medium;
      Format = format;
    }

    public bool CausesFinalisation
    {
      get
      {
        // Printing always finalises, whatever the format. For other media it depends on the
        // format. A null Format throws here unless the medium is the printer.
        return Medium == OutputMedium.Printer || Format.Finalised;
      }
    }

    public override string ToString()
    {
      // For media with no format only the medium is shown. Otherwise the format caption is added,
      // as in "(PDF)".
      if (!Medium.HasFormat)
      {
        return string.Format("{0}", Medium);
      }
      else
      {
        return string.Format("{0} ({1})", Medium, Format);
      }
    }
  }

  /// <summary>
  /// Class that provides access to registry functions that are related to output destinations.
  /// </summary>
  internal class OutputDestinationRegistryHelper
  {
    /// <summary>
    /// Get list of output destinations from the registry, or if none there, return the passed default list.
    /// </summary>
    public static List<OutputDestination> GetDestinations(string keyName, string subKeyPath, List<OutputDestination> defaultDests,
       string oldMediumValueName, string oldFormatValueName, string oldMultiValueName)
    {
      string destRoot = Path.Combine(subKeyPath, keyName);
      List<OutputDestination> dests = GetOutputDestinations(destRoot);
      // The new layout is tried first. An empty result falls through to the old layout, so an
      // empty stored list cannot override the defaults.
      if ((dests != null) && (dests.Count > 0))
      {
        return dests;
      }

      // Look for older entry pair - old style.
      dests = GetOldOutputDestinations(subKeyPath, oldMediumValueName, oldFormatValueName, oldMultiValueName);
      if ((dests != null) && (dests.Count > 0))
      {
        return dests;
      }

      // Otherwise use caller's defaults
      return defaultDests;
    }


    /// <summary>
    /// Store list of destinations in the registry.
    /// </summary>
    public static void SetDestinations(List<OutputDestination> dests, string keyName, string subKeyPath,
       string oldMediumValueName, string oldFormatValueName, string oldMultiValueName)
    {
      string destRoot = Path.Combine(subKeyPath, keyName);
      // The new entries are written before the old values are deleted. If writing throws, the old
      // values are still there to be read.
      SetOutputDestinations(dests, destRoot);
      DeleteOldOutputDestinations(subKeyPath, oldMediumValueName, oldFormatValueName, oldMultiValueName);
    }


    /// <summary>
    /// Returns the destination subkey path, given the destination root and the destination number.
    /// </summary>
    static string GetSubKeyPath(string destRoot, int destNum)
    {
      // "D3" pads to three digits, so 7 gives "Destination 007". Numbers from 1000 up give four
      // digits.
      return Path.Combine(destRoot, string.Format("Destination {0}", destNum.ToString("D3")));
    }


    /// <summary>
    /// Does the main work of getting the destinations from the registry.
    /// </summary>
    static List<OutputDestination> GetOutputDestinations(string destRoot)
    {
      List<OutputDestination> destinations = new List<OutputDestination>();
      int destNum = 1;
      // Reading stops at the first number that is missing or cannot be resolved. If 002 is bad,
      // 003 and later are ignored even when present.
      while (true)
      {
        OutputDestination destination = GetOutputDestination(destRoot, destNum);
        if (destination == null)
        {
          break;
        }
        destinations.Add(destination);
        destNum++;
      }
      return destinations;
    }


    /// <summary>
    /// Returns one output destination, retrieved from the registry. Null if not found or there is a problem.
    /// </summary>
    static OutputDestination GetOutputDestination(string destRoot, int destNum)
    {
      string subKeyPath = GetSubKeyPath(destRoot, destNum);
      string mediumCode = RegistryHelper.GetString(mediumValueName, subKeyPath, null);
      string formatCode = RegistryHelper.GetString(formatValueName, subKeyPath, null);

      try
      {
        OutputMedium medium = OutputMedium.GetByCode(mediumCode);
        OutputFormat format = OutputFormat.GetByCode(formatCode);

        // If either of the medium or format has not been found, just return null.
        // For example, if we're no longer supporting a previously supported medium.
        if (medium == null || format == null)
        {
          // Returning null here ends the whole list in GetOutputDestinations, not just this entry.
          return null;
        }

        return new OutputDestination(medium, format);
      }
      catch (Exception ex)
      {
        Log.Warning(string.Format("Failed to get destination for medium: \"{0}\", format: \"{1}\". {2}", mediumCode, formatCode, ex.Message), 1);
        return null;
      }
    }


    /// <summary>
    /// Get one destination from the registry, in the old, pre-version 4.4 format. If none available, returns an empty
    /// list.
    /// </summary>
    static List<OutputDestination> GetOldOutputDestinations(string subKeyPath, string mediumValueName, string formatValueName, string multiValueName)
    {
      List<OutputDestination> dests = new List<OutputDestination>();
      // -99 marks a missing value.
      int mediumInt = RegistryHelper.GetInt(mediumValueName, subKeyPath, -99);
      if (mediumInt == -99)
      {
        return dests;
      }

      // One special medium code means the destinations are held in the separate multi-destination
      // string.
      if (mediumInt == OutputMedium.OldMultipleDestinationCode)
      {
        return GetOldMultiDestinations(subKeyPath, multiValueName);
      }

      OutputMedium medium = OutputMedium.GetByOldCode(mediumInt);
      if (medium == null)
      {
        return dests;
      }

      int formatInt = RegistryHelper.GetInt(formatValueName, subKeyPath, -99);
      if (formatInt == -99)
      {
        return dests;
      }

      OutputFormat format = OutputFormat.GetByOldCode(formatInt);
      if (format == null)
      {
        return dests;
      }

      OutputDestination dest = new OutputDestination(medium, format);
      dests.Add(dest);

      return dests;
    }


    /// <summary>
    /// Get multiple destinations from the registry, in the old, pre-version 4.4 format. If none available, returns an empty
    /// list.
    /// </summary>
    static List<OutputDestination> GetOldMultiDestinations(string subKeyPath, string valueName)
    {
      List<OutputDestination> dests = new List<OutputDestination>();
      string multiDest = RegistryHelper.GetString(valueName, subKeyPath, null);
      if (multiDest == null)
      {
        return dests;
      }
      // Each entry uses four characters: medium, one skipped character, format, and one more
      // skipped by the loop's own i++. A 7-character string gives entries at 0 and 4. i + 2 <
      // Length ensures the format character exists.
      for (int i = 0; i + 2 < multiDest.Length; i++)
      {
        char mediumChar = multiDest[i++];
        i++;
        char formatChar = multiDest[i++];
        OutputMedium medium = OutputMedium.GetByOldCode(mediumChar);
        OutputFormat format = OutputFormat.GetByOldCode(formatChar);

        // If either of the medium or format has not been found, just skip this
        // destination.
        // For example, if we're no longer supporting a previously supported medium.
        if (medium == null || format == null)
        {
          continue;
        }

        OutputDestination dest = new OutputDestination(medium, format);
        dests.Add(dest);
      }
      return dests;
    }


    /// <summary>
    /// Actually does the main work of putting the entire list of destinations into the registry.
    /// </summary>
    static void SetOutputDestinations(List<OutputDestination> dests, string destRoot)
    {
      int destNum = 1;
      foreach (OutputDestination dest in dests)
      {
        // Numbering starts at 1 to match GetOutputDestinations.
        SetOutputDestination(dest, destRoot, destNum++);
      }

      // Clean up any entries left over from a previous, longer list of destinations.
      while (OutputDestinationExists(destRoot, destNum))
      {
        // Deletes the subkeys left after the new list ends, until a gap is reached. Going from
        // five entries to two removes 003, 004 and 005.
        DeleteOutputDestination(destRoot, destNum++);
      }
    }


    /// <summary>
    /// Writes one destination into the registry.
    /// </summary>
    static void SetOutputDestination(OutputDestination dest, string destRoot, int destNum)
    {
      string subKeyPath = GetSubKeyPath(destRoot, destNum);
      // The codes written here are read back through GetByCode, so they must match those lookups.
      RegistryHelper.SetString(dest.Medium.Code, mediumValueName, subKeyPath);
      RegistryHelper.SetString(dest.Format.Code, formatValueName, subKeyPath);
    }


    /// <summary>
    /// Returns true if the destination exists in the registry, false if not.
    /// </summary>
    static bool OutputDestinationExists(string destRoot, int destNum)
    {
      string subKeyPath = GetSubKeyPath(destRoot, destNum);
      string mediumCode = RegistryHelper.GetString(mediumValueName, subKeyPath, null);
      string formatCode = RegistryHelper.GetString(formatValueName, subKeyPath, null);
      // An entry counts as present if either value exists, so half-written entries are cleaned up
      // as well.
      return mediumCode != null || formatCode != null;
    }


    /// <summary>
    /// Deletes one destination from the registry.
    /// </summary>
    static void DeleteOutputDestination(string destRoot, int destNum)
    {
      string destPathName = GetSubKeyPath(destRoot, destNum);
      RegistryHelper.DeleteSubKey(destPathName);
    }


    /// <summary>
    /// Deletes the old form of single destination from the registry values.
    /// </summary>
    static void DeleteOldOutputDestinations(string subKeyPath, string oldMediumValueName, string oldFormatValueName, string oldMultiValueName)
    {
      // Each value is deleted separately, so all three old-style values are cleared whether or not
      // the multi form was used.
      RegistryHelper.DeleteValue(oldMediumValueName, subKeyPath);
      RegistryHelper.DeleteValue(oldFormatValueName, subKeyPath);
      RegistryHelper.DeleteValue(oldMultiValueName, subKeyPath);
    }

    const string mediumValueName = "Medium";
    const string formatValueName = "Format";
  }
}

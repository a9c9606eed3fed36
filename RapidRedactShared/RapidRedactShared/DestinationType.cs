using System;
using System.Collections.Generic;
using OCL_CommandLine;
using OCL_Persist;

namespace RapidRedactShared
{
	/// <summary>
	/// Represents a destination for redacted documents.
	/// </summary>
	[Serializable]
	public class DestinationType
	{
		/// <summary>
		/// Constructs a new DestinationType of the given medium and document format.
		/// </summary>
		/// <param name="medium">The type of medium represented by the destination.</param>
		/// <param name="format">The document format for saving. Use DocumentFormats DontCare; the other formats
		/// should be used with medium other than Printer.</param>
		public DestinationType(DestinationMedia medium, DocumentFormats format)
		{
			// DontCare is allowed only for Printer, but a Printer may still carry a real format.
			// The Medium and Format setters do not repeat this check.
			if ((format == DocumentFormats.DontCare) && (medium != DestinationMedia.Printer))
			{
				throw new ArgumentException(@"Failed to create destination type. Please provide a document format.");
			}

			_medium = medium;
			_format = format;
		}

		/// <summary>
		/// Constructs a new DestinationType of the given medium. This constructor is used for printer destinations.
		/// </summary>
		/// <param name="medium">The type of medium represented by the destination. Must be Printer.</param>
		public DestinationType(DestinationMedia medium)
			:this(medium, DocumentFormats.DontCare)
		{
		}

		/// <summary>
		/// The type of medium represented by the destination.
		/// </summary>
		public DestinationMedia Medium
		{
			get
			{
				return _medium;
			}
			set
			{
				_medium = value;
			}
		}

		/// <summary>
		/// The document format used when saving documents to the destination.
		/// DontCare if the medium is Printer.
		/// </summary>
		public DocumentFormats Format
		{
			get
			{
				return _format;
			}
			set
			{
				_format = value;
			}
		}

		/// <summary>
		/// The name of this destination type, for use on buttons.
		/// </summary>
		public string Name
		{
			get
			{
				// Throws ArgumentOutOfRangeException for an unknown medium or format.
				return GetName(_medium, _format);
			}
		}

		/// <summary>
		/// Returns a list of the given destination type.
		/// </summary>
		/// <param name="medium">Medium for the destination type.</param>
		/// <param name="format">Format for the destination type.</param>
		/// <returns>A list containing the requested destination type.</returns>
		public static List<DestinationType> MakeListOfOne(DestinationMedia medium, DocumentFormats format)
		{
			DestinationType type = new DestinationType(medium, format);
			// Throws as the constructor does when a non-printer medium is given DontCare.
			return new List<DestinationType>(1) { type };
		}

		/// <summary>
		/// Gets an appropriate name for the destination button.
		/// </summary>
		private static string GetName(DestinationMedia medium, DocumentFormats format)
		{
			switch (format)
			{
				case DocumentFormats.Pdf:
					return GetName(medium, @"PDF");
				case DocumentFormats.Tiff:
					return GetName(medium, @"TIFF");
				// Reached only when the setters pair DontCare with a non-printer medium; for
				// example, File gives "To unspecified file".
				case DocumentFormats.DontCare:
					return GetName(medium, @"unspecified");
				default:
					throw new ArgumentOutOfRangeException(@"format", format, @"Failed to make destination name; unknown format.");
			}
		}

		/// <summary>
		/// Gets an appropriate name for the destination button.
		/// </summary>
		private static string GetName(DestinationMedia medium, string formatName)
		{
			switch (medium)
			{
				case DestinationMedia.File:
					return string.Format(@"To {0} file", formatName);
				case DestinationMedia.Email:
					return string.Format(@"By email as {0}", formatName);
				case DestinationMedia.Printer:
					// The format is ignored for printers.
					return @"To printer";
				case DestinationMedia.Trim:
					return string.Format(@"To TRIM as {0}", formatName);
				case DestinationMedia.Ecm:
					return string.Format(@"To ECM as {0}", formatName);
				default:
					throw new ArgumentOutOfRangeException(@"medium", medium, @"Failed to make destination name; unknown medium.");
			}
		}

		private DocumentFormats _format;
		private DestinationMedia _medium;
	}

	/// <summary>
	/// Reads and writes a DestinationType list from/to the system registry.
	/// </summary>
	/// <remarks>
	/// The following shows an example of the keys and their values in the user area of the registry, under CurrentUser\Software:
	/// >RapidRedactDefault
	///		>Destination 001
	///			Medium = File
	///			Format = PDF
	///		>Destination 002
	///			Medium = File
	///			Format = TIFF
	/// </remarks>
	internal class DestinationTypeRegistryHelper
	{
		// The fixed registry value names:
		private const string mediumValueName = @"Medium";
		private const string formatValueName = @"Format";

		/// <summary>
		/// Gets a list of destination types from the registry.
		/// If the list is absent or empty, defaults are returned.
		/// </summary>
		/// <param name="keyName">Name of the subkey containing destination types.</param>
		/// <param name="keyPath">The path of the destination type subkeys, e.g. Software\\RapidRedact.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <param name="defaultTypes">A list of destination types to return in the case that one is not found in the registry.</param>
		/// <returns>A list of destination types read from the registry.</returns>
		public static List<DestinationType> GetTypes(string keyName, string keyPath, List<DestinationType> defaultTypes)
		{
			// When nothing readable is stored, returns the caller's defaultTypes instance itself,
			// not a copy. This includes the case where every stored entry fails to parse.
			List<DestinationType> types = GetTypes(System.IO.Path.Combine(keyPath, keyName), keyName);
			return types.Count == 0 ? defaultTypes : types;
		}

		/// <summary>
		/// Writes a list of destination types into the registry.
		/// </summary>
		/// <param name="types">A list of destinations to write.</param>
		/// <param name="keyName">Name of the subkey containing destination types.</param>
		/// <param name="keyPath">The path of the destination type subkeys.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		public static void SetTypes(List<DestinationType> types, string keyName, string keyPath)
		{
			string fullKeyPath = System.IO.Path.Combine(keyPath, keyName);
			SetNewTypes(types, fullKeyPath, keyName);
			// Writes 1..n first, then deletes leftover subkeys from n+1, so a shorter list leaves
			// no stale entries behind. With three types, deletion starts at Destination 004.
			DeleteOldTypes(types.Count + 1, fullKeyPath);
		}

		/// <summary>
		/// Gets format from the Registry.
		/// </summary>
		/// <param name="keyNames">A list of name of the subkeys containing the type.</param>
		/// <param name="keyPath">The path of the type subkey.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <param name="defaultValue">The default value to return if this value is not in the registry.</param>
		/// <returns>The value stored in the registry, or the default value if it's not there.</returns>
		/// <exception cref="FormatException">If value in registry can't be interpreted sensibly.</exception>
		public static DocumentFormats GetFormat(string[] keyNames, string keyPath, DocumentFormats defaultValue)
		{
			string value = RegistryHelper.GetString(keyNames, keyPath, null);
			if (value == null)
			{
				return defaultValue;
			}

			// Matching ignores case and surrounding spaces. "rxf" is recognised only to give a
			// clearer message; it is still rejected.
			switch (value.ToLower().Trim())
			{
				case @"pdf":
					return DocumentFormats.Pdf;
				case @"tiff":
					return DocumentFormats.Tiff;
				case @"rxf":
					throw new FormatException(string.Format(@"Skipping unsupported ""{0}"" format; valid values include PDF and TIFF.", value));
				default:
					throw new FormatException(string.Format(@"""{0}"" is not a recognised format; valid values include PDF and TIFF.", value));
			}
		}

		/// <summary>
		/// Gets medium from the Registry.
		/// </summary>
		/// <param name="keyName">The name of the subkeys containing the type.</param>
		/// <param name="keyPath">The path of the type subkey.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <param name="defaultValue">The default value to return if this value is not in the registry.</param>
		/// <returns>The value stored in the registry, or the default value if it's not there.</returns>
		/// <exception cref="FormatException">If value in registry can't be interpreted sensibly.</exception>
		public static DestinationMedia GetMedium(string keyName, string keyPath, DestinationMedia defaultValue)
		{
			string value = RegistryHelper.GetString(keyName, keyPath, null);
			if (value == null)
			{
				return defaultValue;
			}

			// Case-insensitive, so the "eMail" written by SetMedium reads back as Email.
			switch (value.ToLower().Trim())
			{
				case @"trim":
					return DestinationMedia.Trim;
				case @"file":
					return DestinationMedia.File;
				case @"email":
					return DestinationMedia.Email;
				case @"printer":
					return DestinationMedia.Printer;
				case @"ecm":
					return DestinationMedia.Ecm;
				default:
					throw new FormatException(string.Format(@"""{0}"" is not a recognised medium; valid values include FILE, EMAIL and PRINTER.", value));
			}
		}

		/// <summary>
		/// Reads a list of types from a registry subkey path.
		/// </summary>
		/// <param name="keyPath"></param>
		/// <param name="name">The name of the type being read, for use in error messages.</param>
		/// <returns></returns>
		private static List<DestinationType> GetTypes(string keyPath, string name)
		{
			List<DestinationType> types = new List<DestinationType>();
			int typeNum = 1;	// Sub-keys are 001, 002 etc

			string subKeyPath = GetSubKeyPath(keyPath, typeNum);
			// Reading stops at the first missing number: with 001, 002 and 004 present, only two
			// subkeys are read.
			while (RegistryHelper.Exists(subKeyPath))
			{
				DestinationType type = GetType(subKeyPath, ref typeNum, name);
				// Unreadable entries are dropped but numbering continues, so one bad subkey does
				// not hide later ones.
				if (type != null)
				{
					types.Add(type);
				}

				typeNum++;
				subKeyPath = GetSubKeyPath(keyPath, typeNum);
			}

			return types;
		}

		/// <summary>
		/// Reads a type from the registry.
		/// </summary>
		/// <param name="keyPath"></param>
		/// <param name="typeNum">The number of the type being read, for use in error messages.</param>
		/// <param name="name">The name of the type being read, for use in error messages.</param>
		/// <returns></returns>
		private static DestinationType GetType(string keyPath, ref int typeNum, string name)
		{
			try
			{
				// Read the medium:
				DestinationMedia medium = GetMedium(mediumValueName, keyPath, DestinationMedia.File);

				// If the medium is "Printer", there will be no document format:
				if (medium == DestinationMedia.Printer)
				{
					// Any stored Format value is not read for printers.
					return new DestinationType(medium);
				}

				// A missing Format value means PDF, just as a missing Medium value means File.
				DocumentFormats format = GetFormat(formatValueName, keyPath, DocumentFormats.Pdf);
				return new DestinationType(medium, format);
			}
			catch (Exception ex)
			{
				// Any failure, including a FormatException from an unrecognised value, is logged
				// and the entry is skipped rather than aborting the whole list.
				OCL_Logging.Log.Warning(string.Format(@"Failed to read default {0} destination {1}: {2}", name, typeNum, ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Gets a subkey path for the given type number.
		/// </summary>
		/// <param name="keyPath"></param>
		/// <param name="typeNum">.</param>
		/// <returns></returns>
		private static string GetSubKeyPath(string keyPath, int typeNum)
		{
			// Three-digit and zero-padded: 1 gives "Destination 001", and 1000 gives "Destination
			// 1000".
			return System.IO.Path.Combine(keyPath, string.Format(@"Destination {0}", typeNum.ToString("D3")));
		}


		#region Write types

		/// <summary>
		/// Writes new types to the registry.
		/// </summary>
		/// <param name="types">List of new types to be written.</param>
		/// <param name="keyPath">The path of the destination type subkeys, e.g. Software\\RapidRedact\\.
		/// (Do not include initial HKEY_CURRENT_USER\.)</param>
		/// <param name="name">.</param>
		private static void SetNewTypes(List<DestinationType> types, string keyPath, string name)
		{
			int typeNum = 1;
			for (int i = 0; i < types.Count; i++)
			{
				typeNum = i + 1;
				// Subkeys are numbered from 1 in list order, matching the order in which GetTypes
				// reads them back.
				SetType(types[i], keyPath, typeNum, name);
			}
		}

		/// <summary>
		/// Deletes any remaining destination types, from the given number onwards, from the registry.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="keyPath"></param>
		private static void DeleteOldTypes(int from, string keyPath)
		{
			int typeNum = from;
			string subKeyPath = GetSubKeyPath(keyPath, typeNum);
			// Deletes only a consecutive run. Subkeys after a gap are left in place, though
			// GetTypes never reaches them either.
			while (RegistryHelper.Exists(subKeyPath))
			{
				RegistryHelper.DeleteSubKey(subKeyPath);
				typeNum++;
				subKeyPath = GetSubKeyPath(keyPath, typeNum);
			}
		}

		/// <summary>
		/// Writes a destination type to the registry.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="keyPath">The path of the destination subkey, e.g. Software\\RapidRedactDefaulttypes.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <param name="typeNum"></param>
		/// <param name="name">The name of the type being written, for use in error messages.</param>
		private static void SetType(DestinationType type, string keyPath, int typeNum, string name)
		{
			try
			{
				string subPath = GetSubKeyPath(keyPath, typeNum);
				SetMedium(type.Medium, mediumValueName, subPath);
				// A printer's DontCare format removes any Format value instead of writing one.
				SetFormat(type.Format, formatValueName, subPath);
			}
			catch (Exception ex)
			{
				// A failed write is logged and the remaining types are still written. If this
				// leaves the subkey absent, reading back stops at this number.
				OCL_Logging.Log.Warning(string.Format(@"Failed to write default {0} destination {1}: {2}", name, typeNum, ex.Message));
			}
		}

		public static void SetFormat(DocumentFormats value, string[] valueNames, string keyPath)
		{
			switch (value)
			{
				case DocumentFormats.Pdf:
					RegistryHelper.SetString(@"PDF", valueNames, keyPath);
					break;
				case DocumentFormats.Tiff:
					RegistryHelper.SetString(@"TIFF", valueNames, keyPath);
					break;
				case DocumentFormats.DontCare:
					// Deleting the value makes a later read fall back to the caller's default
					// format.
					RegistryHelper.DeleteValue(valueNames, keyPath);
					break;
				default:
					throw new FormatException(string.Format(@"Format ""{0}"" not expected", value));
			}
		}

		public static void SetMedium(DestinationMedia value, string valueName, string keyPath)
		{
			switch (value)
			{
				case DestinationMedia.Trim:
					RegistryHelper.SetString(@"Trim", valueName, keyPath);
					break;
				case DestinationMedia.File:
					RegistryHelper.SetString(@"File", valueName, keyPath);
					break;
				case DestinationMedia.Email:
					// Written as "eMail". GetMedium lowercases before matching, so this
					// round-trips.
					RegistryHelper.SetString(@"eMail", valueName, keyPath);
					break;
				case DestinationMedia.Printer:
					RegistryHelper.SetString(@"Printer", valueName, keyPath);
					break;
				case DestinationMedia.Ecm:
					RegistryHelper.SetString(@"Ecm", valueName, keyPath);
					break;
				default:
					throw new FormatException(string.Format(@"Medium ""{0}"" not expected", value));
			}
		}

		/// <summary>
		/// Reads a scalar DocumentFormat value from the Registry.
		/// </summary>
		/// <param name="keyName">The name of the subkey containing the value.</param>
		/// <param name="keyPath">The path of the value subkey.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <param name="defaultValue">The default value to return if this value is not in the registry.</param>
		/// <exception cref="FormatException">If value in registry can't be interpreted sensibly.</exception>
		private static DocumentFormats GetFormat(string keyName, string keyPath, DocumentFormats defaultValue)
		{
			return GetFormat(new[] { keyName }, keyPath, defaultValue);
		}

		/// <summary>
		/// Writes the given DocumentFormat to the Registry.
		/// </summary>
		/// <param name="value">The value to be written, or DontCare to delete.</param>
		/// <param name="valueName">The name of the value.</param>
		/// <param name="keyPath">The path of the value subkey.
		/// (Don't include the preceding hive root, e.g. HKEY_CURRENT_USER\\.)</param>
		/// <exception cref="FormatException">If value is not an expected DocumentFormat.</exception>
		private static void SetFormat(DocumentFormats value, string valueName, string keyPath)
		{
			var valueNames = new[] { valueName };
			SetFormat(value, valueNames, keyPath);
		}

		#endregion
	}
}

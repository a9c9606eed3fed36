// The product's own settings, kept in the registry under
// HKEY_CURRENT_USER\<RapidRedact.RegistryRoot>\Settings (one value per setting; a missing value means the default).
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using OCL_Logging;
using OCL_Trapeze;

namespace RapidRedact
{
	/// <summary>
	/// The product's settings, shared by all of its programs through the registry.
	/// </summary>
	public static partial class Settings
	{
		#region Registry locations

		/// <summary>
		/// Kept under HKEY_CURRENT_USER, so each Windows user has their own settings.
		/// </summary>
		private static string KeyPath => RapidRedact.RegistryRoot + @"\Settings";

		/// <summary>Registry sub-key (under HKCU) where Trapeze keeps its preferences for the product.</summary>
		public static string TrapezePreferencesRoot => RapidRedact.RegistryRoot + @"\Trapeze";

		/// <summary>Registry sub-key of the page numbering library's settings.</summary>
		public static string PageNumbersSettingsRoot => RapidRedact.RegistryRoot + @"\Page Numbering";

		/// <summary>Registry sub-key where version 2 kept the page numbering settings (moved to <see cref="PageNumbersSettingsRoot"/>).</summary>
		public static string V2PageNumbersSettingsRoot => RapidRedact.RegistryRoot + @"\2.0\Page Numbering";

		/// <summary>Registry sub-key of the scanner profiles.</summary>
		public static string ScannerProfilesRoot => RapidRedact.RegistryRoot + @"\Scanner Profiles";

		#endregion

		#region General

		/// <summary>
		/// Written as a number through SetEnum; a stored level name is also read.
		/// </summary>
		public static LogLevels LoggingLevel { get => GetEnum(nameof(LoggingLevel), LogLevels.Info); set => SetEnum(nameof(LoggingLevel), value); }

		public static bool LightTheme { get => GetBool(nameof(LightTheme), true); set => SetBool(nameof(LightTheme), value); }

		/// <summary>Culture name of the user interface language, or "Default" for the system's.</summary>
		public static string RedactLanguageLocaleCode { get => GetString(nameof(RedactLanguageLocaleCode), "Default"); set => SetString(nameof(RedactLanguageLocaleCode), value); }

		public static bool RememberWindowPositions { get => GetBool(nameof(RememberWindowPositions), true); set => SetBool(nameof(RememberWindowPositions), value); }

		public static bool MouseWheelZooms => GetBool(nameof(MouseWheelZooms), false);

		/// <summary>"Top" or "Bottom".</summary>
		public static string FloatingToolbarLocation => GetString(nameof(FloatingToolbarLocation), "Bottom");

		public static bool RememberImageTool => GetBool(nameof(RememberImageTool), false);

		public static bool ShowAutoRedactionDialog => GetBool(nameof(ShowAutoRedactionDialog), true);

		public static bool ShowNonTextAreas => GetBool(nameof(ShowNonTextAreas), false);

		public static bool ShowNonTextAreasWarning => GetBool(nameof(ShowNonTextAreasWarning), true);

		public static bool ShowRedactedOutputDialog => GetBool(nameof(ShowRedactedOutputDialog), true);

		public static bool ShowOpenDialogAfterRedaction { get => GetBool(nameof(ShowOpenDialogAfterRedaction), false); set => SetBool(nameof(ShowOpenDialogAfterRedaction), value); }

		public static bool ShowTemplatesDialog => GetBool(nameof(ShowTemplatesDialog), true);

		public static bool SaveReportingData { get => GetBool(nameof(SaveReportingData), false); set => SetBool(nameof(SaveReportingData), value); }

		/// <summary>Folder where the reporting data is kept (one record a finalised document) when <see cref="SaveReportingData"/> is set.</summary>
		public static string ReportingDataFolderPath { get => GetString(nameof(ReportingDataFolderPath), InDocuments("Reporting Data")); set => SetString(nameof(ReportingDataFolderPath), value); }

		public static bool DisableTrapezeDebugWarnings => GetBool(nameof(DisableTrapezeDebugWarnings), false);

		/// <summary>Talk to the staging licence server instead of the live one.</summary>
		public static bool TargetStaging => GetBool(nameof(TargetStaging), false);

		public static bool TrimFound { get => GetBool(nameof(TrimFound), false); set => SetBool(nameof(TrimFound), value); }

		public static bool TrimEnabled { get => GetBool(nameof(TrimEnabled), false); set => SetBool(nameof(TrimEnabled), value); }

		public static bool TabletFound => GetBool(nameof(TabletFound), false);

		public static bool TabletsEnabled { get => GetBool(nameof(TabletsEnabled), false); set => SetBool(nameof(TabletsEnabled), value); }

		#endregion

		#region Redaction and output

		public static bool AutoFinalise { get => GetBool(nameof(AutoFinalise), false); set => SetBool(nameof(AutoFinalise), value); }

		public static bool UseRedactionMixColour => GetBool(nameof(UseRedactionMixColour), false);

		/// <summary>RGB value of the colour redactions are mixed with when <see cref="UseRedactionMixColour"/> is set.</summary>
		public static int RedactionMixColour => GetInt(nameof(RedactionMixColour), 0x808080);

		public static bool ThumbnailsInOutput => GetBool(nameof(ThumbnailsInOutput), false);

		public static bool RemoveExemptionCodesFromRedactedOutput => GetBool(nameof(RemoveExemptionCodesFromRedactedOutput), false);

		public static bool AddPageNumbers => GetBool(nameof(AddPageNumbers), false);

		public static bool RemoveRedactedPages => GetBool(nameof(RemoveRedactedPages), false);

		/// <summary>Text shown in place of a removed redacted page (the printer driver takes up to 16 characters).</summary>
		public static string RedactedPageText => GetString(nameof(RedactedPageText), "Page Redacted");

		public static string DefaultTiffFileExtension => GetString(nameof(DefaultTiffFileExtension), ".tif");

		public static bool UseCustomFileNamePrefixes => GetBool(nameof(UseCustomFileNamePrefixes), false);

		public static string CustomRedactedFileNamePrefix => GetString(nameof(CustomRedactedFileNamePrefix), "R - ");

		public static string CustomWorkingFileNamePrefix => GetString(nameof(CustomWorkingFileNamePrefix), "W - ");

		public static string CustomAuditFileNamePrefix => GetString(nameof(CustomAuditFileNamePrefix), "A - ");

		/// <summary>Old setting, now only the default of the output's own "open file" value.</summary>
		public static bool OpenRedactedOutput { get => GetBool(nameof(OpenRedactedOutput), true); set => SetBool(nameof(OpenRedactedOutput), value); }

		/// <summary>
		/// After the deletion, OpenRedactedOutput reads true again.
		/// </summary>
		public static void DeleteOpenRedactedOutput() => DeleteValue(nameof(OpenRedactedOutput));

		/// <summary>Old setting, now only the default of the audit copy's own "open file" value.</summary>
		public static bool OpenAuditCopy => GetBool(nameof(OpenAuditCopy), false);

		public static void DeleteOpenAuditCopy() => DeleteValue(nameof(OpenAuditCopy));

		#endregion

		#region Folders

		public static bool DefaultFoldersEnabled { get => GetBool(nameof(DefaultFoldersEnabled), false); set => SetBool(nameof(DefaultFoldersEnabled), value); }

		public static bool DefaultFoldersDeleteInputFiles { get => GetBool(nameof(DefaultFoldersDeleteInputFiles), false); set => SetBool(nameof(DefaultFoldersDeleteInputFiles), value); }

		public static string DefaultFoldersInputFolderPath { get => GetString(nameof(DefaultFoldersInputFolderPath), InDocuments("Input")); set => SetString(nameof(DefaultFoldersInputFolderPath), value); }

		/// <summary>
		/// Unset output folders follow the current input folder. With the input folder at C:\In,
		/// this is C:\In\Redacted Files.
		/// </summary>
		public static string DefaultFoldersRedactedOutputFolderPath { get => GetString(nameof(DefaultFoldersRedactedOutputFolderPath), Path.Combine(DefaultFoldersInputFolderPath, "Redacted Files")); set => SetString(nameof(DefaultFoldersRedactedOutputFolderPath), value); }

		public static string DefaultFoldersWorkingCopyFolderPath => GetString(nameof(DefaultFoldersWorkingCopyFolderPath), Path.Combine(DefaultFoldersInputFolderPath, "Working Copies"));

		public static string DefaultFoldersAuditCopyFolderPath => GetString(nameof(DefaultFoldersAuditCopyFolderPath), Path.Combine(DefaultFoldersInputFolderPath, "Audit Copies"));

		public static string ScannedDocsFolderPath => GetString(nameof(ScannedDocsFolderPath), InDocuments("Scanned Documents"));

		/// <summary>
		/// A stored empty string is returned as it is, not replaced by the default.
		/// TemplateFolderIsSet counts it as not set.
		/// </summary>
		public static string TemplateFolderPath => GetString(nameof(TemplateFolderPath), InDocuments("Templates"));

		/// <summary>Whether the user has chosen a template folder (rather than using the default).</summary>
		public static bool TemplateFolderIsSet => !string.IsNullOrEmpty(GetValue(nameof(TemplateFolderPath)) as string);

		#endregion

		#region OCR and PDF

		/// <summary>
		/// How much OCR is done. The printer driver's names are other names of the same levels.
		/// </summary>
		public enum OcrLevels
		{
			Disabled = 0,   // No OCR
			SoftPages = 1,  // OCR only pages that have no text
			All = 2,        // OCR every page

			/// <summary>
			/// These aliases share the numbers of the levels above, so either name read from the
			/// registry gives the same level.
			/// </summary>
			Off = Disabled,
			LocalOnly = SoftPages,
			OverrideAccuracy = All
		}

		public static OcrLevels OcrLevel => GetEnum(nameof(OcrLevel), OcrLevels.SoftPages);

		/// <summary>Pixels added to the bottom and right of each OCR word rectangle.</summary>
		public static int OcrPadding => GetInt(nameof(OcrPadding), 2);

		public static bool RetainOcrText => GetBool(nameof(RetainOcrText), false);

		/// <summary>
		/// How PDFs are opened: with Preview (the default) they are converted to TIFF and sent page by page,
		/// otherwise they go to the Review Tool as they are.
		/// </summary>
		public static PDFFileOpenType PDFFileOpenType => GetEnum(nameof(PDFFileOpenType), PDFFileOpenType.PDFFileOpenTypePreview);

		/// <summary>
		/// The product's names of the <see cref="PDFFileOpenType"/> values (Trapeze's "preview" is the conversion to TIFF).
		/// </summary>
		public static class PDFFileOpenTypes
		{
			/// <summary>
			/// The same value as the preview member, under the product's own name.
			/// </summary>
			public const PDFFileOpenType ConvertToTiff = PDFFileOpenType.PDFFileOpenTypePreview;
		}

		public static ColourType ColourTypeForPdftoTiff => GetEnum(nameof(ColourTypeForPdftoTiff), ColourType.BlackOrWhite1Bit);

		public static bool DitherPdfDocument => GetBool(nameof(DitherPdfDocument), true);

		public static bool BatchLoadPages => GetBool(nameof(BatchLoadPages), false);

		/// <summary>Pages in a batch; 0 lets the job choose.</summary>
		public static int BatchLoadSize => GetInt(nameof(BatchLoadSize), 0);

		/// <summary>Pages before this page number are sent one at a time.</summary>
		public static int BatchLoadStart => GetInt(nameof(BatchLoadStart), 0);

		/// <summary>
		/// The compression for saving a page of the given colour type: CCITT group 4 for 1-bit pages, otherwise Flate,
		/// unless the registry names another for that colour type ("Compression" + colour type).
		/// </summary>
		public static CompressionMethod GetCompression(ColourType colourType)
		{
			// 1-bit pages default to CCITT group 4, which codes only black and white. All other
			// colour types default to Flate.
			bool oneBit = colourType == ColourType.White1Bit || colourType == ColourType.BlackOrWhite1Bit;
			// The value name includes the colour type's enum name, e.g.
			// "CompressionBlackOrWhite1Bit".
			return GetEnum("Compression" + colourType, oneBit ? CompressionMethod.CcittGroup4 : CompressionMethod.Flate);
		}

		/// <summary>
		/// Whether files with the given extension (e.g. ".docx") are converted to PDF for redaction.
		/// </summary>
		public static bool GetConvertToPdf(string extension) => GetBool("ConvertToPdf" + extension?.ToLowerInvariant(), true);

		#endregion

		#region Bracketed text

		// The value of each is its index in the bracket strings "[{(<" and "]})>" (BracketedTextSearchTarget).
		public enum BracketTypes
		{
			/// <summary>
			/// This is not an index into the bracket strings; only the values 0 to 3 are.
			/// </summary>
			Unknown = -1,
			Square = 0,
			Curly = 1,
			Round = 2,
			Angle = 3
		}

		/// <summary>Old setting, now a search target.</summary>
		public static bool RedactBracketedText => GetBool(nameof(RedactBracketedText), false);

		/// <summary>Old setting, now a search target.</summary>
		public static BracketTypes RedactionBracketsType => GetEnum(nameof(RedactionBracketsType), BracketTypes.Square);

		/// <summary>Removes the old bracketed text settings once they are search targets.</summary>
		public static void RemoveBracketedTextSettings()
		{
			// Once these values are deleted, the old getters return their defaults (false and
			// Square).
			DeleteValue(nameof(RedactBracketedText));
			DeleteValue(nameof(RedactionBracketsType));
		}

		#endregion

		#region Watermark and licence

		/// <summary>
		/// Whether pages are watermarked: set by <see cref="AdjustTrialSettings"/> for a trial licence.
		/// Until a licence has been set it is on, as no licence counts as a trial.
		/// </summary>
		public static bool AddWatermark { get; private set; } = true;

		public static string WatermarkText
		{
			get
			{
				// Null or empty text falls back to the built-in text.
				string text = TrialLicenseWatermarkText;
				return string.IsNullOrEmpty(text) ? "Trial Version" : text;
			}
		}

		/// <summary>The watermark to put on each page, or null for none.</summary>
		public static Watermark Watermark => AddWatermark ? new Watermark(WatermarkText) : null;

		/// <summary>Trial watermark text sent by the licence server (null or empty for the default); kept in memory only.</summary>
		public static string TrialLicenseWatermarkText { get; set; }

		/// <summary>
		/// Adjusts the settings to the licence just set: a trial licence watermarks every page, a full one does not.
		/// </summary>
		public static void AdjustTrialSettings(bool isTrial)
		{
			// This changes memory only and leaves the registry untouched, so each run starts
			// watermarked until a licence is set.
			AddWatermark = isTrial;
		}

		/// <summary>When product information is next sent to the licence server (UTC).</summary>
		public static DateTime SendProductInfoWhen { get => GetDateTime(nameof(SendProductInfoWhen), DateTime.MinValue); set => SetDateTime(nameof(SendProductInfoWhen), value); }

		/// <summary>When the licence must next be validated with the licence server, as the server said; kept in memory only.</summary>
		public static string ValidateNext { get; set; }

		#endregion

		#region Registry helpers

		private static string InDocuments(string folderName)
		{
			// For example, "Templates" gives <Documents>\RapidRedact\Templates for the current
			// user.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RapidRedact", folderName);
		}

		/// <summary>
		/// This never throws. A missing key, a missing value or a failed read (which is logged) all
		/// give null, so every getter falls back to its default.
		/// </summary>
		private static object GetValue(string name)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
				{
					return key?.GetValue(name);
				}
			}
			catch (Exception ex)
			{
				Log.Warning($"Failed to read setting {name}: {ex.Message}");
				return null;
			}
		}

		private static void SetValue(string name, object value, RegistryValueKind kind)
		{
			// CreateSubKey creates the key on the first write. Unlike reads, failures here are not
			// caught and reach the caller.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
			{
				key.SetValue(name, value, kind);
			}
		}

		private static void DeleteValue(string name)
		{
			// Opened writable. A missing key or value is ignored, so deleting twice does nothing
			// more.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
			{
				key?.DeleteValue(name, false);
			}
		}

		private static string GetString(string name, string defaultValue)
		{
			// A stored value of another kind, such as a DWord, gives the default rather than its
			// text.
			return GetValue(name) as string ?? defaultValue;
		}

		private static void SetString(string name, string value)
		{
			// Writing null deletes the value, so the getter returns its default again. An empty
			// string is stored as it is.
			if (value == null)
			{
				DeleteValue(name);
			}
			else
			{
				SetValue(name, value, RegistryValueKind.String);
			}
		}

		private static int GetInt(string name, int defaultValue)
		{
			object value = GetValue(name);
			// DWord values come back as int. Any other kind that is not a string, such as a QWord,
			// gives the default.
			if (value is int number)
			{
				return number;
			}
			// Strings are parsed with the invariant culture: "12" gives 12, while "0x0C" or "12.0"
			// give the default.
			return int.TryParse(value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : defaultValue;
		}

		private static bool GetBool(string name, bool defaultValue)
		{
			// A string value may be "True" or "False" in any case. Any other string falls through
			// to GetInt, so "1" is true and "yes" gives the default.
			if (GetValue(name) is string text && bool.TryParse(text, out bool flag))
			{
				return flag;
			}
			// Any nonzero number is true, e.g. a DWord of 2.
			return GetInt(name, defaultValue ? 1 : 0) != 0;
		}

		private static void SetBool(string name, bool value)
		{
			SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
		}

		private static T GetEnum<T>(string name, T defaultValue) where T : struct, Enum
		{
			// A string value may hold a member name in any case, or a number, since Enum.TryParse
			// accepts both: "all" and "2" both give OcrLevels.All.
			if (GetValue(name) is string text && Enum.TryParse(text, true, out T named))
			{
				return named;
			}
			// Enum.ToObject does not check that the number names a member, so a stored DWord of 7
			// comes back as (T)7 rather than as the default.
			return (T)Enum.ToObject(typeof(T), GetInt(name, Convert.ToInt32(defaultValue)));
		}

		private static void SetEnum<T>(string name, T value) where T : struct, Enum
		{
			// Stored as the number, not the name, so renumbering a member changes what every
			// stored value means. GetEnum reads either form back.
			SetValue(name, Convert.ToInt32(value), RegistryValueKind.DWord);
		}

		private static DateTime GetDateTime(string name, DateTime defaultValue)
		{
			// Reads back what SetDateTime writes. RoundtripKind keeps the Kind, so a value written
			// as UTC comes back as UTC. A missing or unparseable value gives the default.
			return DateTime.TryParse(GetValue(name) as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value)
				? value
				: defaultValue;
		}

		private static void SetDateTime(string name, DateTime value)
		{
			// The round-trip "o" format keeps the Kind and the full precision, and reads the same
			// in every culture.
			SetValue(name, value.ToString("o", CultureInfo.InvariantCulture), RegistryValueKind.String);
		}

		#endregion
	}
}

namespace RapidRedact
{
	// The ECM library's AuthMethod, found through the same usings as EcmHelper uses.
	using OCL_ECM;
	using OCL_ECM_UI;
	using OCL_UI;

	public static partial class Settings
	{
		#region ECM

		public static string EcmServerUrl => GetString(nameof(EcmServerUrl), "");

		/// <summary>
		/// AuthMethod here is the ECM library's type, resolved through the usings inside this
		/// namespace block. The Content Manager block resolves the same name to its own type.
		/// </summary>
		public static AuthMethod EcmAuthMethod { get => GetEnum(nameof(EcmAuthMethod), AuthMethod.IntegratedWindows); set => SetEnum(nameof(EcmAuthMethod), value); }

		public static string EcmUsername { get => GetString(nameof(EcmUsername), ""); set => SetString(nameof(EcmUsername), value); }

		/// <summary>OAuth client ID of the product on the ECM server.</summary>
		public static string EcmRedactClientId => GetString(nameof(EcmRedactClientId), "");

		public static bool EcmUseRenditionIfExists => GetBool(nameof(EcmUseRenditionIfExists), true);

		/// <summary>File type (extension, without the dot) of the rendition to use.</summary>
		public static string EcmRenditionFileType => GetString(nameof(EcmRenditionFileType), "pdf");

		public static string EcmRenditionFormat => GetString(nameof(EcmRenditionFormat), "PDF");

		#endregion
	}
}

namespace RapidRedact
{
	// The Content Manager library's AuthMethod, found through the same usings as ContentManagerHelper uses.
	using OCL_CM_Common;
	using OCL_CM_NET_SDK;
	using OCL_CM_Service_API;
	using OCL_CM_UI;

	public static partial class Settings
	{
		#region Content Manager

		/// <summary>
		/// Stored by number, with the members numbered 0, 1, 2 in this order. Inserting a member
		/// above another changes what stored values mean.
		/// </summary>
		public enum ContentManagerConnectionType
		{
			ComSdk,
			NetSdk,
			ServiceApi
		}

		/// <summary>
		/// A stored name such as "ServiceApi" is also accepted.
		/// </summary>
		public static ContentManagerConnectionType ContentManagerConnection => GetEnum(nameof(ContentManagerConnection), ContentManagerConnectionType.NetSdk);

		public static string ContentManagerWorkgroupServer { get => GetString(nameof(ContentManagerWorkgroupServer), ""); set => SetString(nameof(ContentManagerWorkgroupServer), value); }

		/// <summary>
		/// This AuthMethod is the Content Manager library's type, from the usings of this block.
		/// </summary>
		public static AuthMethod ContentManagerAuthMethod { get => GetEnum(nameof(ContentManagerAuthMethod), AuthMethod.Windows); set => SetEnum(nameof(ContentManagerAuthMethod), value); }

		public static string ContentManagerUsername { get => GetString(nameof(ContentManagerUsername), ""); set => SetString(nameof(ContentManagerUsername), value); }

		/// <summary>The dataset to connect to; empty for the .NET SDK's default.</summary>
		public static string ContentManagerDatabaseId => GetString(nameof(ContentManagerDatabaseId), "");

		public static string ContentManagerDatabaseServer => GetString(nameof(ContentManagerDatabaseServer), "");

		public static int ContentManagerDatabasePort => GetInt(nameof(ContentManagerDatabasePort), 1137);

		#endregion
	}
}

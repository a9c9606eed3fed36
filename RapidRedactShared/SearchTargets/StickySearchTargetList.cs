/*
 * Persists the search target list as one XML string through RegistryHelper, converting with
 * SearchTargetXmlHelper on every get and set. Each get parses anew and returns a fresh list, so
 * changes to that list are kept only by assigning Value. The default comes from a legacy XML file
 * in the application data folder when one exists, otherwise an empty serialized list. Saving
 * deletes that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OCL_Logging;
using OCL_Persist;

namespace RapidRedact.SearchTargets
{
	public class StickySearchTargetList : StickyValue
	{
		/// <summary>
		/// Read-only: assigning it throws.
		/// </summary>
		public static string RegistryKeyPath { get { return DestRegKeyPath; } set { throw new InvalidOperationException(); } }
		public StickySearchTargetList(string id) : base(id)
		{
			// The default is computed once per instance, so the legacy file is read at
			// construction.
			_defaultValue = File.Exists(OldDefaultTargetsPath) ? TargetsFromXmlFile(OldDefaultTargetsPath) : EmptyTargetList();
		}

		public List<SearchTarget> Value
		{
			get
			{
				// _defaultValue is passed as the default argument, so it is parsed the same way as
				// stored XML.
				SearchTargetXmlHelper helper = new SearchTargetXmlHelper(RegistryHelper.GetString(registryName, DestRegKeyPath, _defaultValue));
				return helper.SearchTargets;
			}
			set
			{
				SearchTargetXmlHelper helper = new SearchTargetXmlHelper(value);
				RegistryHelper.SetString(helper.GetXml(), registryName, DestRegKeyPath);
				// After a save, the legacy file and the bracketed-text settings are removed;
				// failures there are only logged.
				EnsureOldFileDeleted();
			}
		}

		private static string OldDefaultTargetsPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorrovikRapidRedact\\RedactionTargets.XML"); } }

		/// <summary>
		/// With bracketed text redaction off, the file text is returned unparsed. Otherwise it is
		/// parsed, a bracketed target for the configured bracket type is added when none matches,
		/// and the list is reserialized. Any error yields an empty list.
		/// </summary>
		private static string TargetsFromXmlFile(string oldFilePath)
		{
			try
			{
				using (TextReader sourceReader = new StreamReader(oldFilePath))
				{
					if (!Settings.RedactBracketedText)
					{
						return sourceReader.ReadToEnd();
					}
					// Add an existing bracketed text target if necessary, so it's editable in the UI.
					SearchTargetXmlHelper helper = new SearchTargetXmlHelper(sourceReader.ReadToEnd());
					EnsureIncludesBracketedTextTarget(helper.SearchTargets, Settings.RedactionBracketsType);
					return helper.GetXml();
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to read old default redaction target file.");
				return EmptyTargetList();
			}
		}

		private static void EnsureIncludesBracketedTextTarget(List<SearchTarget> searchTargets, Settings.BracketTypes bracketType)
		{
			foreach (SearchTarget target in searchTargets)
			{
				BracketedTextSearchTarget bracketedTextTarget = target as BracketedTextSearchTarget;
				if (bracketedTextTarget != null && bracketedTextTarget.BracketType == bracketType)
				{
					return;
				}
			}
			SearchTarget newBracketedTextTarget = new BracketedTextSearchTarget(Guid.NewGuid(), Settings.RedactionBracketsType);
			searchTargets.Add(newBracketedTextTarget);
		}

		private static string EmptyTargetList()
		{
			try
			{
				SearchTargetXmlHelper helper = new SearchTargetXmlHelper(new List<SearchTarget>());
				return helper.GetXml();
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to make empty target list.");
				// An empty string still works as a default, because the string constructor turns
				// whitespace-only input into an empty list.
				return string.Empty;
			}
		}

		private void EnsureOldFileDeleted()
		{
			try
			{
				FileHelper.DeleteFile(OldDefaultTargetsPath);
				Settings.RemoveBracketedTextSettings();
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to delete old default redaction target file.");
			}
		}

		#region private constants

		private static readonly string DestRegKeyPath = Path.Combine(stickyRootRegKeyPath, "search targets");

		#endregion

		#region private fields

		private readonly string _defaultValue;

		#endregion
	}
}

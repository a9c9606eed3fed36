using Microsoft.Win32;
using System;
using System.IO;
using OCL_Logging;
using Log = OCL_Logging.Log;

namespace RapidRedact
{
	/// <summary>
	/// Helper methods for product upgrade handling
	/// </summary>
	public static class UpgradeHelper
	{
		/// <summary>
		/// Migrate files from one directory to another
		/// </summary>
		/// <param name="sourceDir">Source directory</param>
		/// <param name="destDir">Destination directory</param>
		public static void Migrate(string sourceDir, string destDir)
		{
			Log.Verbose($"Migrating files from {sourceDir} to {destDir}");

			// Every failure is logged and swallowed, so callers cannot tell whether the migration
			// finished.
			try
			{
				if (!Directory.Exists(destDir))
				{
					Directory.CreateDirectory(destDir);
					Log.Verbose($"Created folder '{destDir}'");
				}

				bool error = false;
				// Only top-level files are moved. Subfolders stay behind.
				foreach (string fileName in Directory.GetFiles(sourceDir))
				{
					try
					{
						// File.Move throws if the destination already has a file with that name.
						// That file stays in the source, and the source folder is then kept.
						File.Move(fileName, Path.Combine(destDir, Path.GetFileName(fileName)));
					}
					catch (Exception e)
					{
						Log.Error(e, $"Failed to move '{fileName}'");
						error = true;
					}
				}

				// Clean up the old folder if all files moved successfully
				if (!error)
				{
					// This delete is not recursive. It throws if any subfolder or unmoved file
					// remains, and the outer catch logs that.
					Directory.Delete(sourceDir);
					Log.Verbose($"Deleted folder '{sourceDir}'");
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to migrate files");
			}
		}

		/// <summary>
		/// Migrate templates, also copying the exemplars
		/// </summary>
		/// <param name="sourceDir">Source directory</param>
		/// <param name="destDir">Destination directory</param>
		/// <remarks>
		/// Utilized when upgrading from 3.1.x to 3.2.0 when path to ProgramData
		/// changed from COMPANY_NAME\Rapid_Redact to COMPANY_NAME\Rapid_Redact_Team
		/// </remarks>
		public static void MigrateTemplates(string sourceDir, string destDir)
		{
			Log.Verbose($"Migrating templates from {sourceDir} to {destDir}");
			// Migrate never throws, so the templates below are read from destDir even after a
			// partial move.
			Migrate(sourceDir, destDir);

			var templates = TemplateHelper.GetTemplates(destDir);

			if (templates != null)
			{
				// The migration changed the path of the exemplar files, update the paths
				Log.Verbose("Updating template exemplar paths");
				foreach (var template in templates)
				{
					var fileName = Path.GetFileName(template.ExemplarPath);
					var newPath = Path.Combine(destDir, fileName);

					// A path is redirected only when the exemplar actually arrived in destDir.
					// Otherwise the old path is kept.
					if (File.Exists(newPath))
					{
						template.ExemplarPath = newPath;
					}
				}

				// Ensure changes to paths are saved
				TemplateHelper.Save(templates, destDir);
			}
		}

		/// <summary>
		/// Rename exemption codes.
		/// </summary>
		public static void RenameExemptionCodes()
		{
			OCL_Logging.Log.Count();

			try
			{
				// Map <current name, new name>
				var map = new System.Collections.Generic.Dictionary<string, string>
				{
					{
						"s" +
						"REGULATION (EC) No 1049/2001 OF THE EUROPEAN PARLIAMENT AND OF THE COUNCIL Article 4",
						"sEU - Public Access (Regulation (EC) No 1049/2001 of the European Parliament)"
					},
					{
						"sFreedom of Information Act (50 U.S.C. 552)", "sUS - Freedom of Information Act (50 U.S.C. 552)"
					},
					{
						"sIreland Data Protection Acts 1988 and 2003",
						"sIE - Data Protection Acts 1988 and 2003"
					},
					{
						"sIreland Freedom of Information Act 1997 (and Amendment 2003)",
						"sIE - Freedom of Information Act 1997 (and Amendment 2003)"
					},
					{
						"sPrivacy Act (5 U.S.C. 552a)",
						"sUS - Privacy Act (5 U.S.C. 552a)"
					},
					{
						"sFreedom of Information (Scotland) Act 2002",
						"sUK - Freedom of Information (Scotland) Act 2002"
					},
					{
						"sUK Data Protection Act 1998",
						"sUK - Data Protection Act 1998"
					},
					{
						"sUK Environmental Information Regulations 2004",
						"sUK - Environmental Information Regulations 2004"
					},
					{
						"sUK Freedom of Information Act 2000",
						"sUK - Freedom of Information Act 2000"
					},
					{
						"sWashington State",
						"sUS - Washington State"
					},
				};

				var path = Path.Combine(Settings.TrapezePreferencesRoot, "Exemption Codes");
				// The 32-bit registry view is used, so on 64-bit Windows this reads and writes the
				// 32-bit hive view.
				using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
				// If the key is missing this is null. GetValueNames then throws, and the outer
				// catch only logs it.
				using var codeSubKey = baseKey.OpenSubKey(path, true);

				foreach (var valueName in codeSubKey.GetValueNames())
				{
					try
					{
						// Map lookups are exact, including case and the leading "s" on every key.
						if (valueName.StartsWith("Order"))
						{
							// Get the orderXX name
							string name = codeSubKey.GetValue(valueName) as string;
							// A value that is not a string gives a null name, so ContainsKey
							// throws. That value is logged and the loop continues.
							if (map.ContainsKey(name))
							{
								// This codes name needs replace
								codeSubKey.SetValue(valueName, map[name]);
							}
						}

						if (valueName.StartsWith("Show"))
						{
							// Get the ShowXX name
							string showName = codeSubKey.GetValue(valueName) as string;

							// Get the index from the show name, like Show01
							string nameIndex = showName.Substring(0, showName.Length - 2);

							if (map.ContainsKey(nameIndex))
							{
								string indexValue = showName.Substring(showName.Length - 2);
								string newValue = map[nameIndex] + indexValue;
								codeSubKey.SetValue(valueName, newValue);
							}
						}
					}
					catch (Exception e)
					{
						Log.Error(e, $"Failed to handle subkey '{valueName}'");
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error during RenameExemptionCodes");
			}
		}
	}
}

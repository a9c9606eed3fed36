using System.Collections.Generic;
using Newtonsoft.Json;
using OCL_Logging;
using System;
using System.IO;
using Log = OCL_Logging.Log;

namespace RapidRedact
{
	/// <summary>
	/// Helper class for managing redacted output definitions.
	/// </summary>
	public static class RedactedOutputDefinitions
	{
		/// <summary>
		/// File path to redacted output definitions file
		/// </summary>
		public static string ConfigFilePath { get; set; }

		/// <summary>
		/// Current definitions
		/// </summary>
		public static List<RedactedOutputDefinition> Current { get; set; }

		/// <summary>
		/// Runs once, before the class is first used. Any failure is logged and swallowed so the
		/// type still loads, but ConfigFilePath and Current can then stay null.
		/// </summary>
		static RedactedOutputDefinitions()
		{
			try
			{
				InitializeDefinitions();
			}
			catch (Exception e)
			{
				OCL_Logging.Log.Error(e, "Failed to initialize RedactedOutputDefinitions");
			}
		}

		/// <summary>
		/// Save the current definitions to config file
		/// </summary>
		public static void Save()
		{			
			// A failed write is only logged; the in-memory Current is kept either way.
			try
			{
				// Properties whose value is null are left out of the file. For example, the black
				// and white default sets no Compression.
				var settings = new JsonSerializerSettings()
				{
					NullValueHandling = NullValueHandling.Ignore,
				};

				var jsonConfigString = JsonConvert.SerializeObject(Current, Formatting.Indented, settings);

				// Make sure directory exists for config file save
				string dir = Path.GetDirectoryName(ConfigFilePath);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				File.WriteAllText(ConfigFilePath, jsonConfigString);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to save config");
			}
		}

		/// <summary>
		/// Initalize the definitions
		/// </summary>
		private static void InitializeDefinitions()
		{
			using (var timer = new OCL_Logging.LogTimer("InitalizeDefinitions"))
			{
				// The file sits in the parent of the logs folder, not in the logs folder itself.
				ConfigFilePath = Path.Combine(Path.GetDirectoryName(OCL_Logging.Log.CurrentLogsDirectory), "redacted-output-definitions.json");
				// e.g. C:\ProgramData\Rapid_Redact_Team\Rapid_Redact\DocumentManager\redacted-output-definitions.json
				OCL_Logging.Log.Verbose($"Redacted output definitions file path: {ConfigFilePath}");

				// With no file yet, the defaults below are created and written straight away.
				if (File.Exists(ConfigFilePath))
				{
					Load();

					// Load always leaves Current set, to the loaded list or to defaults. Only the
					// missing-file path reaches the defaults and Save below.
					if (Current != null)
					{
						return;
					}
				}

				Current = CreateDefaultDefinitions();
				Save();
			}
		}

		/// <summary>
		/// Load definitions from config file
		/// </summary>
		private static void Load()
		{
			try
			{
				// A file holding "null", or nothing at all, deserialises to null. Current.Count
				// then throws, which lands in the catch and gives the defaults.
				Current = JsonConvert.DeserializeObject<List<RedactedOutputDefinition>>(File.ReadAllText(ConfigFilePath));

				// If an old file replaced with empty array fix it
				var save = false;

				// An empty array is never kept. It is replaced by the defaults, which are written
				// back over it.
				if (Current.Count == 0)
				{
					Current = CreateDefaultDefinitions();
					save = true;
				}

				// If definitions were composed, save them
				if (save)
				{
					Save();
				}
			}
			catch (Exception e)
			{
				// Defaults are used in memory only. The unreadable file is not overwritten, so it
				// can still be inspected or repaired.
				OCL_Logging.Log.Error(e, "Failed to load redacted output definitions, using defaults");
				Current = CreateDefaultDefinitions();
			}
		}

		/// <summary>
		/// Create default output definitions
		/// </summary>
		/// <returns>A <see cref="List{T}"/> of <see cref="RedactedOutputDefinition"/></returns>
		private static List<RedactedOutputDefinition> CreateDefaultDefinitions()
		{
			OCL_Logging.Log.Verbose($"{nameof(CreateDefaultDefinitions)} called");

			// The list order is the order the definitions are saved in. All five defaults are
			// Version 1.
			var list = new List<RedactedOutputDefinition>();

			var bw = new RedactedOutputDefinition()
			{
				Version = 1,
				Name = "Black and White",
				Description = "Best for black and white text documents.",
				Color = RedactedOutputColor.BlackAndWhite,
				Quality = RedactedOutputQuality.Medium,
				Dither = false,
				Resolution = RedactedOutputResolution.Medium
			};
			
			list.Add(bw);

			var gsl = new RedactedOutputDefinition()
			{
				Version = 1,
				Name = "Gray Scale - Smaller File Size",
				Description = "Best for normal black and white documents with images.",
				Color = RedactedOutputColor.GrayScale,
				Quality = RedactedOutputQuality.Low,
				Compression = RedactedOutputCompression.Lossy,
				Resolution = RedactedOutputResolution.Low
			};

			list.Add(gsl);

			var gsm = new RedactedOutputDefinition()
			{
				Version = 1,
				Name = "Gray Scale - Best Quality", // Looks a little bit better than black and white
				Description = "Best for black and white documents with images where image quality is important.",
				Color = RedactedOutputColor.GrayScale,
				Quality = RedactedOutputQuality.High,
				Compression = RedactedOutputCompression.Lossless,
				Resolution = RedactedOutputResolution.High
			};


			list.Add(gsm);

			var fcl = new RedactedOutputDefinition()
			{
				Version = 1,
				Name = "Colour - Smaller File Size",
				Description = "Best for normal colour documents.",
				Color = RedactedOutputColor.Color,
				Quality = RedactedOutputQuality.Low,
				Compression = RedactedOutputCompression.Lossy,
				Resolution = RedactedOutputResolution.Low
			};

			list.Add(fcl);

			var fcm = new RedactedOutputDefinition()
			{
				Version = 1,
				Name = "Colour - Best Quality",
				Description = "Best for colour documents where image quality is important.",
				Color = RedactedOutputColor.Color,
				Quality = RedactedOutputQuality.High,
				Compression = RedactedOutputCompression.Lossless,
				Resolution = RedactedOutputResolution.High
			};

			list.Add(fcm);

			return list;
		}
	}
}

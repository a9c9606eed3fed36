using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using OCL_Logging;

using Log = OCL_Logging.Log;
using OCL_Trapeze;
using CompressionMethod = OCL_Trapeze.CompressionMethod;

namespace RapidRedact
{
	/// <summary>
	/// Redacted output definition.
	/// </summary>
	public class RedactedOutputDefinition
	{
		/// <summary>
		/// Default image resolution
		/// </summary>
		const int _defaultResolution = 300;

		/// <summary>
		/// Black and white, <see cref="RedactedOutputQuality.Low"/>...should look like blue
		/// line, which uses a special bitonal technology to produce small files.
		/// </summary>
		const int _bwLow = 200;

		/// <summary>
		/// Black and white, <see cref="RedactedOutputQuality.Medium"/>...should look like lpi,
		/// same as current RapidRedact default.
		/// </summary>
		const int _bwMedium = 250;

		/// <summary>
		/// Black and white, <see cref="RedactedOutputQuality.High"/>...Trapeze default.
		/// </summary>
		const int _bwHigh = 300;

		/// <summary>
		/// Color or gray scale, <see cref="RedactedOutputQuality.Low"/>.
		/// </summary>
		const int _colorLow = 125;

		/// <summary>
		/// Color or gray scale, <see cref="RedactedOutputQuality.Medium"/>.
		/// </summary>
		const int _colorMedium = 150;

		/// <summary>
		/// Color or gray scale, <see cref="RedactedOutputQuality.High"/>.
		/// </summary>
		const int _colorHigh = 200;
		
		/// <summary>
		/// Output definition version
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Output definition name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Output definition description
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Output colour
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public RedactedOutputColor Color { get; set; }

		/// <summary>
		/// Output quality
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public RedactedOutputQuality Quality { get; set; }

		/// <summary>
		/// Dither black and white images
		/// </summary>
		public bool Dither { get; set; }

		/// <summary>
		/// Output compression
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public RedactedOutputCompression Compression { get; set; }

		/// <summary>
		/// Output resolution
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public RedactedOutputResolution Resolution { get; set; }

		/// <summary>
		/// Output resolution in dpi
		/// </summary>
		public int? ResolutionDpi { get; set; }

		public override string ToString()
		{
			// May return null when no Name has been set.
			return Name;
		}

		/// <summary>
		/// Get the Trapeze <see cref="OCL_Trapeze.ColourType"/>
		/// </summary>
		/// <returns>A <see cref="OCL_Trapeze.ColourType"/></returns>
		public OCL_Trapeze.ColourType GetColorType()
		{
			switch (Color)
			{
				case RedactedOutputColor.BlackAndWhite:
					// With dithering on, any quality other than the enum's default value yields
					// Selectable rather than Bitonal.
					if (Quality != default(RedactedOutputQuality) && Dither)
					{
						return OCL_Trapeze.ColourType.Selectable;
					}

					if (Quality == RedactedOutputQuality.High)
					{
						// High quality resolution should be 300 - bitonal causes drop to 200
						return OCL_Trapeze.ColourType.Selectable;
					}

					return OCL_Trapeze.ColourType.Bitonal;

				case RedactedOutputColor.GrayScale:
					return OCL_Trapeze.ColourType.Greyscale;

				case RedactedOutputColor.Color:
					return OCL_Trapeze.ColourType.Color;

				default:
					// An unknown colour throws here instead of falling back to a default colour
					// type.
					throw new NotImplementedException($"Unsupported redacted output colour '{Color}'");
			}
		}

		/// <summary>
		/// Get compressions to apply
		/// </summary>
		/// <returns>A <see cref="Dictionary{T, S}"/></returns>
		/// <remarks>This is a use case that is unlikely to change, so the compression mapping is hard-coded</remarks>
		public Dictionary<OCL_Trapeze.ColourType, OCL_Trapeze.CompressionMethod> GetCompressions()
		{
			// Both maps are rebuilt on every call and the chosen one is returned directly. The
			// lossy map differs only in using JpegOwn for Grey8 and Colour24.
			var lossless = new Dictionary<OCL_Trapeze.ColourType, OCL_Trapeze.CompressionMethod>
			{
				{ OCL_Trapeze.ColourType.Bitonal, OCL_Trapeze.CompressionMethod.CcittGroup4 },
				{ OCL_Trapeze.ColourType.Grey4, OCL_Trapeze.CompressionMethod.Flate },
				{ OCL_Trapeze.ColourType.Grey8, OCL_Trapeze.CompressionMethod.Flate },
				{ OCL_Trapeze.ColourType.Colour4, OCL_Trapeze.CompressionMethod.Flate },
				{ OCL_Trapeze.ColourType.Colour8, OCL_Trapeze.CompressionMethod.Flate },
				{ OCL_Trapeze.ColourType.Colour24, OCL_Trapeze.CompressionMethod.Flate }
			};

			var lossy = new Dictionary<ColourType, OCL_Trapeze.CompressionMethod>
			{
				{ ColourType.Bitonal, CompressionMethod.CcittGroup4 },
				{ ColourType.Grey4, CompressionMethod.Flate },
				{ ColourType.Grey8, OCL_Trapeze.CompressionMethod.JpegOwn },
				{ ColourType.Colour4, CompressionMethod.Flate },
				{ ColourType.Colour8, CompressionMethod.Flate },
				{ ColourType.Colour24, OCL_Trapeze.CompressionMethod.JpegOwn }
			};

			// Preset qualities ignore the Compression property. Only Custom, or an unlisted
			// quality value, reaches the Compression check below.
			if (Quality == RedactedOutputQuality.High || Quality == RedactedOutputQuality.Medium)
			{
				// Force lossless
				return lossless;
			}

			if (Quality == RedactedOutputQuality.Low)
			{
				// Force lossy
				return lossy;
			}

			// Custom quality, so use specified compression
			if (Compression == RedactedOutputCompression.Lossless)
			{
				// Any Compression value other than Lossless falls through to the lossy map.
				return lossless;
			}

			// Default to lossy
			return lossy;
		}

		/// <summary>
		/// Get the resolution for the definition
		/// </summary>
		/// <returns>Resolution, in dpi</returns>
		public int GetResolution()
		{
			// Resolution options may change depending on color options, so here we convert the preset quality to a
			// resolution value to use (if the quality is custom then we continue using the user-defined resolution)
			switch (Quality)
			{
				// This overwrites Resolution as a side effect, so a Resolution set alongside a
				// preset quality is replaced on the first call. Custom, or any unlisted quality,
				// keeps the stored value.
				case RedactedOutputQuality.High:
					Resolution = RedactedOutputResolution.High;
					break;
				case RedactedOutputQuality.Medium:
					Resolution = RedactedOutputResolution.Medium;
					break;
				case RedactedOutputQuality.Low:
					Resolution = RedactedOutputResolution.Low;
					break;
				case RedactedOutputQuality.Custom:
					// No-op, use specified value
					break;
			}

			switch (Resolution)
			{
				case RedactedOutputResolution.Custom:
					// A missing ResolutionDpi logs an error and falls back to 300 dpi rather than
					// throwing. A value that is present is returned with no range check.
					if (ResolutionDpi != null)
					{
						return ResolutionDpi.Value;
					}
					else
					{
						Log.Error($"Custom redacted output resolution needs ResolutionDpi to be specified, using {_defaultResolution}");
						return _defaultResolution;
					}
				case RedactedOutputResolution.High:
					// Black and white uses the higher table. For example, Medium gives 250 dpi for
					// black and white, but 150 for greyscale or colour.
					if (Color == RedactedOutputColor.BlackAndWhite)
					{
						return _bwHigh;
					}
            
					return _colorHigh;

        case RedactedOutputResolution.Medium:
					if (Color == RedactedOutputColor.BlackAndWhite)
					{
						return _bwMedium;
					}
            
					return _colorMedium;

				case RedactedOutputResolution.Low:
					if (Color == RedactedOutputColor.BlackAndWhite)
					{
						return _bwLow;
					}
				return _colorLow;

				default:
					// An unknown resolution throws rather than using the 300 dpi default.
					throw new NotImplementedException($"Unsupported redacted output resolution '{Resolution}'");
			}
		}
	}
}

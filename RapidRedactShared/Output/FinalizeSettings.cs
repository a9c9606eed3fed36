/*
 * Maps a source colour type and a requested quality to finalise parameters: whether to dither,
 * which compression each page colour type gets, and which resolution to use. GetQuality runs the
 * resolution mapping backwards, so a stored resolution can be turned back into a quality. Every
 * getter computes its result afresh from ColorType and Quality, so changing either property
 * changes later results.
 */
using System.Collections.Generic;

using OCL_Logging;
using OCL_Trapeze;

namespace RapidRedact
{
  /// <summary>
  /// Provides access to the suitable finalize settings as determined from input options.
  /// </summary>
  public class FinalizeSettings
  {
    /// <summary>
    /// Createsd initialises an instance of FinalizeSettings
    /// </summary>
    /// <param name="colorType"></param>
    /// <param name="quality"></param>
    public FinalizeSettings(ColourType colorType, FinalizeQuality quality)
    {
      ColorType = colorType;
      Quality = quality;
    }


    /// <summary>
    /// Gets/sets source color type
    /// </summary>
    public ColourType ColorType { get; set; }


    /// <summary>
    /// Gets/sets desired quality irrespective of colors
    /// </summary>
    public FinalizeQuality Quality { get; set; }


    /// <summary>
    /// Returns true if dithering is required, false if not.
    /// </summary>
    public bool Dither
    {
      get
      {
        // Medium and High both dither; only Low turns dithering off.
        return Quality != FinalizeQuality.Low;
      }
    }

    /// <summary>
    /// Returns the suitable DictionaryExt of page-type to compression method
    /// </summary>
    public Dictionary<ColourType, CompressionMethod> Compressions
    {
      get
      {
        var compressions = new Dictionary<ColourType, CompressionMethod>
        {
          { ColourType.BW, CompressionMethod.CCITT4 },
          { ColourType.Gray4, CompressionMethod.FlateSmall },
          { ColourType.Gray16, CompressionMethod.FlateSmall },
          { ColourType.Gray256, CompressionMethod.FlateSmall },
          { ColourType.Colour16M, CompressionMethod.FlateSmall },
          { ColourType.Colour64K, CompressionMethod.FlateSmall }
        };
        // Low quality differs from the other levels only for Gray16 and Colour64K, which switch
        // from FlateSmall to Defined. The JPEG colour types have no entry in either table.
        if (Quality == FinalizeQuality.Low)
        {
          compressions = new Dictionary<ColourType, CompressionMethod>
          {
            { ColourType.BW, CompressionMethod.CCITT4 },
            { ColourType.Gray4, CompressionMethod.FlateSmall },
            { ColourType.Gray16, CompressionMethod.Defined },
            { ColourType.Gray256, CompressionMethod.FlateSmall },
            { ColourType.Colour16M, CompressionMethod.FlateSmall },
            { ColourType.Colour64K, CompressionMethod.Defined }
          };
        }

        return compressions;
      }
    }


    /// <summary>
    /// Returns the suitable resolution.
    /// </summary>
    public int Resolution
    {
      get
      {
        // Only BW and the two JPEG colour types have a table. Any other type, such as Gray256,
        // logs an error and gets 300. For example, BW at Medium gives 250 and JPEG_Colour64K at
        // Low gives 150.
        switch (ColorType)
        {
          case ColourType.BW:
            switch (Quality)
            {
              case FinalizeQuality.Low:
                return _bwLow;
              case FinalizeQuality.Medium:
                return _bwMedium;
              case FinalizeQuality.High:
                return _bwHigh;
              default:
                Log.Error($"Unexpected quality {Quality}", 1);
                return _defaultResolution;
            }

          case ColourType.JPEG_Colour16M:  // fall through intentional 
          case ColourType.JPEG_Colour64K:
            switch (Quality)
            {
              case FinalizeQuality.Low:
                return _colorLow;
              case FinalizeQuality.Medium:
                return _colorMedium;
              case FinalizeQuality.High:
                return _colorHigh;
              default:
                Log.Error($"Unexpected quality {Quality}", 1);
                return _defaultResolution;
            }
          default:
            Log.Error($"Unexpected colour type {ColorType}", 1);
            return _defaultResolution;
        }
      }
    }

    public static FinalizeQuality GetQuality(ColourType colorType, int resolution)
    {
      Log.Verbose("GetQuality called", 1);
      // The BW checks run first because 200 is both the BW low and the colour high resolution: BW
      // with 200 returns Low, while any other type with 200 returns High.
      if (colorType == ColourType.BW && resolution == _bwLow)
      {
        return FinalizeQuality.Low;
      }

      if (colorType == ColourType.BW && resolution == _bwMedium)
      {
        return FinalizeQuality.Medium;
      }

      if (colorType == ColourType.BW && resolution == _bwHigh)
      {
        return FinalizeQuality.High;
      }

      // The colour checks do not test the type, so BW at 150 or 175 still yields Low or Medium.
      if (resolution == _colorLow)
      {
        return FinalizeQuality.Low;
      }

      if (resolution == _colorMedium)
      {
        return FinalizeQuality.Medium;
      }

      if (resolution == _colorHigh)
      {
        return FinalizeQuality.High;
      }

      Log.Error($"Unrecognized combination of colour type '{colorType}' and resolution '{resolution}'", 1);
      // An unmatched pair logs an error and falls back to High. Gray256 at 300, which is what
      // Resolution returns for that type, ends up here.
      return FinalizeQuality.High;

    }

    private const int _defaultResolution = 300;
    /// <summary>
    /// Each group's three values must stay distinct, or GetQuality could not map a resolution back
    /// to a single quality.
    /// </summary>
    private const int _bwLow = 200;
    private const int _bwMedium = 250;
    private const int _bwHigh = 300;
    private const int _colorLow = 150;
    private const int _colorMedium = 175;
    private const int _colorHigh = 200;
  }
}

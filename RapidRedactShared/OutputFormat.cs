using System.Collections.Generic;

namespace RapidRedact
{
  /// <summary>
  /// A format in which output can be written.
  /// </summary>
  public class OutputFormat
  {
    #region Public members
    public static readonly OutputFormat Tiff;
    public static readonly OutputFormat Pdf;
    public static readonly OutputFormat Rxf;

    /// <summary>
    /// Code under which the format is stored in the registry.
    /// </summary>
    public readonly string Code;

    /// <summary>
    /// File name extension, including the leading dot.
    /// </summary>
    public readonly string FileExtension;

    /// <summary>
    /// True if output in this format is finalised.
    /// </summary>
    public readonly bool Finalised;
    #endregion Public members

    /// <summary>
    /// The instances must exist before the dictionaries are filled. Dictionary.Add throws on a
    /// duplicate code, so every code must be distinct.
    /// </summary>
    static OutputFormat()
    {
      Tiff = new OutputFormat(tiffCode, true, "TIFF");
      Pdf = new OutputFormat(pdfCode, true, "PDF");
      Rxf = new OutputFormat(rxfCode, false, "Working copy");

      formatsByCode = new Dictionary<string, OutputFormat>();
      formatsByCode.Add(tiffCode, Tiff);
      formatsByCode.Add(pdfCode, Pdf);
      formatsByCode.Add(rxfCode, Rxf);

      formatsByOldCode = new Dictionary<OldCodes, OutputFormat>();
      formatsByOldCode.Add(OldCodes.Tiff, Tiff);
      formatsByOldCode.Add(OldCodes.Pdf, Pdf);
      formatsByOldCode.Add(OldCodes.Rxf, Rxf);
    }

    #region Public methods
    /// <summary>
    /// Returns the format with the given code, or null if there is none.
    /// </summary>
    public static OutputFormat GetByCode(string code)
    {
      if (code == null)
      {
        return null;
      }
      // An unknown code gives null rather than an exception.
      if (!formatsByCode.ContainsKey(code))
      {
        return null;
      }
      return formatsByCode[code];
    }

    /// <summary>
    /// Returns the format with the given pre-version 4.4 numeric code, or null if there is none.
    /// </summary>
    public static OutputFormat GetByOldCode(int numCode)
    {
      // Any int is accepted. Values with no mapping, including None (10), give null.
      return GetByOldCode((OldCodes)numCode);
    }

    /// <summary>
    /// Returns the format with the given pre-version 4.4 character code, or null if there is none.
    /// </summary>
    public static OutputFormat GetByOldCode(char charCode)
    {
      // Maps a digit-like character to its old code by offset from '0'. '8' gives 8 (Tiff) and '9'
      // gives 9 (Pdf). ';' gives 59 - 48 = 11, which is Rxf.
      return GetByOldCode((OldCodes)(charCode - '0'));
    }

    public override string ToString()
    {
      return caption;
    }
    #endregion Public methods

    #region Private methods
    private OutputFormat(string code, bool finalised, string caption)
    {
      this.caption = caption;
      Code = code;
      // The extension is derived from the code. "tiff" gives ".tiff" and "pdf" gives ".pdf".
      FileExtension = "." + code;
      Finalised = finalised;
    }

    private static OutputFormat GetByOldCode(OldCodes code)
    {
      if (!formatsByOldCode.ContainsKey(code))
      {
        return null;
      }
      return formatsByOldCode[code];
    }
    #endregion Private methods

    #region Private members
    /// <summary>
    /// None (10) is deliberately left out of formatsByOldCode, so it always looks up as null.
    /// </summary>
    private enum OldCodes
    {
      Tiff = 8,
      Pdf = 9,
      None = 10,
      Rxf = 11,
    }

    private string caption;
    private static Dictionary<string, OutputFormat> formatsByCode;
    private static Dictionary<OldCodes, OutputFormat> formatsByOldCode;

    private const string tiffCode = "tiff";
    private const string pdfCode = "pdf";
    private const string rxfCode = "rxf";
    #endregion Private members
  }
}

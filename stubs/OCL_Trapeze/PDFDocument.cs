// Stand-in for OCL_Trapeze.PDFDocument: page count, page images and page text of a PDF, handed on to
// Debian's poppler-utils: pdfinfo (page count), pdftoppm (page image as PNM on stdout: 300 dpi for 1-bit,
// 200 dpi otherwise, unless the caller asks for a resolution) and pdftotext -bbox-layout (words and boxes,
// scaled from points to the pixels of the last page image made).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using OCL_Logging;

namespace OCL_Trapeze
{
    public sealed class PDFDocument : IDisposable
    {
        public enum DitherMode
        {
            NoDither,
            Dither
        }

        private static readonly Regex WordOrLine = new Regex(
            "<line[ >]|<word xMin=\"([^\"]+)\" yMin=\"([^\"]+)\" xMax=\"([^\"]+)\" yMax=\"([^\"]+)\">([^<]*)</word>",
            RegexOptions.Compiled);

        private readonly string path;
        private readonly string password;
        private int pageCount = -1;
        private double textDpi = 200;   // the resolution page text boxes are given in

        private PDFDocument(string path, string password)
        {
            this.path = path;
            this.password = password;
        }

        public static PDFDocument OpenExisting(string path, bool writable, string password)
        {
            if (!File.Exists(path))
                throw new TrapezeException($"File not found: {path}", 2);
            return new PDFDocument(path, password);
        }

        public int PageCount
        {
            get
            {
                if (pageCount < 0)
                {
                    string info = Encoding.UTF8.GetString(ExternalTool.Run("pdfinfo", PasswordArgument + ExternalTool.Quote(path), 60000,
                        TrapezeRRError.PdfInvalid));
                    Match match = Regex.Match(info, @"^Pages:\s+(\d+)", RegexOptions.Multiline);
                    if (!match.Success)
                        throw new TrapezeException($"pdfinfo gave no page count for \"{path}\"", TrapezeRRError.PdfInvalid);
                    pageCount = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                }
                return pageCount;
            }
        }

        /// <summary>
        /// Renders a page. <paramref name="resolution"/>: the resolution wanted if it has one, else it is set to
        /// the resolution used. The two flags are accepted; poppler's defaults (anti-aliased, annotations drawn) are used.
        /// </summary>
        public WinHandle GetDib(int pageNum, ColourType colourType, DitherMode ditherMode, bool antiAlias,
            bool renderAnnotations, ref TiffDocument.ResolutionScale resolution)
        {
            bool oneBit = colourType == ColourType.Bitonal || colourType == ColourType.White1Bit;
            bool grey = colourType == ColourType.Gray4 || colourType == ColourType.Grey4 || colourType == ColourType.Grey8;
            double dpi = TiffDocument.ToDpi(resolution);
            if (dpi <= 0)
                dpi = oneBit ? 300 : 200;
            string mode = oneBit && ditherMode == DitherMode.Dither ? "-mono " : oneBit || grey ? "-gray " : "";
            string args = $"-f {pageNum} -l {pageNum} -r {dpi.ToString(CultureInfo.InvariantCulture)} {mode}{PasswordArgument}{ExternalTool.Quote(path)}";
            byte[] pnm = ExternalTool.Run("pdftoppm", args, 300000, TrapezeRRError.PdfInvalid);
            textDpi = dpi;
            resolution = TiffDocument.MakeResolution(dpi, Units.Inch);
            Log.Verbose($"PDFDocument: rendered page {pageNum} of \"{path}\" at {dpi} dpi ({colourType}, {ditherMode})");
            return PnmToDib(pnm, dpi, oneBit);
        }

        /// <summary>The text of a page with its word boxes (empty if the page has no text layer).</summary>
        public OcrText GetOcrText(int pageNum)
        {
            string args = $"-f {pageNum} -l {pageNum} -bbox-layout {PasswordArgument}{ExternalTool.Quote(path)} -";
            string html = Encoding.UTF8.GetString(ExternalTool.Run("pdftotext", args, 120000, TrapezeRRError.PdfInvalid));
            double scale = textDpi / 72.0;
            var words = new List<OcrText.Word>();
            int line = -1;
            foreach (Match match in WordOrLine.Matches(html))
            {
                if (!match.Groups[1].Success)
                {
                    line++;
                    continue;
                }
                string text = WebUtility.HtmlDecode(match.Groups[5].Value).Trim();
                if (text.Length == 0)
                    continue;
                int Coordinate(int group) => (int)Math.Round(double.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture) * scale);
                words.Add(new OcrText.Word
                {
                    Line = line,
                    Box = new WinRect(Coordinate(1), Coordinate(2), Coordinate(3), Coordinate(4)),
                    Text = text
                });
            }
            return OcrText.FromWords(words);
        }

        public void Dispose()
        {
        }

        public override string ToString() => Path.GetFileName(path);

        private string PasswordArgument => string.IsNullOrEmpty(password) ? "" : $"-upw {ExternalTool.Quote(password)} ";

        /// <summary>P4 (1 = black), P5 (grey) or P6 (RGB) from pdftoppm, as a 1, 8 or 24-bit DIB.</summary>
        private static WinHandle PnmToDib(byte[] pnm, double dpi, bool oneBit)
        {
            int pos = 0;
            string NextToken()
            {
                while (pos < pnm.Length && (char.IsWhiteSpace((char)pnm[pos]) || pnm[pos] == '#'))
                {
                    if (pnm[pos] == '#')
                        while (pos < pnm.Length && pnm[pos] != '\n')
                            pos++;
                    else
                        pos++;
                }
                int start = pos;
                while (pos < pnm.Length && !char.IsWhiteSpace((char)pnm[pos]))
                    pos++;
                return Encoding.ASCII.GetString(pnm, start, pos - start);
            }

            string magic = NextToken();
            int width = int.Parse(NextToken(), CultureInfo.InvariantCulture);
            int height = int.Parse(NextToken(), CultureInfo.InvariantCulture);
            if (magic != "P4")
                NextToken(); // maximum value, 255
            int data = pos + 1;
            switch (magic)
            {
                case "P4":
                    int p4Row = (width + 7) / 8;
                    var whiteIsZero = new[] { System.Drawing.Color.White, System.Drawing.Color.Black };
                    return Dib.Build(width, height, 1, whiteIsZero, dpi, dpi, (y, row) => Array.Copy(pnm, data + y * p4Row, row, 0, p4Row));
                case "P5":
                    if (oneBit)
                        return Dib.Build(width, height, 1, null, dpi, dpi, (y, row) =>
                        {
                            for (int x = 0; x < width; x++)
                            {
                                int level = pnm[data + y * width + x];
                                Dib.SetPixel(row, x, 1, level, level, level);
                            }
                        });
                    return Dib.Build(width, height, 8, null, dpi, dpi, (y, row) => Array.Copy(pnm, data + y * width, row, 0, width));
                case "P6":
                    return Dib.Build(width, height, 24, null, dpi, dpi, (y, row) =>
                    {
                        int p = data + y * width * 3;
                        for (int x = 0; x < width; x++)
                            Dib.SetPixel(row, x, 24, pnm[p + x * 3], pnm[p + x * 3 + 1], pnm[p + x * 3 + 2]);
                    });
                default:
                    throw new TrapezeException($"pdftoppm gave an image of unknown type \"{magic}\"", TrapezeRRError.PdfInvalid);
            }
        }
    }
}

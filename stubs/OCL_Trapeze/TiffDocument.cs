// Stand-in for OCL_Trapeze.TiffDocument: opens, creates and appends to multi-page TIFF files; gives page
// images as packed DIBs (WinHandle), the OCR text kept with a page, and unit conversion for page
// resolutions. Pixels are decoded through System.Drawing (libgdiplus/libtiff under Mono); pages are written
// by TiffFormat (Deflate, 1-bit / 8-bit grey / 24-bit), whatever CompressionMethod is asked for.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using OCL_Logging;

namespace OCL_Trapeze
{
    public sealed class TiffDocument : IDisposable
    {
        /// <summary>Units the engine converts between (same numbers as the generic <see cref="OCL_Trapeze.Units"/>).</summary>
        public enum Units
        {
            None = 0,
            Point = 3,
            Micrometre = 4,
            Millimetre = 5,
            Centimetre = 6,
            Decimetre = 7,
            Metre = 8,
            Decametre = 9,
            Kilometre = 10,
            Inch = 11,
            Link = 12,
            Foot = 13,
            Yard = 14,
            Rod = 15,
            Chain = 16,
            Furlong = 17,
            Mile = 18
        }

        /// <summary>A page resolution: numerator / denominator pixels per <see cref="unit"/>.</summary>
        public struct ResolutionScale
        {
            public OCL_Trapeze.Units unit;
            public int numerator;
            public int denominator;

            public override string ToString() => $"{numerator}/{denominator} per {unit}";
        }

        private static readonly Dictionary<Units, double> MetresPerUnit = new Dictionary<Units, double>
        {
            { Units.Point, 0.0254 / 72 }, { Units.Micrometre, 1e-6 }, { Units.Millimetre, 1e-3 },
            { Units.Centimetre, 1e-2 }, { Units.Decimetre, 0.1 }, { Units.Metre, 1 }, { Units.Decametre, 10 },
            { Units.Kilometre, 1000 }, { Units.Inch, 0.0254 }, { Units.Link, 0.201168 }, { Units.Foot, 0.3048 },
            { Units.Yard, 0.9144 }, { Units.Rod, 5.0292 }, { Units.Chain, 20.1168 }, { Units.Furlong, 201.168 },
            { Units.Mile, 1609.344 }
        };

        private readonly string path;
        private readonly bool writable;
        private readonly List<TiffPage> pages;
        private long lastNextPointer;   // 0 until the first page is written to a new file
        private int totalPages;
        private Image decoder;          // the file's pages for System.Drawing, opened when first needed
        private MemoryStream decoderStream;

        private TiffDocument(string path, bool writable, List<TiffPage> pages, long lastNextPointer)
        {
            this.path = path;
            this.writable = writable;
            this.pages = pages;
            this.lastNextPointer = lastNextPointer;
        }

        public static TiffDocument OpenExisting(string path, bool writable)
        {
            byte[] file = ReadFile(path);
            List<TiffPage> pages = TiffFormat.ReadPages(file, out long lastNextPointer);
            Log.Verbose($"TiffDocument: opened \"{path}\", {pages.Count} pages");
            return new TiffDocument(path, writable, pages, lastNextPointer);
        }

        public static TiffDocument CreateNew(string path, bool overwrite)
        {
            if (File.Exists(path) && !overwrite)
                throw new TrapezeException($"Cannot create \"{path}\": the file exists", 80);
            return new TiffDocument(path, true, new List<TiffPage>(), 0);
        }

        public string ImageDescription { get; set; }
        public string Artist { get; set; }
        public string Model { get; set; }

        public int PageCount => pages.Count;

        /// <summary>The page count written into each page appended from now on.</summary>
        public void SetTotalPages(int totalPages)
        {
            this.totalPages = totalPages;
        }

        public WinHandle GetDibWithoutAnnotations(int pageNum, bool readOnly)
        {
            TiffPage page = GetPage(pageNum);
            using (Bitmap bitmap = GetPageBitmap(pageNum))
            {
                GetResolution(pageNum, out ResolutionScale x, out ResolutionScale y);
                return Dib.FromBitmap(bitmap, page.DibBitCount, ToDpi(x), ToDpi(y));
            }
        }

        /// <summary>The OCR text kept with the page (empty if it has none).</summary>
        public OcrText GetOcrText(int pageNum, bool trustable = false)
        {
            GetPage(pageNum).Blobs.TryGetValue(TiffPage.OcrTextTag, out byte[] blob);
            return OcrText.Deserialize(blob);
        }

        /// <summary>Copies a page of another document, with new OCR text if given.</summary>
        public void AppendPage(TiffDocument source, int pageNum, CopyTiffFlags flags, OcrText ocrText)
        {
            using (WinHandle dib = source.GetDibWithoutAnnotations(pageNum, true))
                AppendPage(source, pageNum, flags, ocrText, dib, CompressionMethod.Flate);
        }

        /// <summary>Adds <paramref name="hDib"/> as a page, with the tags and annotations of a page of another document.</summary>
        public void AppendPage(TiffDocument source, int pageNum, CopyTiffFlags flags, OcrText ocrText, WinHandle hDib,
            CompressionMethod compression)
        {
            TiffPage sourcePage = source.GetPage(pageNum);
            source.GetResolution(pageNum, out ResolutionScale x, out ResolutionScale y);
            byte[] ocr = ocrText?.Serialize();
            if (ocr == null)
                sourcePage.Blobs.TryGetValue(TiffPage.OcrTextTag, out ocr);
            sourcePage.Blobs.TryGetValue(TiffPage.AnnotationsTag, out byte[] annotations);
            var copied = new Dictionary<int, byte[]>(sourcePage.Blobs);
            copied.Remove(TiffPage.OcrTextTag);
            copied.Remove(TiffPage.AnnotationsTag);
            Append(hDib, ocr, annotations, x, y, copied);
        }

        public void AppendPage(WinHandle hDib, CompressionMethod compression, OcrText ocrText, ResolutionScale resolution)
        {
            Append(hDib, ocrText?.Serialize(), null, resolution, resolution, null);
        }

        public void AppendPage(WinHandle hDib, CompressionMethod compression, OcrText ocrText,
            List<RR_RectangleAnnotation> annotations)
        {
            byte[] annotationData = annotations != null && annotations.Count > 0 ? RR_Annotation.Serialize(annotations) : null;
            Append(hDib, ocrText?.Serialize(), annotationData, default, default, null);
        }

        public static Units FromGenericUnit(OCL_Trapeze.Units unit)
        {
            var result = (Units)(int)unit;
            if (!MetresPerUnit.ContainsKey(result))
                throw new TrapezeException($"{unit} is not a unit of length");
            return result;
        }

        public static double ChangeUnits(double value, Units from, Units to)
        {
            if (!MetresPerUnit.ContainsKey(from) || !MetresPerUnit.ContainsKey(to))
                throw new TrapezeException($"Cannot convert {from} to {to}");
            return value * MetresPerUnit[from] / MetresPerUnit[to];
        }

        public void Dispose()
        {
            decoder?.Dispose();
            decoder = null;
            decoderStream?.Dispose();
            decoderStream = null;
        }

        public override string ToString() => Path.GetFileName(path);

        #region Used by the rest of the stand-in

        internal static ResolutionScale MakeResolution(double pixelsPerUnit, OCL_Trapeze.Units unit)
        {
            if (pixelsPerUnit <= 0)
                return new ResolutionScale { unit = OCL_Trapeze.Units.Unknown, numerator = 0, denominator = 1 };
            bool whole = Math.Abs(pixelsPerUnit - Math.Round(pixelsPerUnit)) < 1e-6;
            return new ResolutionScale
            {
                unit = unit,
                numerator = (int)Math.Round(pixelsPerUnit * (whole ? 1 : 1000)),
                denominator = whole ? 1 : 1000
            };
        }

        /// <summary>Pixels per inch, or 0 if the resolution has no unit of length.</summary>
        internal static double ToDpi(ResolutionScale resolution)
        {
            Units unit = (Units)(int)resolution.unit;
            if (resolution.denominator == 0 || resolution.numerator <= 0 || !MetresPerUnit.ContainsKey(unit))
                return 0;
            return (double)resolution.numerator / resolution.denominator * ChangeUnits(1, Units.Inch, unit);
        }

        internal void GetResolution(int pageNum, out ResolutionScale x, out ResolutionScale y)
        {
            TiffPage page = GetPage(pageNum);
            var unit = page.ResolutionUnit == 2 ? OCL_Trapeze.Units.Inch
                : page.ResolutionUnit == 3 ? OCL_Trapeze.Units.Centimetre : OCL_Trapeze.Units.Unknown;
            x = MakeResolution(page.XResolution, unit);
            y = MakeResolution(page.YResolution, unit);
        }

        internal int GetBitCount(int pageNum) => GetPage(pageNum).DibBitCount;

        internal PageAnnotations GetAnnotations(int pageNum)
        {
            GetPage(pageNum).Blobs.TryGetValue(TiffPage.AnnotationsTag, out byte[] blob);
            return RR_Annotation.Deserialize(blob);
        }

        /// <summary>The page as a 32-bit bitmap (the caller disposes it).</summary>
        internal Bitmap GetPageBitmap(int pageNum)
        {
            GetPage(pageNum);
            try
            {
                if (decoder == null)
                {
                    decoderStream = new MemoryStream(ReadFile(path));
                    decoder = Image.FromStream(decoderStream);
                }
                if (pageNum > 1 || decoder.GetFrameCount(FrameDimension.Page) > 1)
                    decoder.SelectActiveFrame(FrameDimension.Page, pageNum - 1);
                var bitmap = new Bitmap(decoder.Width, decoder.Height, PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(decoder, new Rectangle(0, 0, decoder.Width, decoder.Height));
                }
                return bitmap;
            }
            catch (Exception ex) when (!(ex is TrapezeException))
            {
                throw new TrapezeException($"Cannot read page {pageNum} of \"{path}\": {ex.Message}", 0, ex);
            }
        }

        /// <summary>Writes a page at the end of the file.</summary>
        internal void Append(WinHandle hDib, byte[] ocrText, byte[] annotations, ResolutionScale x, ResolutionScale y,
            Dictionary<int, byte[]> otherTags)
        {
            if (!writable)
                throw new TrapezeException($"\"{path}\" was not opened for writing");
            Dib dib = Dib.FromHandle(hDib);
            double xDpi = ToDpi(x), yDpi = ToDpi(y);
            if (xDpi <= 0 || yDpi <= 0)
            {
                xDpi = dib.XDpi;
                yDpi = dib.YDpi;
            }
            var page = new TiffPage
            {
                Width = dib.Width,
                Height = dib.Height,
                XResolution = xDpi,
                YResolution = yDpi,
                ResolutionUnit = 2
            };
            if (otherTags != null)
                foreach (var tag in otherTags)
                    page.Blobs[tag.Key] = tag.Value;
            SetText(page, TiffPage.ImageDescriptionTag, ImageDescription);
            SetText(page, TiffPage.ArtistTag, Artist);
            SetText(page, TiffPage.ModelTag, Model);
            if (ocrText != null)
                page.Blobs[TiffPage.OcrTextTag] = ocrText;
            if (annotations != null)
                page.Blobs[TiffPage.AnnotationsTag] = annotations;

            Dispose(); // the decoder must see the new page
            try
            {
                lastNextPointer = TiffFormat.AppendPage(path, lastNextPointer, dib, page, pages.Count, totalPages);
            }
            catch (IOException ex)
            {
                throw new TrapezeException($"Cannot write \"{path}\": {ex.Message}", TrapezeRRError.FileInUse, ex);
            }
            page.BitsPerSample = dib.BitCount == 1 ? 1 : 8;
            page.SamplesPerPixel = dib.BitCount == 1 || dib.IsGrey ? 1 : 3;
            page.Photometric = page.SamplesPerPixel == 3 ? 2 : 1;
            pages.Add(page);
            Log.Verbose($"TiffDocument: wrote page {pages.Count} ({dib.Width}x{dib.Height}, {dib.BitCount}-bit) to \"{path}\"");
        }

        #endregion

        private static void SetText(TiffPage page, int tag, string value)
        {
            if (value != null)
                page.Blobs[tag] = System.Text.Encoding.UTF8.GetBytes(value);
        }

        private TiffPage GetPage(int pageNum)
        {
            if (pageNum < 1 || pageNum > pages.Count)
                throw new TrapezeException($"Page {pageNum} is not in \"{path}\" ({pages.Count} pages)");
            return pages[pageNum - 1];
        }

        private static byte[] ReadFile(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var data = new byte[stream.Length];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int n = stream.Read(data, read, data.Length - read);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    return data;
                }
            }
            catch (FileNotFoundException ex)
            {
                throw new TrapezeException($"File not found: {path}", 2, ex);
            }
            catch (IOException ex)
            {
                throw new TrapezeException($"Cannot read \"{path}\": {ex.Message}", TrapezeRRError.FileInUse, ex);
            }
        }
    }
}

// Stand-in for OCL_Trapeze.ScannerProfile: the scanner. There is no scanner device here: "scanning" takes
// the page images in the folder named by the environment variable RAPIDREDACT_SCANNER_FOLDER (TIFF, all
// pages; PNG, JPEG, BMP, GIF), in file-name order, that this process has not taken yet. ScanPages writes
// them as a multi-page TIFF (a zero-length file if there are none); the viewer's Command.ScanAppend
// appends the ones added to the folder since.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OCL_Logging;

namespace OCL_Trapeze
{
    public sealed class ScannerProfile : IDisposable
    {
        internal const string FolderVariable = "RAPIDREDACT_SCANNER_FOLDER";

        private static readonly string[] ImageExtensions = { ".tif", ".tiff", ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
        private static readonly HashSet<string> TakenFiles = new HashSet<string>(StringComparer.Ordinal);

        private ScannerProfile()
        {
        }

        public static ScannerProfile OpenRegOrFile(Trapeze trapeze, string profileFolder, int profileNumber)
        {
            Log.Verbose($"ScannerProfile: profile {profileNumber} of \"{profileFolder}\" (scanning from ${FolderVariable})");
            return new ScannerProfile();
        }

        public string Name { get; set; }

        public bool ShowContinueScanDialog { get; set; }

        /// <summary>Scans the waiting pages into a new TIFF at <paramref name="outputPath"/>.</summary>
        public void ScanPages(IWin32Window owner, bool newDocument, string outputPath)
        {
            List<WinHandle> pages = TakeNextPages();
            try
            {
                if (pages.Count == 0)
                {
                    File.WriteAllBytes(outputPath, new byte[0]);
                    return;
                }
                using (TiffDocument document = TiffDocument.CreateNew(outputPath, true))
                {
                    document.SetTotalPages(pages.Count);
                    foreach (WinHandle page in pages)
                        document.AppendPage(page, CompressionMethod.Flate, null, default(TiffDocument.ResolutionScale));
                }
                Log.Info($"ScannerProfile \"{Name}\": scanned {pages.Count} pages to \"{outputPath}\"");
            }
            finally
            {
                foreach (WinHandle page in pages)
                    page.Dispose();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>The page images of the files in the scanner folder not taken yet (the caller disposes them).</summary>
        internal static List<WinHandle> TakeNextPages()
        {
            var pages = new List<WinHandle>();
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                Log.Warning($"Scanner stand-in: set {FolderVariable} to a folder of page images to scan (now \"{folder}\")");
                return pages;
            }
            List<string> files;
            lock (TakenFiles)
            {
                files = Directory.GetFiles(folder)
                    .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()) && !TakenFiles.Contains(f))
                    .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
                    .ToList();
                TakenFiles.UnionWith(files);
            }
            foreach (string file in files)
            {
                try
                {
                    if (TrapezeFile.GetDocumentType(file) == DocumentTypes.Tiff)
                    {
                        using (TiffDocument tiff = TiffDocument.OpenExisting(file, false))
                            for (int pageNum = 1; pageNum <= tiff.PageCount; pageNum++)
                                pages.Add(tiff.GetDibWithoutAnnotations(pageNum, true));
                    }
                    else
                    {
                        using (var bitmap = new Bitmap(file))
                            pages.Add(Dib.FromBitmap(bitmap, 24, bitmap.HorizontalResolution, bitmap.VerticalResolution));
                    }
                    Log.Verbose($"Scanner stand-in: took \"{file}\"");
                }
                catch (Exception ex)
                {
                    Log.Warning($"Scanner stand-in: cannot read \"{file}\": {ex.Message}");
                }
            }
            return pages;
        }
    }
}

/*
 * Turns one printed page into a single-page TIFF file and hands it to the review tool of the job
 * it belongs to. The data block holds a packed DIB, then an int giving the OCR data size, then a
 * count of non-text rectangles followed by four ints per rectangle, and it ends with the printer
 * job ID in its last four bytes. Execute finds the job, and WritePageFile rebuilds the bitmap in
 * unmanaged memory, turning top-down images bottom-up. It then picks OCR text from either the OCR
 * engine or the driver data, merges the rectangles into non-text annotations, and writes the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using DocMgr.Jobs;

using OCL_Logging;

using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    internal class EndPageMessage : MessageWithDataBlock
    {
        private readonly int _printerJobId;
        private readonly byte[] _rawData;

        public EndPageMessage(byte[] rawData, int byteCount)
            : base(byteCount)
        {
            _rawData = rawData;
            // The job ID is taken from the final four bytes of the block, whatever the block's
            // length.
            _printerJobId = GetPrinterJobId(rawData, byteCount);
        }

        /// <summary>
        /// Given a pointer to a packed DIB in memory, this returns a pointer to where its pixel
        /// data begins.
        /// </summary>
        [DllImport("Trapeze.dll", SetLastError = true)]
        private static extern IntPtr GetTrapezeDIBData(IntPtr pBitmapInfo);

        public override bool Execute(Dictionary<int, RedactFromPrinterJob> jobsByPrinterJobId, Notifier notifier,
            Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            // The job is looked up before the page number is taken, so a page with no job never
            // advances any job's numbering.
            var job = GetJob(jobsByPrinterJobId);
            if (job == null)
            {
                var errorText = $"Loose page received, cancelling Objective Redact printer job {_printerJobId}";
                notifier.ShowError("Cancelling Document", errorText);
                DeletePrinterJob(_printerJobId);
                return false;
            }

            var pageNum = job.NextPageNum;
            if (!job.ToolInvocation.IsRunning)
            {
                Log.Verbose($"End-page Message: Discarded page {pageNum} for job {job.Id}, review tool has closed.");
                DeletePrinterJob(_printerJobId);
                return false;
            }

            try
            {
                var toolInvocation = job.ToolInvocation;
                // Any exception while writing the file or adding it to the tool is reported, and
                // the printer job is deleted.
                var pageFile = WritePageFile(trapeze, pageNum, job);
                toolInvocation.AddPageFile(pageNum, pageFile);
                Log.Info($"End-page Message: Sent page {pageNum} for job {job.Id}");
                return true;
            }
            catch (Exception ex)
            {
                var caption = $"Job {job.Id}";
                var text = $"A problem occurred adding page {pageNum}, this page may be missing.";
                notifier.ShowError(caption, ex, text);
                DeletePrinterJob(_printerJobId);
                return false;
            }
        }

        /// <summary>
        /// Falls back to the only open job when the ID is unknown. With zero or several open jobs
        /// there is no single candidate, so null is returned.
        /// </summary>
        private RedactFromPrinterJob GetJob(Dictionary<int, RedactFromPrinterJob> printerJobs)
        {
            if (printerJobs.ContainsKey(_printerJobId))
            {
                return printerJobs[_printerJobId];
            }

            if (printerJobs.Count == 1)
            {
                var printerJobId = GetFirstKey(printerJobs.Keys);
                Log.Warning($"Bad printer job ID: Adding job {_printerJobId} page to job {printerJobId} document.");
                return printerJobs[printerJobId];
            }

            Log.Verbose($"Failed to get document for printer job {_printerJobId}. Currently {printerJobs.Count} printer jobs.");
            return null;
        }

        private static int GetFirstKey(Dictionary<int, RedactFromPrinterJob>.KeyCollection keys)
        {
            // A null collection yields a null key and leads to the ArgumentException. GetJob only
            // calls this when exactly one job exists.
            var firstKey = keys?.First();
            if (!firstKey.HasValue)
            {
                throw new ArgumentException("Please supply a non-empty collection of Print job keys");
            }

            return firstKey.Value;
        }

        public override string ToString()
        {
            return $"Page for printer job #{_printerJobId} ({ByteCount} bytes)";
        }

        /// <summary>
        /// For example, a 1000-byte block gives the job ID from bytes 996 to 999.
        /// </summary>
        private int GetPrinterJobId(byte[] rawData, int byteCount)
        {
            return GetInt(rawData, byteCount - 4);
        }

        private string WritePageFile(Trapeze trapeze, int pageNum, RedactFromPrinterJob job)
        {
            var filename = job.CreateTempFile(pageNum);

            // Offsets follow from the DIB size. If the DIB takes 5000 bytes and the int at offset
            // 5000 is 200, the rectangle list starts at offset 5200.
            var dibSize = trapeze.GetDIBSize(_rawData);

            var ocrSize = GetInt(_rawData, dibSize);
            long nonTextAreasOffset = dibSize + ocrSize;

            var nonTextAreas = MakeNonTextAreaAnnotations(nonTextAreasOffset, job);

            using (var hBitmap = GetBitmap(dibSize))
            {
                // OCR is done here, before the watermark is applied further down, so watermark
                // marks never reach the recognised text.
                using (var ocrText = GetOcrText(hBitmap, dibSize, ocrSize, job))
                {
                    // The nested using blocks free the bitmap handle, the OCR text and the
                    // document even when writing fails; only the file name leaves this method.
                    using (var doc = TiffDocument.CreateNew(filename, true))
                    {
                        if (job.Watermark != null)
                        {
                            job.Watermark.Apply(hBitmap);
                        }

                        RapidRedact.RapidRedact.SetCommonProperties(doc);
                        var compression = Settings.GetCompression(trapeze.GetDIBColourType(hBitmap));
                        doc.AppendPage(hBitmap, compression, ocrText, nonTextAreas);
                    }
                }
            }
            return filename;
        }

        private List<RR_RectangleAnnotation> MakeNonTextAreaAnnotations(long offset, RedactFromPrinterJob job)
        {
            // With OCR on, the OCR engine finds the text, so the driver's rectangles are not read
            // at all.
            if (job.PerformOcr)
            {
                return new List<RR_RectangleAnnotation>();
            }

            var colour = new TrapezeColour(255, 255, 191);
            var rects = GetNonTextAreas(offset);

            var result = new List<RR_RectangleAnnotation>(rects.Count);
            foreach (var rect in rects)
            {
                var annotation = new RR_RectangleAnnotation(rect, "NonText", "") {BackColour = colour};
                result.Add(annotation);
            }
            return result;
        }

        /// <summary>
        /// The stream is placed at the count that precedes the rectangle list.
        /// </summary>
        private List<WinRect> GetNonTextAreas(long offset)
        {
            var ms = new MemoryStream(_rawData);
            ms.Seek(offset, SeekOrigin.Begin);
            using (var reader = new BinaryReader(ms))
            {
                return GetNonTextAreas(reader);
            }
        }

        private List<WinRect> GetNonTextAreas(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            var areas = new List<WinRect>();

            for (var i = 0; i < count; i++)
            {
                var left = reader.ReadInt32();
                var top = reader.ReadInt32();
                var right = reader.ReadInt32();
                var bottom = reader.ReadInt32();
                AddNonTextArea(new WinRect(left, top, right, bottom), areas);
            }

            Log.Info($"End-page Message: {count} rectangles merged into {areas.Count} non-text areas");
            return areas;
        }

        /// <summary>
        /// Every existing area for which Touches returns true is folded into one bounding box with
        /// the new rectangle, which then replaces them. For example, if (0,0,10,10) touches a new
        /// (5,5,20,20), both become (0,0,20,20). The merged box is not compared again with the
        /// areas that remain.
        /// </summary>
        private static void AddNonTextArea(WinRect newArea, List<WinRect> areas)
        {
            var touched = new List<WinRect>();
            foreach (var area in areas)
            {
                if (area.Touches(newArea))
                {
                    touched.Add(area);
                }
            }

            // Removal is done from a separate list because changing areas while enumerating it
            // would throw.
            foreach (var area in touched)
            {
                newArea.Top = Math.Min(area.Top, newArea.Top);
                newArea.Left = Math.Min(area.Left, newArea.Left);
                newArea.Right = Math.Max(area.Right, newArea.Right);
                newArea.Bottom = Math.Max(area.Bottom, newArea.Bottom);
                areas.Remove(area);
            }

            areas.Add(newArea);
        }

        /// <summary>
        /// If the copy fails, the handle is disposed before the exception is passed on. On success
        /// the caller owns the handle and must dispose it.
        /// </summary>
        private WinHandle GetBitmap(long bitmapSize)
        {
            var hBitmap = new WinHandle(bitmapSize, false, "Bitmap for \"End page\" message");
            try
            {
                // The returned pointer stays valid only until Unlock, which the finally block
                // always calls.
                var pBitmapPlusThreeInts = hBitmap.Lock();
                try
                {
                    return GetBitmap(bitmapSize, ref hBitmap, pBitmapPlusThreeInts);
                }
                finally
                {
                    hBitmap.Unlock();
                }
            }
            catch (Exception)
            {
                hBitmap.Dispose();
                throw;
            }
        }

        private WinHandle GetBitmap(long bitmapSize, ref WinHandle hBitmap, IntPtr pBitmapInfo)
        {
            // The whole packed DIB is copied first; a bottom-up bitmap needs nothing more.
            Marshal.Copy(_rawData, 0, pBitmapInfo, (int)bitmapSize);

            // In a BITMAPINFOHEADER, the width is at offset 4, the height at offset 8 and the bit
            // count at offset 14. A negative height marks rows stored top to bottom.
            var signedHeight = GetInt(_rawData, offset: 8);
            if (signedHeight < 0)
            {
                var height = -signedHeight;
                var pDIBData = GetDibData(pBitmapInfo);
                if (pDIBData == IntPtr.Zero)
                {
                    throw new TrapezeException($"Failed to retrieve DIB data pointer");
                }
                // This offset is the size of the header plus any colour table, the part that comes
                // before the pixel rows.
                var dibDataOffset = (int)(pDIBData.ToInt64() - pBitmapInfo.ToInt64());

                // The shared buffer gets a positive height for a moment, so the header copied to
                // unmanaged memory describes a bottom-up bitmap. The original value is written
                // back straight after so that _rawData is not changed.
                SetInt(height, _rawData, offset: 8);
                Marshal.Copy(_rawData, 0, pBitmapInfo, dibDataOffset);
                SetInt(signedHeight, _rawData, offset: 8);

                var width = GetInt(_rawData, offset: 4);
                var bitCount = GetShort(_rawData, offset: 14);
                // Each DIB row is padded to a multiple of four bytes. For a 24-bit image 10 pixels
                // wide, (240 + 7) / 8 = 30 bytes, which rounds up to 32.
                var rowSize = (((bitCount * width) + 7) / 8 + 3) / 4 * 4;

                for (int srcRow = 0; srcRow < height; srcRow++)
                {
                    // Source rows are taken from the end backwards. With a height of 3,
                    // destination rows 0, 1 and 2 receive source rows 2, 1 and 0.
                    var srcRowOffset = dibDataOffset + (height - srcRow - 1) * rowSize;
                    var destRowPointer = pBitmapInfo + dibDataOffset + srcRow * rowSize;
                    Marshal.Copy(_rawData, srcRowOffset, destRowPointer, rowSize);
                }
            }
            return hBitmap;
        }

        private IntPtr GetDibData(IntPtr pBitmapInfo)
        {
            try
            {
                return GetTrapezeDIBData(pBitmapInfo);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get pixel data from packed DIB in end-page message", ex);
            }
        }

        /// <summary>
        /// The offset passed in is the DIB size, so driver OCR data is read from where the DIB
        /// ends. Only a TrapezeException from the engine falls back to that data; other exceptions
        /// reach Execute's handler.
        /// </summary>
        private OcrText GetOcrText(WinHandle hBitmap, long ocrTextOffset, int ocrTextSize, RedactFromPrinterJob job)
        {
            if (!job.PerformOcr)
            {
                return GetOcrText(ocrTextOffset, ocrTextSize);
            }

            try
            {
                return new OcrText(hBitmap);
            }
            catch (TrapezeException ex)
            {
                Log.Warning("End-page Message: Failed to perform OCR on page, falling back to OCR text from printer driver. " + ex.Message);
                return GetOcrText(ocrTextOffset, ocrTextSize);
            }
        }

        private OcrText GetOcrText(long offset, int size)
        {
            return new OcrText(_rawData, (int)offset, size);
        }
    }
}

/*
 * Stamps text diagonally across 1-bit page images using GDI and Trapeze.dll. Apply locks the
 * page's DIB handle, reads its width and height, and gets a mask bitmap from GetMask. GetMask
 * rounds both dimensions down to a multiple of 5 and keeps up to six masks, evicting the one added
 * earliest. A missing mask is built by MakeMask in a nested CompatibleDeviceContext: a
 * screen-compatible memory DC holding a white 1-bit page bitmap, with text sized to fill 90% of
 * the page, drawn along the diagonal, and dithered unless opaque. Disposing the Watermark deletes
 * every cached DC. MakeBlankDIB separately allocates an empty 1-bit two-colour DIB.
 */
using OCL_Logging;
using OCL_Trapeze;

using System.Runtime.InteropServices;
using System.Drawing;
using System;
using System.Collections.Generic;

namespace RapidRedact
{
    /// <summary>
    /// Holds one watermark text and style plus a per-page-size cache of rendered masks. It owns GDI
    /// resources through that cache, so it should be disposed once no more watermarks are applied.
    /// </summary>
    public class Watermark : IDisposable
    {
        /// <summary>
        /// Defaults to non-opaque, so every mask this instance builds is dithered after the text is
        /// drawn.
        /// </summary>
        public Watermark(string text) : this(text, false) {}

        /// <summary>
        /// Only stores the text and style; no GDI work happens until the first Apply builds a mask
        /// for that page size. Both values are baked into every cached mask, so they hold for the
        /// instance's whole lifetime.
        /// </summary>
        public Watermark(string text, bool opaque)
        {
            this.text = text;
            this.opaque = opaque;
        }

        /// <summary>
        /// Returns false rather than throwing for any failure inside the locked region: a null data
        /// pointer, a GDI failure while building the mask, or a failed draw. Each is logged as a
        /// warning. hDib must hold a packed DIB whose header starts at the locked address.
        /// </summary>
        public bool Apply(WinHandle hDib)
        {
            // The lock is released in the finally block on every path, including failures.
            var pBitmapInfo = hDib.Lock();

            try
            {
                // Trapeze.dll locates the pixel data from the header; a zero result throws and
                // becomes a false return below.
                var pDibData = GetDibData(pBitmapInfo);
                // Only Width and Height are used. In BitmapHeader they sit at byte offsets 4 and
                // 8, the same offsets as biWidth and biHeight in a BITMAPINFOHEADER (see
                // WidthOffset and HeightOffset). Reading this struct over the header therefore
                // yields the page dimensions.
                BitmapHeader header = (BitmapHeader)Marshal.PtrToStructure(pBitmapInfo, typeof(BitmapHeader));
                // The returned handle belongs to the cache. It stays valid only until its size is
                // evicted or this object is disposed, so it is used at once and never stored.
                var mask = GetMask(header.Width, header.Height);

                // The mask is always placed at the page origin in black. Masks are sized to the
                // page rounded down to a multiple of 5, so a mask can be up to 4 pixels narrower
                // and shorter than the page.
                DrawDibMask(pDibData, pBitmapInfo, 0, 0, TrapezeColour.Black, mask);

                Log.Verbose(String.Format("Applied watermark to {0} by {1} page: {2}, \"{3}\"", header.Width, header.Height, opaque, text));

                return true;
            }
            catch (Exception e)
            {
                Log.Warning(string.Format("Failed to apply watermark: {0}", e.Message));

                return false;
            }
            finally
            {
                hDib.Unlock();
            }
        }

        /// <summary>
        /// Builds a 1-bit, two-colour packed DIB with zero compression. The block holds a 48-byte
        /// header area (the 40-byte BITMAPINFOHEADER plus two 4-byte palette entries), followed by
        /// room for the padded pixel rows. Only the header area is written here. The caller owns
        /// and must dispose the returned handle; on any failure the handle is disposed before the
        /// exception is rethrown.
        /// </summary>
        public static WinHandle MakeBlankDIB(int width, int height)
        {
            // Example: a 2550 by 3300 page gives 80 dwords per row (see BWDibDataLen), so 320 *
            // 3300 = 1,056,000 data bytes and 1,056,048 bytes in total.
            var pageDataLen = BWDibDataLen(width, height);
            var pageLen = MaxBitmapInfoLen + pageDataLen;
            // The array starts all zero, so every field not written below stays 0. That includes
            // compression, resolution and the whole second palette entry.
            var info = new byte[MaxBitmapInfoLen];
            var hPage = new WinHandle(pageLen, true, "Bitmap for watermark");

            try
            {
                var pBitmap = hPage.Lock();

                try
                {
                    // biSize at offset 0 is the 40-byte header length, not the 48 bytes that
                    // include the palette.
                    Buffer.BlockCopy(BitConverter.GetBytes(NormalBitmapInfoLen), 0, info, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(width), 0, info, WidthOffset, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(height), 0, info, HeightOffset, 4);
                    // Only 2 bytes are copied because planes and bits-per-pixel are 16-bit fields;
                    // on a little-endian platform these are the low bytes of the int.
                    Buffer.BlockCopy(BitConverter.GetBytes(1), 0, info, PlanesOffset, 2); // == BI_COLOR_PLANES == 1
                    Buffer.BlockCopy(BitConverter.GetBytes(1), 0, info, BitsPerPixelOffset, 2);
                    // biSizeImage is a 32-bit field, and pageDataLen is a uint, so GetBytes yields
                    // exactly 4 bytes.
                    Buffer.BlockCopy(BitConverter.GetBytes(pageDataLen), 0, info, DataLenOffset, 4);
                    // Both colour counts are 2, matching the two palette entries that follow the
                    // header.
                    Buffer.BlockCopy(BitConverter.GetBytes(2), 0, info, ClrUsedOffset, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(2), 0, info, ClrImportantOffset, 4);
                    // These three writes set blue, green and red of palette entry 0 (offset 40) to
                    // 255, which makes index 0 white. Entry 1 at offset 44 stays all zero, which
                    // is black. The fourth byte of each entry stays 0.
                    Buffer.BlockCopy(BitConverter.GetBytes(255), 0, info, PaletteBlackOffset, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes(255), 0, info, PaletteBlackOffset+1, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes(255), 0, info, PaletteBlackOffset+2, 1);
                    // Copies just the header and palette to the start of the locked block. The
                    // pixel bytes after offset 48 are not written by this method.
                    Marshal.Copy(info, 0, pBitmap, MaxBitmapInfoLen);

                    return hPage;
                }
                finally
                {
                    // Runs before the handle is returned and before an exception reaches the outer
                    // catch, so the handle always leaves this method unlocked.
                    hPage.Unlock();
                }
            }
            catch (Exception)
            {
                // Frees the freshly allocated block when locking or copying fails, then rethrows
                // the original exception unchanged.
                hPage.Dispose();
                throw;
            }
        }

        #region IDisposable members

        /// <summary>
        /// Releases every cached mask immediately. The finalizer call is suppressed because nothing
        /// is left for it to free.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Watermark()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposed flag turns any second call, explicit or from the finalizer, into a no-op.
        /// The disposing argument is not consulted, so both paths release the cache in the same
        /// way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }

            DisposeUnmanagedResources();

            disposed = true;
        }

        private void DisposeUnmanagedResources()
        {
            // Each cached CompatibleDeviceContext deletes its own DC, bitmap and font.
            foreach (var context in deviceContextCache.Values)
            {
                context.Dispose();
            }

            // Emptying the dictionary leaves no deleted handles for a later GetMask to return.
            deviceContextCache.Clear();
        }

        #endregion

        #region User32 data types

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/mt197775(v=vs.85).aspx
        private enum MixModes
        {
            Black = 1, // ROP: 0
            NotMergePen = 2, // combination of the two colors (pen and on-screen), then inverts the resultant color
            MaskNotPen = 3, // combination of the colors common to both the pen and the inverted on-screen color
            NotCopyPen = 4, // inverted on-screen color
            MaskPenNot = 5, // combination of the colors common to both the on-screen color and the inverted pen color
            Not = 6, // inverts the resultant color
            XorPen = 7, // combination of the colors in the pen and in the on-screen color, but not in both
            NotMaskPen = 8, // combination of the on-screen color and the inverse of both colors
            MaskPen = 9, // combination of the colors common to both the pen and the on-screen color
            NotXorPen = 10, // combination of the on-screen color and the inverse of the color
            NoChange = 11, // on-screen color is unchanged
            MergeNotPen = 12, // received when mixing with the on-screen color (the black bits for the pen become white)
            CopyPen = 13, // copies the pen color to the returned bitmap
            MergePenNot = 14, // combination of the pen color and the inverse of the on-screen color
            MergePen = 15, // combination of the pen color and the on-screen color
            White = 16, // ROP: 1
        }

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145212(v=vs.85).aspx
        private enum BackgroundModes
        {
            Transparent = 1, // while mixing background and color
            Opaque = 2,
        }

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/ms532663(v=vs.85).aspx
        [Flags]
        private enum TextAlignments
        {
            UpdateCurrentPos = 0x1,
            /// <summary>
            /// Left, Top and NoUpdateCurrentPos are all zero, so NoUpdateCurrentPos on its own also
            /// selects left and top alignment.
            /// </summary>
            NoUpdateCurrentPos = 0x0,
            Left = 0x0,
            Right = 0x2,
            Centre = 0x6,
            Top = 0x0,
            Bottom = 0x8,
            Baseline = 24,
        }

        #endregion

        #region Trapeze imports

        /// <summary>
        /// Wrapped by GetDibData, which turns a zero result into a TrapezeException.
        /// </summary>
        [DllImport("Trapeze.dll", SetLastError = true)]
        private static extern IntPtr GetTrapezeDIBData(IntPtr pBitmapInfo);

        /// <summary>
        /// Used only through DrawDibMask, which turns a false return into a TrapezeException.
        /// </summary>
        [DllImport("Trapeze.dll", SetLastError = true)]
        private static extern bool DrawTrapezeDIBMask(IntPtr pDibData, IntPtr pBitmapInfo, int x, int y, TrapezeColour colour, IntPtr hBitmap);

        #endregion

        #region GDI helper classes

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183484(v=vs.85).aspx
        private class CompatibleDeviceContext : IDisposable
        {
            #region Gdi32 imports

            #region Device context functions

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr CreateCompatibleDC(IntPtr hExistingDeviceContext); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183485(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern MixModes SetROP2(IntPtr hDC, MixModes drawingMode); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145119(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern int SetBkColor(IntPtr hDC, int newColour); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145194(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern int SetTextColor(IntPtr hDC, int newColour); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145237(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern BackgroundModes SetBkMode(IntPtr hDC, BackgroundModes backgroundMode); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145161(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern int GetDeviceCaps(IntPtr hdc, int capabilityIndex); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd144877(v=vs.85).aspx

            #endregion

            #region Drawing functions

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr SelectObject(IntPtr hDC, IntPtr hGdiObject); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd162957(v=vs.85).aspx

            [DllImport("User32.dll", SetLastError = true)]
            private static extern bool FillRect(IntPtr hDC, ref WinRect rect, IntPtr hBrush); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183530(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool Rectangle(IntPtr hDC, int left, int top, int right, int bottom); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145005(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr GetStockObject(int objectTypeID); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd144925(v=vs.85).aspx

            #endregion

            #region GDI object functions

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr CreateBitmap(int width, int height, int planeCount, int bitsPerPixel, IntPtr pBits); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183488(v=vs.85).aspx

            /// <summary>
            /// Passes the first byte of a managed array by reference, so GDI reads the bit pattern
            /// directly from it; CreateBrush uses this overload.
            /// </summary>
            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr CreateBitmap(int width, int height, int planeCount, int bitsPerPixel, ref byte pBits); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183488(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr CreateFont(int height, int width, int escapement, int orientation, int weight, [MarshalAs(UnmanagedType.Bool)] bool italic, [MarshalAs(UnmanagedType.Bool)] bool underline, [MarshalAs(UnmanagedType.Bool)] bool strikeOut, int characterSetID, int outputPrecision, int clippingPrecision, int outputQuality, int pitchAndFamily, string typefaceName); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145037(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern IntPtr CreatePatternBrush(IntPtr hBitmap); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183427(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool UnrealizeObject(IntPtr hGdiObject); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145050(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool SetBrushOrgEx(IntPtr hDC, int x, int y, ref WinPoint previousOrigin); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145839(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool SetBrushOrgEx(IntPtr hDC, int x, int y, IntPtr pPreviousOrigin); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145839(v=vs.85).aspx 

            /// <summary>
            /// System.Drawing.Size holds two ints, width then height, matching the SIZE structure
            /// GDI fills in.
            /// </summary>
            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool GetTextExtentPoint32(IntPtr hDC, string text, int textLen, ref Size size); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd144938(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern TextAlignments SetTextAlign(IntPtr hDC, TextAlignments mode); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145139(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool TextOut(IntPtr hDC, int xStart, int yStart, string text, int textLen); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd145130(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool DeleteObject(IntPtr hGdiObject); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183539(v=vs.85).aspx

            [DllImport("Gdi32.dll", SetLastError = true)]
            private static extern bool DeleteDC(IntPtr hDC); // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183533(v=vs.85).aspx

            #endregion

            #endregion

            /// <summary>Constructs a device context compatible with the current screen, but usable without any additional drawing settings, and a 1-bit-deep bitmap for it to draw on.</summary>
            public CompatibleDeviceContext(Size pageSize)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Creating DC for {0} by {1} page", pageSize.Width, pageSize.Height));

                // Order matters. The DC must exist before the bitmap can be selected into it, and
                // the bitmap must be selected before FillWhite paints, because a new memory DC
                // only has a 1x1 monochrome bitmap selected.
                hDC = CreateDeviceContext();
                hBitmap = CreateBitmap(pageSize.Width, pageSize.Height, 1);

                // SetBitmap returns the bitmap the DC held before, and it is deleted at once. Only
                // hBitmap stays tracked, and it remains selected until the DC itself is deleted.
                DeleteGdiObject(SetBitmap(hBitmap));
                // A bitmap created without initial bits has undefined contents, so the whole page
                // is painted white before any text is drawn.
                FillWhite(pageSize);
                // Transparent background mode makes TextOut paint only glyph pixels, leaving the
                // white around each character untouched.
                SetBackgroundMixMode(BackgroundModes.Transparent);

                Log.Verbose(String.Format("CompatibleDeviceContext: Created {0} DC successfully", hDC));
            }

            /// <summary>
            /// Returns the axis-aligned box enclosing a w by h rectangle turned through the angle,
            /// rounded to whole pixels. Because of the absolute values, the sign of the angle does
            /// not matter. Example: 300 by 50 at -0.6435 rad (sin -0.6, cos 0.8) gives width 30 +
            /// 240 = 270 and height 40 + 180 = 220.
            /// </summary>
            public Size GetRotatedSize(Size size, double angleInRadians)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Getting rotated size of {0} at {1} radian angle", size, angleInRadians));

                var width = Math.Abs(size.Height * Math.Sin(angleInRadians)) + Math.Abs(size.Width * Math.Cos(angleInRadians));
                var height = Math.Abs(size.Height * Math.Cos(angleInRadians)) + Math.Abs(size.Width * Math.Sin(angleInRadians));
                var rotatedSize = new Size((int)Math.Round(width, 0), (int)Math.Round(height, 0));

                Log.Verbose(String.Format("CompatibleDeviceContext: Got rotated size ({0}) successfully", rotatedSize));

                return rotatedSize;
            }

            /// <summary>
            /// Measures the text unrotated. It creates a font with a zero angle, selects it into
            /// the DC (deleting the font selected before), and measures with GetTextExtentPoint32.
            /// The new font stays selected afterwards.
            /// </summary>
            public Size GetTextSize(string text, int fontSizeInPoints)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Getting size of {1}-point \"{0}\"", text, fontSizeInPoints));

                // Converts points to pixels using the DC's vertical logical resolution. The
                // integer arithmetic truncates: 40 points at 96 pixels per inch gives 3840 / 72 =
                // 53 pixels.
                var fontSize = (fontSizeInPoints * PixelsPerLogicalInchY) / 72;
                var hFont = CreateFont(fontSize, 0);

                DeleteGdiObject(SetFont(hFont));

                var result = GetTextSize(text);

                Log.Verbose(String.Format("CompatibleDeviceContext: Got size ({0}) successfully", result));

                return result;
            }

            /// <summary>
            /// Must run after any GetTextSize call for the mask, because each call creates and
            /// selects its own font. The rotated font selected here is the one TextOut uses.
            /// </summary>
            public void WriteText(string text, int fontSizeInPoints, double angleInRadians, WinPoint topLeft)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Writing {1}-point \"{0}\" at {2} radian angle", text, fontSizeInPoints, angleInRadians));

                var fontSize = (fontSizeInPoints * PixelsPerLogicalInchY) / 72;
                var hFont = CreateFont(fontSize, angleInRadians);

                DeleteGdiObject(SetFont(hFont));
                // Makes topLeft the top-left corner of the first character cell, and stops TextOut
                // from moving the DC's current position.
                SetTextAlignment(TextAlignments.NoUpdateCurrentPos);
                // Draws in the DC's current text colour. Nothing here changes it, and MaskedFill
                // restores it after use, so it stays the fresh DC's default black.
                WriteText(text, topLeft);

                Log.Verbose("CompatibleDeviceContext: Wrote text successfully");
            }

            /// <summary>
            /// Lightens already-drawn text by overlaying a repeating 8 by 8 pattern on the whole
            /// page. It must run after WriteText, because text drawn later would not be dithered.
            /// </summary>
            public void Dither(Size pageSize)
            {
                Log.Verbose("CompatibleDeviceContext: Dithering page");

                // The 16 bytes make 8 rows of 2 bytes each, because each row of a monochrome
                // bitmap passed to CreateBitmap is padded to a 16-bit boundary.
                var ditherPattern = new byte[]
                {
                    0xFF, 0x00, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00,
                };
                var hDitherBrush = CreateBrush(8, 8, ditherPattern);

                try
                {
                    // MaskedFill reselects the previous brush before returning, so the pattern
                    // brush is no longer selected when the finally block deletes it.
                    MaskedFill(hDitherBrush, pageSize);
                }

                finally
                {
                    DeleteGdiObject(hDitherBrush);
                }

                Log.Verbose("CompatibleDeviceContext: Dithered page successfully");
            }

            /// <summary>
            /// Paints the brush over every pixel of the page, combining it with what is already
            /// there instead of replacing it. Every DC setting it changes is saved first and
            /// restored in the finally block, even when drawing fails.
            /// </summary>
            private void MaskedFill(IntPtr hBrush, Size pageSize)
            {
                var hOldBrush = SetBrush(hBrush);
                // The null pen stops Rectangle from drawing an outline, so only the brush-filled
                // interior changes the bitmap.
                var hOldPen = SetPen(GetNullPen());
                // MergePen ORs the brush colour into each existing pixel. White brush pixels turn
                // the pixel white, while black ones leave it as it was.
                var oldMixMode = SetMixMode(MixModes.MergePen);
                // GDI draws a monochrome pattern brush's 0 bits in the text colour and its 1 bits
                // in the background colour. With a black background and white text colour, the
                // pattern's 0 bits whiten pixels and its 1 bits keep whatever text lies under
                // them.
                var oldBackColour = SetBackColour(Color.FromArgb(0));
                var oldTextColour = SetTextColour(Color.FromArgb(0xFFFFFF));

                try
                {
                    // With a null pen, Rectangle leaves out the right and bottom edge pixels. Both
                    // edges are therefore extended by one so the last column and row of the page
                    // are covered.
                    DrawRect(0, 0, pageSize.Width + 1, pageSize.Height + 1);
                }
                finally
                {
                    SetBrush(hOldBrush);
                    SetPen(hOldPen);
                    SetMixMode(oldMixMode);
                    SetBackColour(oldBackColour);
                    SetTextColour(oldTextColour);
                }
            }

            /// <summary>
            /// The handle stays owned by this object; callers must not delete it, nor use it after
            /// Dispose.
            /// </summary>
            public IntPtr HBitmap { get { return hBitmap; } } // to send to Trapeze functions

            #region IDisposable members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~CompatibleDeviceContext()
            {
                Dispose(false);
            }

            /// <summary>
            /// Repeat calls return early, so the handles are deleted at most once. The disposing
            /// argument is unused, and the finalizer path frees the same GDI handles.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposed == true)
                {
                    return;
                }

                DisposeUnmanagedResources();

                disposed = true;
            }

            private void DisposeUnmanagedResources()
            {
                // The DC is deleted before the bitmap and font, so neither is still selected into
                // a live DC when it is deleted.
                DeleteDeviceContext(hDC);

                // The zero checks cover a DC into which no font was ever selected, and one whose
                // bitmap was never created.
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteGdiObject(hBitmap);
                }

                if (hFont != IntPtr.Zero)
                {
                    DeleteGdiObject(hFont);
                }
            }

            #endregion

            #region GDI helpers to wrap GDI functions to check for error

            /// <summary>
            /// Passing a zero handle asks GDI for a memory DC compatible with the screen. A zero
            /// result throws, so callers never hold a null DC.
            /// </summary>
            private IntPtr CreateDeviceContext()
            {
                Log.Verbose("GDI: creating a memory device context (DC) compatible with the current screen");

                var handle = CreateCompatibleDC(IntPtr.Zero);
                if (handle == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to create compatible device context");
                }

                Log.Verbose(String.Format("GDI: created {0} device context successfully", handle));

                return handle;
            }

            /// <summary>
            /// Creates a single-plane bitmap with no initial bits, so its contents must be painted
            /// before use. A zero handle throws.
            /// </summary>
            private IntPtr CreateBitmap(int width, int height, int bitsPerPixel)
            {
                Log.Verbose(String.Format("GDI: creating {0} by {1} bitmap with {2} bit(s) per pixel", width, height, bitsPerPixel));

                var bitmapHandle = CreateBitmap(width, height, 1, bitsPerPixel, IntPtr.Zero);
                if (bitmapHandle == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to create bitmap");
                }

                Log.Verbose(String.Format("GDI: created {0} bitmap successfully", bitmapHandle));

                return bitmapHandle;
            }

            /// <summary>
            /// Example: -0.6435 rad is -36.87 degrees, giving (int)(-368.7) = -368 tenths, because
            /// the cast truncates toward zero. The same value goes to escapement and orientation so
            /// each character turns with the baseline. GDI measures these angles counterclockwise,
            /// so a negative angle slopes the text clockwise.
            /// </summary>
            private static IntPtr CreateFont(int fontCharacterHeightInPixels, double angleInRadians)
            {
                var angleInTenths = (int)(10 * angleInRadians * 180 / Math.PI);

                Log.Verbose(String.Format("GDI: creating a {0} pixel high font at {1} degrees", fontCharacterHeightInPixels, angleInTenths / 10.0));

                var fontWeightForNormal = 400;
                var dontCareAboutCharacterSetID = 0;
                var dontCareAboutOutputPrecision = 0;
                var dontCareAboutClippingPrecision = 0;
                var dontCareAboutOutputQuality = 0;
                var dontCareAboutPitchAndFamily = 0;

                // A width of 0 lets GDI choose the width to suit the height. A positive height is
                // matched against the character cell height.
                var fontHandle = CreateFont(
                    fontCharacterHeightInPixels,
                    0, // 0 = default: match to aspect ratio
                    angleInTenths, angleInTenths,
                    fontWeightForNormal,
                    false, // italic
                    false, // underline
                    false, // strikeout
                    dontCareAboutCharacterSetID,
                    dontCareAboutOutputPrecision,
                    dontCareAboutClippingPrecision,
                    dontCareAboutOutputQuality,
                    dontCareAboutPitchAndFamily,
                    null // typeface name // NULL = "most basic" typeface implementation: https://msdn.microsoft.com/en-gb/library/windows/desktop/dd144940(v=vs.85).aspx
                );

                if (fontHandle == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to create font");
                }

                Log.Verbose(String.Format("GDI: created {0} font successfully", fontHandle));

                return fontHandle;
            }

            /// <summary>
            /// The pattern must hold width by height bits, with each row padded to 2 bytes; an
            /// empty array fails at pattern[0] before any GDI call. If the brush cannot be created,
            /// the bitmap has already been deleted, so nothing leaks.
            /// </summary>
            private static IntPtr CreateBrush(int width, int height, byte[] pattern)
            {
                Log.Verbose(String.Format("GDI: Creating a {0} by {1} brush from a {2}-byte pattern.", width, height, pattern.Length));

                var bitmap = CreateBitmap(width, height, 1, 1, ref pattern[0]); // 1 plane 1 pixel deep - to create a mask!
                if (bitmap == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to create bitmap for brush.");
                }

                var hBrush = CreatePatternBrush(bitmap);
                DeleteObject(bitmap); // the brush keeps its own copy of the pattern
                if (hBrush == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to create brush from pattern");
                }

                Log.Verbose(String.Format("GDI: Create brush {0} successfully", hBrush));

                return hBrush;
            }

            /// <summary>
            /// Returns the previously selected bitmap so the caller can delete or restore it. A
            /// zero return means the selection failed, and it throws.
            /// </summary>
            private IntPtr SetBitmap(IntPtr hNewBitmap)
            {
                Log.Verbose(String.Format("GDI: Setting DC's bitmap to {0}", hNewBitmap));

                var hOldBitmap = SelectObject(hDC, hNewBitmap);
                if (hOldBitmap == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to set bitmap");
                }

                Log.Verbose(String.Format("GDI: Set bitmap from {0} to {1} successfully", hOldBitmap, hNewBitmap));

                return hOldBitmap;
            }

            /// <summary>
            /// Records the new font as the one to delete on Dispose. Callers delete the returned
            /// font, the one selected before, so after each call only the newest created font of
            /// this DC remains.
            /// </summary>
            private IntPtr SetFont(IntPtr hNewFont)
            {
                Log.Verbose(String.Format("GDI: Setting DC's font to {0}", hNewFont));

                var hOldFont = SelectObject(hDC, hNewFont);
                if (hOldFont == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to set font");
                }
                hFont = hNewFont; // deleted with the DC

                Log.Verbose(String.Format("GDI: Set font from {0} to {1} successfully", hOldFont, hNewFont));

                return hOldFont;
            }

            /// <summary>
            /// Returns the pen selected before, which MaskedFill reselects afterwards.
            /// </summary>
            private IntPtr SetPen(IntPtr hNewPen)
            {
                Log.Verbose(String.Format("GDI: Setting DC's pen to {0}", hNewPen));

                var hOldPen = SelectObject(hDC, hNewPen);
                if (hOldPen == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to set pen");
                }

                Log.Verbose(String.Format("GDI: Set pen from {0} to {1} successfully", hOldPen, hNewPen));

                return hOldPen;
            }

            /// <summary>
            /// Returns the previous brush, which MaskedFill reselects so the pattern brush can then
            /// be deleted.
            /// </summary>
            private IntPtr SetBrush(IntPtr hNewBrush)
            {
                Log.Verbose(String.Format("GDI: Setting DC's brush to {0}", hNewBrush));

                var hOldBrush = SelectObject(hDC, hNewBrush);
                if (hOldBrush == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to set brush");
                }

                Log.Verbose(String.Format("GDI: Set brush from {0} to {1} successfully", hOldBrush, hNewBrush));

                return hOldBrush;
            }

            private IntPtr SetBrush(IntPtr hNewBrush, int xOrigin, int yOrigin)
            {
                Log.Verbose(String.Format("GDI: Setting DC's brush to {0} with origin ({1}, {2})", hNewBrush, xOrigin, yOrigin));

                if (!UnrealizeObject(hNewBrush))
                {
                    throw new RapidRedactException("Failed to reset brush origin");
                }

                Log.Verbose(String.Format("GDI: Reset brush origin successfully"));

                var oldBrushOrigin = new WinPoint();
                if (!SetBrushOrgEx(hDC, xOrigin, yOrigin, ref oldBrushOrigin))
                {
                    throw new RapidRedactException("Failed to set brush origin");
                }

                Log.Verbose(String.Format("GDI: Set brush origin successfully"));

                var hOldBrush = SetBrush(hNewBrush);
                if (!SetBrushOrgEx(hDC, oldBrushOrigin.X, oldBrushOrigin.Y, IntPtr.Zero))
                {
                    throw new RapidRedactException("Failed to restore brush origin");
                }

                Log.Verbose(String.Format("GDI: Restored old brush origin successfully"));

                return hOldBrush;
            }

            /// <summary>
            /// SetROP2 returns the previous mode, or 0 on failure; the 0 is treated as an error.
            /// </summary>
            private MixModes SetMixMode(MixModes newMixMode)
            {
                Log.Verbose(String.Format("GDI: Setting DC's mix mode to {0}", newMixMode));

                var oldMixMode = SetROP2(hDC, newMixMode);
                if (oldMixMode == 0)
                {
                    throw new RapidRedactException("Failed to set mix mode");
                }

                Log.Verbose(String.Format("GDI: Set mix mode from {0} to {1} successfully", oldMixMode, newMixMode));

                return oldMixMode;
            }

            /// <summary>
            /// Colours reach GDI as ToArgb values, and a COLORREF has a zero top byte, so
            /// Color.FromArgb(0) and Color.FromArgb(0xFFFFFF) arrive as black and white. Failure
            /// returns CLR_INVALID, which is -1 as an int. The old value is wrapped with FromArgb,
            /// so passing it back restores exactly the same integer.
            /// </summary>
            private Color SetBackColour(Color newColour)
            {
                Log.Verbose(String.Format("GDI: Setting DC's background colour to {0}", newColour));

                var oldColour = SetBkColor(hDC, newColour.ToArgb());
                if (oldColour == -1)
                {
                    throw new RapidRedactException("Failed to set background colour");
                }

                var oldColourAsColour = Color.FromArgb(oldColour);
                Log.Verbose(String.Format("GDI: Set background colour from {0} to {1} successfully", oldColourAsColour, newColour));

                return oldColourAsColour;
            }

            /// <summary>
            /// Follows the same conventions as SetBackColour: ToArgb in, FromArgb out, -1 means
            /// failure.
            /// </summary>
            private Color SetTextColour(Color newColour)
            {
                Log.Verbose(String.Format("GDI: Setting DC's text colour to {0}", newColour));

                var oldColour = SetTextColor(hDC, newColour.ToArgb());
                if (oldColour == -1)
                {
                    throw new RapidRedactException("Failed to set text colour");
                }

                var oldColourAsColour = Color.FromArgb(oldColour);
                Log.Verbose(String.Format("GDI: Set text colour from {0} to {1} successfully", oldColourAsColour, newColour));

                return oldColourAsColour;
            }

            /// <summary>
            /// SetBkMode returns 0 on failure. The old mode is only logged and never restored, so
            /// the new mode stays for the DC's lifetime.
            /// </summary>
            private void SetBackgroundMixMode(BackgroundModes newMode)
            {
                Log.Verbose(String.Format("GDI: Setting DC's background mix mode to {0}", newMode));

                var oldMode = SetBkMode(hDC, newMode);
                if (oldMode == 0)
                {
                    throw new RapidRedactException("Failed to set background mix mode.");
                }

                Log.Verbose(String.Format("GDI: Set background mix mode from {0} to {1} successfully", oldMode, newMode));
            }

            /// <summary>
            /// Read afresh from the DC with GetDeviceCaps on every access; used to turn point sizes
            /// into pixel heights.
            /// </summary>
            private int PixelsPerLogicalInchY { get { return GetDeviceCaps(hDC, 90); } }

            /// <summary>
            /// FillRect includes the left and top edges but excludes right and bottom, so 0,0 to
            /// width,height covers exactly the page's pixels.
            /// </summary>
            private void FillWhite(Size pageSize)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Filling {0} by {1} page with white", pageSize.Width, pageSize.Height));

                WinRect rect = new WinRect(0, 0, pageSize.Width, pageSize.Height);
                if (!FillRect(hDC, ref rect, GetWhiteBrush()))
                {
                    throw new RapidRedactException("Failed to fill page");
                }

                Log.Verbose("CompatibleDeviceContext: Filled page successfully");
            }

            private void DrawRect(int left, int top, int right, int bottom)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Drawing rectangle ({0}, {1}) to ({2}, {3})", left, top, right, bottom));

                if (!Rectangle(hDC, left, top, right, bottom))
                {
                    throw new RapidRedactException("Failed to draw rectangle");
                }

                Log.Verbose("CompatibleDeviceContext: Drew rectangle successfully");
            }

            /// <summary>
            /// Stock objects belong to the system. This handle only goes to FillRect and is never
            /// passed to DeleteGdiObject.
            /// </summary>
            private IntPtr GetWhiteBrush()
            {
                var objectTypeID = 0; // WHITE_BRUSH; // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183486(v=vs.85).aspx
                return GetStockObject(objectTypeID, "white brush");
            }

            /// <summary>
            /// A stock pen: MaskedFill selects it and later reselects the old pen, and never
            /// deletes it.
            /// </summary>
            private IntPtr GetNullPen()
            {
                var objectTypeID = 8; // NULL_PEN; // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183486(v=vs.85).aspx
                return GetStockObject(objectTypeID, "null pen");
            }

            private IntPtr GetStockObject(int objectTypeID, string description)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Getting stock object \"{0}\" (type ID = {1})", description, objectTypeID));

                var hObject = GetStockObject(objectTypeID);
                if (hObject == IntPtr.Zero)
                {
                    throw new RapidRedactException("Failed to get stock object");
                }

                Log.Verbose(String.Format("CompatibleDeviceContext: Got stock object {0} successfully", hObject));

                return hObject;
            }

            /// <summary>
            /// Measures with whichever font is currently selected; GDI overwrites the empty struct.
            /// </summary>
            private Size GetTextSize(string text)
            {
                Log.Verbose(String.Format("GDI: calculating size of text \"{0}\"", text));

                var dummyResult = new Size();

                if (!GetTextExtentPoint32(hDC, text, text.Length, ref dummyResult))
                {
                    throw new RapidRedactException("Failed get the size of text");
                }

                Log.Verbose(String.Format("GDI: calculated size of text successfully ({0})", dummyResult));

                return dummyResult;
            }

            private void SetTextAlignment(TextAlignments newMode)
            {
                Log.Verbose(String.Format("CompatibleDeviceContext: Setting text alignment to {0}", newMode));

                // SetTextAlign returns GDI_ERROR on failure; all its bits are set, so it equals -1
                // here.
                var oldMode = SetTextAlign(hDC, newMode);
                if (oldMode == (TextAlignments)(-1))
                {
                    throw new RapidRedactException("Failed to set text alignment of device context");
                };

                Log.Verbose(String.Format("GDI: Set text alignment from {0} to {1} successfully", oldMode, newMode));
            }

            /// <summary>
            /// Draws with the DC's current font, colours, background mode and alignment; a false
            /// return throws.
            /// </summary>
            private void WriteText(string text, WinPoint start)
            {
                Log.Verbose(String.Format("GDI: Writing text \"{0}\" at {1}", text, start));

                if (!TextOut(hDC, start.X, start.Y, text, text.Length))
                {
                    throw new RapidRedactException("Failed to write text to device context");
                }

                Log.Verbose("GDI: Wrote text successfully");
            }

            /// <summary>
            /// Deletion failures are only logged, so cleanup paths never throw.
            /// </summary>
            private static void DeleteGdiObject(IntPtr hGdiObject)
            {
                Log.Verbose(String.Format("GDI: deleting GDI object {0}", hGdiObject));

                if (!DeleteObject(hGdiObject))
                {
                    Log.Warning("Failed to delete GDI object ");
                }
                else
                {
                    Log.Verbose(String.Format("GDI: deleted GDI object successfully"));
                    hGdiObject = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Like DeleteGdiObject, it logs a failure instead of throwing, so Dispose still goes
            /// on to delete the bitmap and font.
            /// </summary>
            private static void DeleteDeviceContext(IntPtr hDC)
            {
                Log.Verbose(String.Format("GDI: deleting device context {0}", hDC));

                if (!DeleteDC(hDC))
                {
                    Log.Warning(String.Format("Failed to delete DC with handle {0}", hDC));
                    return;
                }

                Log.Verbose("GDI: deleted device context successfully");
            }
            #endregion

            #region Private data members

            private bool disposed = false;

            private IntPtr hDC = IntPtr.Zero;
            private IntPtr hBitmap = IntPtr.Zero;
            /// <summary>
            /// Tracks the last font selected by SetFont, the only created font still alive in this
            /// DC.
            /// </summary>
            private IntPtr hFont = IntPtr.Zero;

            #endregion
        }

        #endregion

        #region trapeze wrappers

        /// <summary>
        /// Turns a zero pointer from Trapeze.dll into a TrapezeException, which Apply catches and
        /// reports as false.
        /// </summary>
        private IntPtr GetDibData(IntPtr pBitmapInfo)
        {
            var result = GetTrapezeDIBData(pBitmapInfo);
            if (result == IntPtr.Zero)
            {
                throw new TrapezeException("Failed to retrieve DIB data pointer");
            }

            return result;
        }

        /// <summary>
        /// A false result from Trapeze.dll becomes a TrapezeException, which Apply catches.
        /// </summary>
        private void DrawDibMask(IntPtr pDibData, IntPtr pBitMapInfo, int x, int y, TrapezeColour colour, IntPtr mask)
        {
            Log.Verbose("Trapeze: drawing mask into DIB");

            if (!DrawTrapezeDIBMask(pDibData, pBitMapInfo, x, y, colour, mask))
            {
                throw new TrapezeException("Failed to draw watermark mask into the page.");
            }

            Log.Verbose("Trapeze: drew mask into DIB successfully");
        }

        #endregion

        #region Image helper functions

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183376(v=vs.85).aspx

        [StructLayout(LayoutKind.Sequential)]
        private struct BitmapHeader
        {
            /// <summary>
            /// Only Width and Height are ever read. With sequential layout this 4-byte field comes
            /// first, which puts Width at offset 4 and Height at 8.
            /// </summary>
            int type;
            public readonly int Width;
            public readonly int Height;
            int bytesPerLine;
            short planeCount;
            short bitsPerPixel;
            IntPtr pBits;
        }

        /// <summary>
        /// Returns the bytes of pixel data for a 1-bit image whose rows are padded to whole 32-bit
        /// words. Example: width 2550 is 79 full dwords with 22 bits left over, so 80 dwords or 320
        /// bytes per row. Height 3300 then gives 1,056,000 bytes.
        /// </summary>
        private static uint BWDibDataLen(int width, int height)
        {
            int widthBits = width;
            uint heightBits = (uint)height;
            uint dwordsPerLine = (uint)widthBits / 32;
            if (((uint)widthBits % 32) != 0)
            {
                dwordsPerLine += 1;
            }

            return dwordsPerLine * 4 * heightBits;
        }

        #endregion

        #region Private fields

        private bool disposed = false;

        private string text;
        private bool opaque;

        // we can cache masks for a given page size, but we'll only do it for a small number of different sizes
        private Dictionary<Size, CompatibleDeviceContext> deviceContextCache = new Dictionary<Size, CompatibleDeviceContext>();
        /// <summary>
        /// Lists sizes in the order their masks were added; index 0 is the oldest and is evicted
        /// first. Cache hits do not reorder this list, so eviction follows insertion order, not
        /// last use.
        /// </summary>
        private List<Size> mostRecentMask = new List<Size>(maxCachedMasks);
        /// <summary>
        /// Upper bound on cached masks. Each holds a page-sized 1-bit bitmap plus a DC.
        /// </summary>
        private const int maxCachedMasks = 6;

        #endregion

        #region Constants

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183375(v=vs.85).aspx
        private const int NormalBitmapInfoLen = 40;
        /// <summary>
        /// 40 + 8 = 48 bytes, the space MakeBlankDIB reserves before the pixel data.
        /// </summary>
        private const int MaxBitmapInfoLen = NormalBitmapInfoLen + 8; // +8: 1-bit BW DIB has a 2-colour palette and each colour needs 4 bytes

        // https://msdn.microsoft.com/en-gb/library/windows/desktop/dd183376(v=vs.85).aspx
        private const int WidthOffset = 4;
        private const int HeightOffset = 8;
        private const int PlanesOffset = 12;
        private const int BitsPerPixelOffset = 14;
        private const int DataLenOffset = 20;
        private const int ClrUsedOffset = 32;
        private const int ClrImportantOffset = 36;
        /// <summary>
        /// Works out to 40, the first byte after the header, which is palette entry 0.
        /// </summary>
        private const int PaletteBlackOffset = MaxBitmapInfoLen - 8; // +8: 1-bit BW DIB has a 2-colour palette and each colour needs 4 bytes

        #endregion

        private class PageSize
        {
            public PageSize(int width, int height, int dpi)
            {
                this.width = width;
                this.height = height;
                this.dpi = dpi;
            }

            private int width;
            private int height;
            private int dpi;
        }

        /// <summary>
        /// Builds a mask for one page size; the caller owns the returned context, and
        /// AddMaskToCache stores it. The steps run in a fixed order: measure at 40 points to choose
        /// the size, measure again at that size to place the text, draw the rotated text, then
        /// dither if not opaque.
        /// </summary>
        private CompatibleDeviceContext MakeMask(Size pageSize, string text, bool opaque)
        {
            var deviceContext = new CompatibleDeviceContext(pageSize);

            // The negated angle of the page diagonal. Example: 800 by 600 gives atan(0.75) =
            // 0.6435, so the angle is -0.6435 rad, about -36.87 degrees. A zero width with a
            // positive height makes the ratio infinite and the angle -pi/2.
            var pageAngle = -Math.Atan((double)pageSize.Height / pageSize.Width);
            var fontSize = GetFontSize(deviceContext, pageSize, text, pageAngle);

            Log.Verbose(String.Format("Watermark font size: {0}", fontSize));

            var topLeft = GetTextTopLeft(deviceContext, pageSize, text, pageAngle, fontSize);

            // Recreates the font at fontSize with rotation, so the drawn text matches the
            // unrotated size that GetTextTopLeft measured.
            deviceContext.WriteText(text, fontSize, pageAngle, topLeft);

            // Opaque masks keep solid text; all others are lightened by Dither.
            if (!opaque)
            {
                deviceContext.Dither(pageSize);
            }

            return deviceContext;
        }

        /// <summary>
        /// Centres the rotated text's bounding box on the page and returns the TextOut origin. With
        /// the text sloping clockwise, the first character cell's top-left corner lies on the box's
        /// top edge. It sits h*|sin| right of the box's left edge, because the cell's bottom-left
        /// corner juts further left.
        /// </summary>
        private WinPoint GetTextTopLeft(CompatibleDeviceContext deviceContext, Size pageSize, string text, double angle, int fontSize)
        {
            var textSize = deviceContext.GetTextSize(text, fontSize);
            var displaySize = deviceContext.GetRotatedSize(textSize, angle);

            // Example: 300 by 50 text on an 800 by 600 page has a 270 by 220 box (see
            // GetRotatedSize). So left = (800 - 270) / 2 + (int)|50 * -0.6| = 265 + 30 = 295.
            var left = (pageSize.Width - displaySize.Width) / 2 + (int)Math.Abs(textSize.Height * Math.Sin(angle));
            // Same example: top = (600 - 220) / 2 = 190. Integer division truncates an odd
            // remainder.
            var top = (pageSize.Height - displaySize.Height) / 2;

            return new WinPoint(left, top);
        }

        /// <summary>
        /// Measures at 40 points, then scales linearly so the rotated box fits 90% of the page
        /// along its tighter axis. Example: a 270 by 220 box on 800 by 600 gives min(2.963, 2.727)
        /// * 0.9 = 2.4545, and 40 * 2.4545 = 98.18, which truncates to 98 points.
        /// </summary>
        private int GetFontSize(CompatibleDeviceContext deviceContext, Size pageSize, string text, double angle)
        {
            const int fontSizeInPoints = 40;

            var textSize = deviceContext.GetTextSize(text, fontSizeInPoints);
            var displaySize = deviceContext.GetRotatedSize(textSize, angle);

            var sizeToDisplay = 0.9; // text fills 90% of the page

            var newFontSizeFactor = sizeToDisplay * Math.Min((1.0 * pageSize.Width / displaySize.Width), (1.0 * pageSize.Height / displaySize.Height));

            return (int)(fontSizeInPoints * newFontSizeFactor);
        }

        /// <summary>
        /// Always builds a new mask, so callers must check the dictionary first, because
        /// Dictionary.Add throws on a duplicate size.
        /// </summary>
        private void AddMaskToCache(Size pageSize)
        {
            Log.Verbose(String.Format("Adding watermark mask for {0} size pages to cache.", pageSize));

            var mask = MakeMask(pageSize, text, opaque);

            deviceContextCache.Add(pageSize, mask);
            mostRecentMask.Add(pageSize);
        }

        /// <summary>
        /// Evicts the size added earliest: it is removed from the list and dictionary, then its DC,
        /// bitmap and font are deleted. Any HBitmap already handed out for that size becomes
        /// invalid. The method throws if the list is empty.
        /// </summary>
        private void DiscardMaskFromCache()
        {
            var discardedDimensions = mostRecentMask[0];

            Log.Verbose(String.Format("Discarding watermark mask for {0} size pages from cache.", discardedDimensions));

            mostRecentMask.Remove(discardedDimensions);
            var discardedMask = deviceContextCache[discardedDimensions];

            deviceContextCache.Remove(discardedDimensions);
            discardedMask.Dispose();
        }

        /// <summary>
        /// Example: a 2551 by 3302 page is keyed as 2550 by 3300. On a miss with six sizes cached,
        /// the oldest is evicted before the new mask is built, so the cache never holds more than
        /// six.
        /// </summary>
        private IntPtr GetMask(int width, int height)
        {
            // round down to a multiple of 5 pixels so that nearly identical page sizes share the same mask
            width = (width / 5) * 5;
            // Sizes below 5 round down to 0.
            height = (height / 5) * 5;

            var requestedDimensions = new Size(width, height);
            if (deviceContextCache.ContainsKey(requestedDimensions) == false)
            {
                if (deviceContextCache.Count >= maxCachedMasks)
                {
                    DiscardMaskFromCache();
                }

                AddMaskToCache(requestedDimensions);
            }

            // A hit returns the existing mask without changing the eviction order.
            return deviceContextCache[requestedDimensions].HBitmap;
        }
    }
}

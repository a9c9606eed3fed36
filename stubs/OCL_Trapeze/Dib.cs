// Part of the OCL_Trapeze stand-in (no public API of its own): packed-DIB helpers behind WinHandle page
// images. A packed DIB is a BITMAPINFOHEADER, its palette, then the pixel rows (bottom-up unless the height
// is negative, each padded to 4 bytes). Converts to and from System.Drawing bitmaps and raw rows.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OCL_Trapeze
{
    /// <summary>A managed copy of a packed DIB.</summary>
    internal sealed class Dib
    {
        private const int HeaderSize = 40;
        private const double MetresPerInch = 0.0254;

        public readonly byte[] Data;
        public readonly int Width;
        public readonly int Height;
        public readonly int BitCount;
        public readonly bool TopDown;
        public readonly Color[] Palette;
        public readonly int Stride;
        public readonly int PixelOffset;
        public readonly double XDpi;
        public readonly double YDpi;

        private Dib(byte[] data)
        {
            Data = data;
            int headerSize = BitConverter.ToInt32(data, 0);
            Width = BitConverter.ToInt32(data, 4);
            int signedHeight = BitConverter.ToInt32(data, 8);
            TopDown = signedHeight < 0;
            Height = Math.Abs(signedHeight);
            BitCount = BitConverter.ToInt16(data, 14);
            int compression = BitConverter.ToInt32(data, 16);
            if (headerSize < HeaderSize || Width <= 0 || Height == 0 || (compression != 0 && compression != 3))
                throw new TrapezeException($"Unsupported DIB (header {headerSize}, {Width}x{signedHeight}, compression {compression})");
            XDpi = BitConverter.ToInt32(data, 24) * MetresPerInch;
            YDpi = BitConverter.ToInt32(data, 28) * MetresPerInch;
            int colours = BitConverter.ToInt32(data, 32);
            if (colours == 0 && BitCount <= 8)
                colours = 1 << BitCount;
            if (BitCount > 8)
                colours = 0;
            int paletteOffset = headerSize + (compression == 3 && headerSize == HeaderSize ? 12 : 0);
            Palette = new Color[colours];
            for (int i = 0; i < colours; i++)
            {
                int p = paletteOffset + i * 4;
                Palette[i] = Color.FromArgb(data[p + 2], data[p + 1], data[p]);
            }
            PixelOffset = paletteOffset + colours * 4;
            Stride = RowSize(Width, BitCount);
            if (data.Length < PixelOffset + Stride * Height)
                throw new TrapezeException("DIB is shorter than its header says");
        }

        public static int RowSize(int width, int bitCount) => ((width * bitCount + 31) / 32) * 4;

        /// <summary>Size in bytes of the packed DIB at the start of <paramref name="data"/>.</summary>
        public static int PackedSize(byte[] data)
        {
            int headerSize = BitConverter.ToInt32(data, 0);
            int width = BitConverter.ToInt32(data, 4);
            int height = Math.Abs(BitConverter.ToInt32(data, 8));
            int bitCount = BitConverter.ToInt16(data, 14);
            int compression = BitConverter.ToInt32(data, 16);
            int imageSize = BitConverter.ToInt32(data, 20);
            int colours = BitConverter.ToInt32(data, 32);
            if (colours == 0 && bitCount <= 8)
                colours = 1 << bitCount;
            if (bitCount > 8)
                colours = 0;
            int masks = compression == 3 && headerSize == HeaderSize ? 12 : 0;
            int pixels = compression == 0 || compression == 3 ? RowSize(width, bitCount) * height : imageSize;
            return headerSize + masks + colours * 4 + pixels;
        }

        public static Dib FromHandle(WinHandle handle)
        {
            IntPtr p = handle.Lock();
            try
            {
                var header = new byte[HeaderSize];
                Marshal.Copy(p, header, 0, HeaderSize);
                int size = Math.Max(PackedSize(header), HeaderSize);
                var data = new byte[size];
                Marshal.Copy(p, data, 0, size);
                return new Dib(data);
            }
            finally
            {
                handle.Unlock();
            }
        }

        public bool IsGrey
        {
            get
            {
                foreach (Color c in Palette)
                    if (c.R != c.G || c.G != c.B)
                        return false;
                return BitCount <= 8;
            }
        }

        public ColourType ColourType
        {
            get
            {
                switch (BitCount)
                {
                    case 1: return ColourType.Bitonal;
                    case 4: return IsGrey ? ColourType.Grey4 : ColourType.Colour4;
                    case 8: return IsGrey ? ColourType.Grey8 : ColourType.Colour8;
                    case 16: return ColourType.Colour64K;
                    default: return ColourType.Colour24;
                }
            }
        }

        /// <summary>Offset in <see cref="Data"/> of row <paramref name="y"/>, counting from the top.</summary>
        public int RowOffset(int y) => PixelOffset + (TopDown ? y : Height - 1 - y) * Stride;

        /// <summary>Colour of a pixel as 0xRRGGBB.</summary>
        public int GetRgb(int x, int y)
        {
            int row = RowOffset(y);
            switch (BitCount)
            {
                case 1:
                case 4:
                case 8:
                    int bitPos = x * BitCount;
                    int index = (Data[row + bitPos / 8] >> (8 - BitCount - bitPos % 8)) & ((1 << BitCount) - 1);
                    Color c = index < Palette.Length ? Palette[index] : Color.Black;
                    return (c.R << 16) | (c.G << 8) | c.B;
                case 16:
                    int v = BitConverter.ToUInt16(Data, row + x * 2);
                    return (((v >> 10) & 31) * 255 / 31 << 16) | (((v >> 5) & 31) * 255 / 31 << 8) | ((v & 31) * 255 / 31);
                default:
                    int p = row + x * (BitCount / 8);
                    return (Data[p + 2] << 16) | (Data[p + 1] << 8) | Data[p];
            }
        }

        public Bitmap ToBitmap()
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            var rowBytes = new byte[Width * 4];
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        int rgb = GetRgb(x, y);
                        rowBytes[x * 4] = (byte)rgb;
                        rowBytes[x * 4 + 1] = (byte)(rgb >> 8);
                        rowBytes[x * 4 + 2] = (byte)(rgb >> 16);
                        rowBytes[x * 4 + 3] = 255;
                    }
                    Marshal.Copy(rowBytes, 0, locked.Scan0 + y * locked.Stride, rowBytes.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            if (XDpi > 0 && YDpi > 0)
                bitmap.SetResolution((float)XDpi, (float)YDpi);
            return bitmap;
        }

        /// <summary>Makes a packed DIB of 1, 8 (grey) or 24 bits from a bitmap.</summary>
        public static WinHandle FromBitmap(Bitmap bitmap, int bitCount, double xDpi, double yDpi)
        {
            int width = bitmap.Width, height = bitmap.Height;
            var argb = new byte[width * 4];
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                return Build(width, height, bitCount, null, xDpi, yDpi, (y, row) =>
                {
                    Marshal.Copy(locked.Scan0 + y * locked.Stride, argb, 0, argb.Length);
                    for (int x = 0; x < width; x++)
                    {
                        int b = argb[x * 4], g = argb[x * 4 + 1], r = argb[x * 4 + 2], a = argb[x * 4 + 3];
                        if (a < 255)
                        {
                            // Transparent parts of an image are white paper.
                            b = (b * a + 255 * (255 - a)) / 255;
                            g = (g * a + 255 * (255 - a)) / 255;
                            r = (r * a + 255 * (255 - a)) / 255;
                        }
                        SetPixel(row, x, bitCount, r, g, b);
                    }
                });
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
        }

        /// <summary>Writes a pixel into a row laid out as a DIB of 1 bit (0 = black), 8-bit grey or 24 bits.</summary>
        public static void SetPixel(byte[] row, int x, int bitCount, int r, int g, int b)
        {
            switch (bitCount)
            {
                case 1:
                    if ((r * 299 + g * 587 + b * 114) / 1000 >= 128)
                        row[x / 8] |= (byte)(0x80 >> (x % 8));
                    else
                        row[x / 8] &= (byte)~(0x80 >> (x % 8));
                    break;
                case 8:
                    row[x] = (byte)((r * 299 + g * 587 + b * 114) / 1000);
                    break;
                default:
                    row[x * 3] = (byte)b;
                    row[x * 3 + 1] = (byte)g;
                    row[x * 3 + 2] = (byte)r;
                    break;
            }
        }

        /// <summary>
        /// Makes a packed DIB of 1, 8 or 24 bits. <paramref name="fillRow"/> fills each row (top first) in DIB
        /// layout. Without a palette, 1 bit is black (0) and white (1) and 8 bits is grey.
        /// </summary>
        public static WinHandle Build(int width, int height, int bitCount, Color[] palette, double xDpi, double yDpi,
            Action<int, byte[]> fillRow)
        {
            if (palette == null && bitCount <= 8)
            {
                palette = new Color[1 << bitCount];
                for (int i = 0; i < palette.Length; i++)
                {
                    int level = i * 255 / (palette.Length - 1);
                    palette[i] = Color.FromArgb(level, level, level);
                }
            }
            int colours = bitCount <= 8 ? palette.Length : 0;
            int stride = RowSize(width, bitCount);
            int pixelOffset = HeaderSize + colours * 4;
            var handle = new WinHandle(pixelOffset + (long)stride * height, true, $"{width}x{height} {bitCount}-bit page image");
            try
            {
                IntPtr p = handle.Lock();
                var header = new byte[pixelOffset];
                BitConverter.GetBytes(HeaderSize).CopyTo(header, 0);
                BitConverter.GetBytes(width).CopyTo(header, 4);
                BitConverter.GetBytes(height).CopyTo(header, 8);
                BitConverter.GetBytes((short)1).CopyTo(header, 12);
                BitConverter.GetBytes((short)bitCount).CopyTo(header, 14);
                BitConverter.GetBytes(stride * height).CopyTo(header, 20);
                BitConverter.GetBytes((int)Math.Round(xDpi / MetresPerInch)).CopyTo(header, 24);
                BitConverter.GetBytes((int)Math.Round(yDpi / MetresPerInch)).CopyTo(header, 28);
                BitConverter.GetBytes(colours).CopyTo(header, 32);
                BitConverter.GetBytes(colours).CopyTo(header, 36);
                for (int i = 0; i < colours; i++)
                {
                    header[HeaderSize + i * 4] = palette[i].B;
                    header[HeaderSize + i * 4 + 1] = palette[i].G;
                    header[HeaderSize + i * 4 + 2] = palette[i].R;
                }
                Marshal.Copy(header, 0, p, header.Length);
                var row = new byte[stride];
                for (int y = 0; y < height; y++)
                {
                    Array.Clear(row, 0, row.Length);
                    fillRow(y, row);
                    Marshal.Copy(row, 0, p + pixelOffset + (height - 1 - y) * stride, stride);
                }
                handle.Unlock();
                return handle;
            }
            catch
            {
                handle.Dispose();
                throw;
            }
        }

        /// <summary>The whole DIB as a .bmp file (for tools that read image files).</summary>
        public byte[] ToBmpFile()
        {
            var file = new byte[14 + Data.Length];
            file[0] = (byte)'B';
            file[1] = (byte)'M';
            BitConverter.GetBytes(file.Length).CopyTo(file, 2);
            BitConverter.GetBytes(14 + PixelOffset).CopyTo(file, 10);
            Data.CopyTo(file, 14);
            return file;
        }
    }
}

// Part of the OCL_Trapeze stand-in (no public API of its own): reads TIFF page directories (IFDs) and
// writes multi-page TIFF files. libgdiplus (System.Drawing under Mono) decodes TIFF frames but cannot write
// more than one page (Image.SaveAdd is not implemented), so pages are written here: one Deflate-compressed
// strip a page, 1-bit, 8-bit grey or 24-bit RGB, with the page's OCR text and annotations in private tags.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace OCL_Trapeze
{
    /// <summary>The tags of one TIFF page the stand-in uses.</summary>
    internal sealed class TiffPage
    {
        public const int ImageDescriptionTag = 270;
        public const int ModelTag = 272;
        public const int ArtistTag = 315;
        public const int OcrTextTag = 65000;        // private: the page's OCR text (OcrText.Serialize)
        public const int AnnotationsTag = 65001;    // private: the page's annotations (RR_Annotation.Serialize)

        public int Width;
        public int Height;
        public int BitsPerSample = 1;
        public int SamplesPerPixel = 1;
        public int Photometric;
        public double XResolution;
        public double YResolution;
        public int ResolutionUnit = 2;               // 1 none, 2 inch, 3 centimetre
        public readonly Dictionary<int, byte[]> Blobs = new Dictionary<int, byte[]>();

        public int DibBitCount => BitsPerSample * SamplesPerPixel == 1 ? 1
            : SamplesPerPixel == 1 && Photometric <= 1 ? 8 : 24;

        public string GetString(int tag) =>
            Blobs.TryGetValue(tag, out byte[] value) ? Encoding.UTF8.GetString(value).TrimEnd('\0') : null;
    }

    internal static class TiffFormat
    {
        private const int Byte = 1, Ascii = 2, Short = 3, Long = 4, Rational = 5, Undefined = 7;

        /// <summary>Reads every page directory. <paramref name="lastNextPointer"/>: where the last "next IFD" offset is.</summary>
        public static List<TiffPage> ReadPages(byte[] file, out long lastNextPointer)
        {
            if (file.Length < 8 || !((file[0] == 'I' && file[1] == 'I') || (file[0] == 'M' && file[1] == 'M')))
                throw new TrapezeException("Not a TIFF file");
            bool big = file[0] == 'M';
            var pages = new List<TiffPage>();
            var seen = new HashSet<long>();
            lastNextPointer = 4;
            long ifd = U32(file, 4, big);
            while (ifd != 0 && ifd + 2 <= file.Length && seen.Add(ifd))
            {
                int count = U16(file, ifd, big);
                var page = new TiffPage();
                for (int i = 0; i < count; i++)
                {
                    long entry = ifd + 2 + i * 12;
                    if (entry + 12 > file.Length)
                        break;
                    int tag = U16(file, entry, big), type = U16(file, entry + 2, big);
                    long n = U32(file, entry + 4, big);
                    int size = type == Short ? 2 : type == Long ? 4 : type == Rational ? 8 : 1;
                    long at = n * size <= 4 ? entry + 8 : U32(file, entry + 8, big);
                    if (at + n * size > file.Length)
                        continue;
                    long first = type == Short ? U16(file, at, big) : type == Long ? U32(file, at, big) : 0;
                    switch (tag)
                    {
                        case 256: page.Width = (int)first; break;
                        case 257: page.Height = (int)first; break;
                        case 258: page.BitsPerSample = (int)first; break;
                        case 262: page.Photometric = (int)first; break;
                        case 277: page.SamplesPerPixel = (int)first; break;
                        case 282: page.XResolution = RationalAt(file, at, big); break;
                        case 283: page.YResolution = RationalAt(file, at, big); break;
                        case 296: page.ResolutionUnit = (int)first; break;
                        case TiffPage.ImageDescriptionTag:
                        case TiffPage.ModelTag:
                        case TiffPage.ArtistTag:
                        case TiffPage.OcrTextTag:
                        case TiffPage.AnnotationsTag:
                            var blob = new byte[n];
                            Array.Copy(file, at, blob, 0, n);
                            page.Blobs[tag] = blob;
                            break;
                    }
                }
                pages.Add(page);
                lastNextPointer = ifd + 2 + count * 12;
                ifd = lastNextPointer + 4 <= file.Length ? U32(file, lastNextPointer, big) : 0;
            }
            return pages;
        }

        private static int U16(byte[] b, long at, bool big) =>
            big ? (b[at] << 8) | b[at + 1] : b[at] | (b[at + 1] << 8);

        private static long U32(byte[] b, long at, bool big) => big
            ? ((long)b[at] << 24) | ((long)b[at + 1] << 16) | ((long)b[at + 2] << 8) | b[at + 3]
            : b[at] | ((long)b[at + 1] << 8) | ((long)b[at + 2] << 16) | ((long)b[at + 3] << 24);

        private static double RationalAt(byte[] b, long at, bool big)
        {
            long denominator = U32(b, at + 4, big);
            return denominator == 0 ? 0 : (double)U32(b, at, big) / denominator;
        }

        /// <summary>
        /// Appends a page to a TIFF file, creating the file if <paramref name="lastNextPointer"/> is 0,
        /// and returns where the new page's "next IFD" offset is.
        /// </summary>
        public static long AppendPage(string path, long lastNextPointer, Dib dib, TiffPage tags, int pageIndex, int totalPages)
        {
            int photometric, bits, samples, rowBytes;
            byte[] strip = MakeStrip(dib, out photometric, out bits, out samples, out rowBytes);

            var entries = new SortedDictionary<int, Tuple<int, int, byte[]>>();
            void Add(int tag, int type, int count, byte[] value) => entries[tag] = Tuple.Create(type, count, value);
            void AddShort(int tag, int value) => Add(tag, Short, 1, BitConverter.GetBytes((ushort)value));
            void AddLong(int tag, long value) => Add(tag, Long, 1, BitConverter.GetBytes((uint)value));

            Add(254, Long, 1, BitConverter.GetBytes(2u)); // a page of a multi-page document
            AddLong(256, dib.Width);
            AddLong(257, dib.Height);
            var bps = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
                BitConverter.GetBytes((ushort)bits).CopyTo(bps, i * 2);
            Add(258, Short, samples, bps);
            AddShort(259, 8); // Adobe Deflate
            AddShort(262, photometric);
            AddLong(273, 0); // strip offset, filled in below
            AddShort(277, samples);
            AddLong(278, dib.Height);
            AddLong(279, strip.Length);
            if (tags.XResolution > 0 && tags.YResolution > 0)
            {
                Add(282, Rational, 1, ToRational(tags.XResolution));
                Add(283, Rational, 1, ToRational(tags.YResolution));
                AddShort(296, tags.ResolutionUnit);
            }
            else
            {
                AddShort(296, 1);
            }
            AddShort(284, 1);
            var pageNumber = new byte[4];
            BitConverter.GetBytes((ushort)pageIndex).CopyTo(pageNumber, 0);
            BitConverter.GetBytes((ushort)totalPages).CopyTo(pageNumber, 2);
            Add(297, Short, 2, pageNumber);
            foreach (var blob in tags.Blobs)
            {
                bool text = blob.Key < 32768;
                byte[] value = blob.Value;
                if (text && (value.Length == 0 || value[value.Length - 1] != 0))
                {
                    Array.Resize(ref value, value.Length + 1);
                }
                if (value.Length > 0)
                    Add(blob.Key, text ? Ascii : Undefined, value.Length, value);
            }

            using (var stream = new FileStream(path, lastNextPointer == 0 ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            using (var writer = new BinaryWriter(stream))
            {
                if (lastNextPointer == 0)
                {
                    writer.Write(new[] { (byte)'I', (byte)'I', (byte)42, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 });
                    lastNextPointer = 4;
                }
                stream.Seek(0, SeekOrigin.End);
                Align(writer);
                long stripOffset = stream.Position;
                writer.Write(strip);
                entries[273] = Tuple.Create(Long, 1, BitConverter.GetBytes((uint)stripOffset));

                // Values too big for their entries go before the directory.
                var valueOffsets = new Dictionary<int, long>();
                foreach (var entry in entries)
                {
                    if (entry.Value.Item3.Length <= 4)
                        continue;
                    Align(writer);
                    valueOffsets[entry.Key] = stream.Position;
                    writer.Write(entry.Value.Item3);
                }
                Align(writer);
                long ifdOffset = stream.Position;
                writer.Write((ushort)entries.Count);
                foreach (var entry in entries)
                {
                    writer.Write((ushort)entry.Key);
                    writer.Write((ushort)entry.Value.Item1);
                    writer.Write((uint)entry.Value.Item2);
                    if (valueOffsets.TryGetValue(entry.Key, out long offset))
                    {
                        writer.Write((uint)offset);
                    }
                    else
                    {
                        var inline = new byte[4];
                        entry.Value.Item3.CopyTo(inline, 0);
                        writer.Write(inline);
                    }
                }
                long nextPointer = stream.Position;
                writer.Write(0u);
                stream.Seek(lastNextPointer, SeekOrigin.Begin);
                writer.Write((uint)ifdOffset);
                writer.Flush();
                return nextPointer;
            }
        }

        private static void Align(BinaryWriter writer)
        {
            if (writer.BaseStream.Position % 2 != 0)
                writer.Write((byte)0);
        }

        private static byte[] ToRational(double value)
        {
            uint denominator = Math.Abs(value - Math.Round(value)) < 1e-6 ? 1u : 1000u;
            var bytes = new byte[8];
            BitConverter.GetBytes((uint)Math.Round(value * denominator)).CopyTo(bytes, 0);
            BitConverter.GetBytes(denominator).CopyTo(bytes, 4);
            return bytes;
        }

        /// <summary>The page's pixel rows (top first) as TIFF samples, zlib-compressed.</summary>
        private static byte[] MakeStrip(Dib dib, out int photometric, out int bits, out int samples, out int rowBytes)
        {
            int width = dib.Width;
            if (dib.BitCount == 1)
            {
                Func<System.Drawing.Color, int> level = c => c.R + c.G + c.B;
                photometric = dib.Palette.Length > 1 && level(dib.Palette[0]) > level(dib.Palette[1]) ? 0 : 1;
                bits = 1;
                samples = 1;
            }
            else if (dib.IsGrey)
            {
                photometric = 1;
                bits = 8;
                samples = 1;
            }
            else
            {
                photometric = 2;
                bits = 8;
                samples = 3;
            }
            rowBytes = (width * bits * samples + 7) / 8;

            var compressed = new MemoryStream();
            compressed.WriteByte(0x78);
            compressed.WriteByte(0x9C);
            uint a = 1, b = 0;
            using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
            {
                var row = new byte[rowBytes];
                for (int y = 0; y < dib.Height; y++)
                {
                    int offset = dib.RowOffset(y);
                    if (bits == 1)
                    {
                        Array.Copy(dib.Data, offset, row, 0, rowBytes);
                    }
                    else if (samples == 3 && (dib.BitCount == 24 || dib.BitCount == 32))
                    {
                        int step = dib.BitCount / 8;
                        for (int x = 0; x < width; x++)
                        {
                            row[x * 3] = dib.Data[offset + x * step + 2];
                            row[x * 3 + 1] = dib.Data[offset + x * step + 1];
                            row[x * 3 + 2] = dib.Data[offset + x * step];
                        }
                    }
                    else
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int rgb = dib.GetRgb(x, y);
                            if (samples == 1)
                            {
                                row[x] = (byte)rgb;
                            }
                            else
                            {
                                row[x * 3] = (byte)(rgb >> 16);
                                row[x * 3 + 1] = (byte)(rgb >> 8);
                                row[x * 3 + 2] = (byte)rgb;
                            }
                        }
                    }
                    deflate.Write(row, 0, rowBytes);
                    foreach (byte value in row)
                    {
                        a = (a + value) % 65521;
                        b = (b + a) % 65521;
                    }
                }
            }
            uint adler = (b << 16) | a;
            compressed.WriteByte((byte)(adler >> 24));
            compressed.WriteByte((byte)(adler >> 16));
            compressed.WriteByte((byte)(adler >> 8));
            compressed.WriteByte((byte)adler);
            return compressed.ToArray();
        }
    }
}

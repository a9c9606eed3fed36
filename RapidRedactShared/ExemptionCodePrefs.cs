/*
 * Gives typed access to a binary exemption-code preference block at fixed byte offsets: border
 * colour at 8, font colour at 24, character set at 20, style in the low four bits of 21, a
 * zero-terminated name from 28, a little-endian 16-bit point size at 60, and a rotate flag in byte
 * 81. The Font property reads and writes these font fields together.
 */
using System;
using System.Drawing;

using OCL_Trapeze;

namespace RapidRedact
{
    public class ExemptionCodePrefs : TrapezeBinaryPrefs
    {
        internal ExemptionCodePrefs(byte[] rawData)
            : base(rawData)
        {
        }

        public Color BorderColour
        {
            get { return GetColour(8); }
            set { SetColour(value, 8); }
        }

        public Color FontColour
        {
            get { return GetColour(24); }
            set { SetColour(value, 24); }
        }

        public Font Font
        {
            get { return GetFont(); }
            set { SetFont(value); }
        }

        public int FontPointSize
        {
            get { return GetInt16(60); }
        }

        public bool RotateWithImage
        {
            get { return GetRotateWithImage(); }
            set { SetRotateWithImage(value); }
        }

        private int GetPointSize()
        {
            return GetInt16(60);
        }

        private void SetPointSize(int value)
        {
            string message;

            // The range is checked only here, after SetFont has already written the name, so a
            // size outside 6 to 999 throws with the new name left in place.
            if (value > 999 || value < 6)
            {
                message = string.Format("Valid range is {0} to {1} point", 6, 999);
                throw new ArgumentOutOfRangeException("text point size", value, message);
            }
            SetInt16(value, 60, "text point size");
        }

        private FontStyle GetFontStyle()
        {
            return (FontStyle)(RawData[21] & 0x0f);
        }

        private void SetFontStyle(FontStyle value)
        {
            // FontStyle's Bold, Italic, Underline and Strikeout are 1, 2, 4 and 8, so any
            // combination fits the low nibble while the high nibble is kept.
            RawData[21] = (byte)((RawData[21] & 0xf0) | (byte)value);
        }

        private void SetCharSet(byte value)
        {
            RawData[20] = value;
        }

        private Font GetFont()
        {
            string name;
            int size;
            FontStyle style;

            name = GetString(28, 29);
            size = GetPointSize();
            style = GetFontStyle();
            return new Font(name, size, style);
        }

        private void SetFont(Font font)
        {
            int size;

            // Math.Round sends halves to even: 10.5 pt is stored as 10, and 11.5 pt as 12.
            size = (int)Math.Round(font.SizeInPoints);
            SetString(font.Name, 28, 29, "Text font name");
            SetPointSize(size);
            SetFontStyle(font.Style);
            SetCharSet(font.GdiCharSet);
        }

        private bool GetRotateWithImage()
        {
            bool result;

            // Bit 0 is the least significant, 7 is the most.
            // Byte 81 is a byte containing several flags;
            // byte 80 contains the flag bit count.
            // We need the data to be more than 81 bytes long to include this flag,
            // and then bit 0 of byte 81 indicates rotate-with-page.
            result = RawData.Length > 81 && GetBool(81, 0x01);
            return result;
        }

        private void SetRotateWithImage(bool value)
        {
            // See GetRotateWithImage: we need more than 81 bytes, and 80 must contain the flag count.
            if (RawData.Length <= 81)
            {
                byte[] newData;

                // A block of 81 bytes or fewer is copied into a new 85-byte array, with byte 0 set
                // to 7 and byte 80 set to 4, before the flag is written.
                newData = new byte[85];
                RawData.CopyTo(newData, 0);
                newData[0] = 7;
                newData[80] = 4;
                RawData = newData;
            }
            SetBool(value, 81, 0x01);
        }
    }
}

using System;
using System.Text;
using System.Drawing;

namespace RapidRedact
{
    /// <summary>
    /// Trapeze still uses data prefs for all its preferences, with data stored in the registry.
    /// This class provides common support for reading and writing binary data in that format,
    /// for use in its derived classes like ExemptionCodePrefs
    /// </summary>
    public abstract class TrapezeBinaryPrefs
    {
        protected TrapezeBinaryPrefs(byte[] rawData)
        {
            RawData = rawData;
        }

        // The data is passed by reference, so it can be modified.
        // For prefs passed in from the GUI, however, we need to set the RawData property.
        public byte[] RawData { get; internal set; }

        /// <summary>
        /// Reads three consecutive bytes as R, G, B. FromArgb with three components yields an
        /// opaque colour. start + 2 must lie within RawData.
        /// </summary>
        protected Color GetColour(int start)
        {
            byte r;
            byte g;
            byte b;
            Color result;

            r = RawData[start++];
            g = RawData[start++];
            b = RawData[start];
            result = Color.FromArgb(r, g, b);
            return result;
        }

        protected void SetColour(Color value, int start)
        {
            RawData[start++] = value.R;
            RawData[start++] = value.G;
            RawData[start] = value.B;
        }

        /// <summary>
        /// Reads at most maxLen bytes, stopping at the first zero. Each byte becomes the char with
        /// the same code (0-255). Without a zero, all maxLen bytes are returned.
        /// </summary>
        protected string GetString(int start, int maxLen)
        {
            StringBuilder builder;
            byte b;

            builder = new StringBuilder(maxLen);
            for (int i = 0; i < maxLen; ++i)
            {
                b = RawData[start + i];
                if (b == 0) break;
                builder.Append((char)b);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes value.Length bytes plus a zero terminator, so the field needs maxLen + 1 bytes.
        /// The cast keeps only the low byte of each char.
        /// </summary>
        protected void SetString(string value, int start, int maxLen, string name)
        {
            byte b;
            string message;

            if (value.Length > maxLen)
            {
                message = string.Format("Maximum length is {0} characters", maxLen);
                throw new ArgumentOutOfRangeException(name, value, message);
            }
            for (int i = 0; i < value.Length; ++i)
            {
                b = (byte)(value[i]);
                RawData[start++] = b;
            }
            RawData[start] = 0;
        }

        /// <summary>
        /// Little-endian: bytes 0x34, 0x12 give 0x1234. Bytes 0xFF, 0xFF give 65535, which the
        /// Int16 cast turns into -1.
        /// </summary>
        protected Int16 GetInt16(int start)
        {
            int vallo;
            int valhi;

            vallo = RawData[start++];
            valhi = RawData[start];
            return (Int16)((valhi << 8) + vallo);
        }

        /// <summary>
        /// After the range check, the shift keeps the sign bits, so -1 is written as 0xFF, 0xFF,
        /// the inverse of GetInt16.
        /// </summary>
        protected void SetInt16(int value, int start, string name)
        {
            byte lo;
            byte hi;
            string message;

            if (value > Int16.MaxValue || value < Int16.MinValue)
            {
                message = string.Format("Valid range is {0} to {1}", Int16.MinValue, Int16.MaxValue);
                throw new ArgumentOutOfRangeException(name, value, message);
            }
            lo = (byte)(value & 0xff);
            hi = (byte)(value >> 8);
            RawData[start++] = lo;
            RawData[start] = hi;
        }

        /// <summary>
        /// bitValue is a mask; the result is true if any of its bits is set in the byte.
        /// </summary>
        protected bool GetBool(int start, byte bitValue)
        {
            bool result;

            result = (RawData[start] & bitValue) != 0;
            return result;
        }

        /// <summary>
        /// Only the bits in bitValue change; the other flags sharing the byte are kept.
        /// </summary>
        protected void SetBool(bool value, int start, byte bitValue)
        {
            if (value)
            {
                RawData[start] |= bitValue;
            }
            else
            {
                RawData[start] &= (byte)(~bitValue);
            }
        }
    }
}

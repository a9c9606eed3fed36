/*
 * Static helpers for decoding raw pipe buffers: nul-separated ASCII or UTF-16 string lists, and a
 * Windows SYSTEMTIME structure read as a DateTime. The single-string getters return the first part
 * of a multi-string, or an empty string when there is none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DocMgr.PipeMessages
{
    internal class PipeDataHelper
    {
        public static string GetAsciiZString(byte[] bytes, int index, int maxLength)
        {
            var strings = GetAsciiZStrings(bytes, index, maxLength);
            if (strings.Length == 0)
            {
                return string.Empty;
            }
            return strings[0];
        }

        public static string GetUnicodeZString(byte[] bytes, int index, int maxLength)
        {
            var strings = GetUnicodeZStrings(bytes, index, maxLength);
            if (strings.Length == 0)
            {
                return string.Empty;
            }
            return strings[0];
        }

        public static string[] GetAsciiZStrings(byte[] bytes, int index, int count)
        {
            return GetMultiStringParts(GetAsciiCharacters(bytes, index, count));
        }

        public static string[] GetUnicodeZStrings(byte[] bytes, int index, int count)
        {
            return GetMultiStringParts(GetUnicodeCharacters(bytes, index, count));
        }

        /// <summary>
        /// Splits on nul characters and stops at the first empty part, so a double nul ends the
        /// list. For example, "ab\0cd\0\0x" gives ["ab", "cd"], and trailing text with no nul is
        /// returned as the last part.
        /// </summary>
        private static string[] GetMultiStringParts(string multiString)
        {
            var result = new List<string>();
            var pos = 0;
            while (pos < multiString.Length)
            {
                // Find the end of this part, either a nul character or the rest of the string
                var nul = multiString.IndexOf('\0', pos);
                // When no nul remains, the part runs to the end of the string.
                var finishPos = nul == -1 ? multiString.Length - 1 : nul - 1;
                var partLength = finishPos - pos + 1;
                if (partLength == 0)
                {
                    break;
                }
                var part = partLength < 1 ? string.Empty : multiString.Substring(pos, partLength);
                result.Add(part);
                // Skips the part and the nul after it.
                pos += (partLength + 1);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A negative count, which comes from a caller whose block is smaller than the string
        /// offset, is rejected here with a clearer message.
        /// </summary>
        private static string GetAsciiCharacters(byte[] bytes, int index, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "count",
                    $"Failed to get ASCII multi-string; cannot get string of length {count}");
            }
            return new ASCIIEncoding().GetString(bytes, index, count);
        }

        private static string GetUnicodeCharacters(byte[] bytes, int index, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "count",
                    $"Failed to get UTF-16 multi-string; cannot get string of length {count}");
            }
            // UnicodeEncoding with its default settings decodes UTF-16 little-endian, so count is
            // a number of bytes, not characters.
            return new UnicodeEncoding().GetString(bytes, index, count);
        }

        /// <summary>
        /// Reads the eight 16-bit SYSTEMTIME fields in order. Day of week is read only so that the
        /// reader moves past it. Values that are not a valid date, such as month 0, make the
        /// DateTime constructor throw.
        /// </summary>
        public static DateTime ReadSystemTime(BinaryReader reader, DateTimeKind systemTimeKind)
        {
            var year = reader.ReadInt16();
            var month = reader.ReadInt16();
            // ReSharper disable once UnusedVariable
            var dayOfWeek = reader.ReadInt16();
            var day = reader.ReadInt16();
            var hour = reader.ReadInt16();
            var minute = reader.ReadInt16();
            var second = reader.ReadInt16();
            var millisecond = reader.ReadInt16();

            // No direct construction method accepting short parameters
            return new DateTime(year, month, day, hour, minute, second, millisecond, systemTimeKind);
        }
    }
}

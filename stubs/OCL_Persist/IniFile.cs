// Stand-in for the outside persistence library OCL_Persist: IniFile, reads and writes an INI file
// ("[section]" headers, "key=value" lines, ';' or '#' comments); every change is written straight to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OCL_Persist
{
    /// <summary>
    /// Section and key names are matched case-insensitively; values are trimmed and lose surrounding double quotes.
    /// Files without a byte order mark are read and written in the system's default encoding.
    /// </summary>
    public class IniFile
    {
        /// <summary>The system's default encoding, but UTF-8 without a byte order mark where that is the default.</summary>
        private static readonly Encoding DefaultEncoding =
            Encoding.Default is UTF8Encoding ? new UTF8Encoding(false) : Encoding.Default;

        private readonly string filePath;

        public IniFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Please give the path of the INI file.", nameof(filePath));
            }
            this.filePath = filePath;
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            Encoding encoding;
            List<string> lines = ReadLines(out encoding);
            int sectionStart = FindSection(lines, section);
            int index = sectionStart < 0 ? -1 : FindKey(lines, sectionStart, key);
            if (index < 0)
            {
                return defaultValue;
            }
            string value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"'
                ? value.Substring(1, value.Length - 2)
                : value;
        }

        /// <summary>Sets a value, adding the section or key if need be; a null value deletes the key.</summary>
        public void SetValue(string section, string key, string value)
        {
            Encoding encoding;
            List<string> lines = ReadLines(out encoding);
            int sectionStart = FindSection(lines, section);
            int index = sectionStart < 0 ? -1 : FindKey(lines, sectionStart, key);
            string line = key + "=" + value;
            if (value == null)
            {
                if (index < 0)
                {
                    return;
                }
                lines.RemoveAt(index);
            }
            else if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionStart < 0)
            {
                if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                {
                    lines.Add("");
                }
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            else
            {
                int last = SectionEnd(lines, sectionStart) - 1;
                while (last > sectionStart && lines[last].Trim().Length == 0)
                {
                    last--;
                }
                lines.Insert(last + 1, line);
            }
            WriteLines(lines, encoding);
        }

        /// <summary>Removes a section and all its keys, if it is there.</summary>
        public void DeleteSection(string section)
        {
            Encoding encoding;
            List<string> lines = ReadLines(out encoding);
            int sectionStart = FindSection(lines, section);
            if (sectionStart < 0)
            {
                return;
            }
            lines.RemoveRange(sectionStart, SectionEnd(lines, sectionStart) - sectionStart);
            WriteLines(lines, encoding);
        }

        private List<string> ReadLines(out Encoding encoding)
        {
            var lines = new List<string>();
            encoding = DefaultEncoding;
            if (!File.Exists(filePath))
            {
                return lines;
            }
            using (var reader = new StreamReader(filePath, DefaultEncoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                encoding = reader.CurrentEncoding;
            }
            return lines;
        }

        private void WriteLines(List<string> lines, Encoding encoding)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            Directory.CreateDirectory(folder);
            File.WriteAllLines(filePath, lines, encoding);
        }

        /// <summary>The index of the section's header line, or -1.</summary>
        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(line => string.Equals(SectionName(line), section, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The index of the line after the section: the next header, or the end of the file.</summary>
        private static int SectionEnd(List<string> lines, int sectionStart)
        {
            int next = lines.FindIndex(sectionStart + 1, line => SectionName(line) != null);
            return next < 0 ? lines.Count : next;
        }

        private static int FindKey(List<string> lines, int sectionStart, string key)
        {
            int end = SectionEnd(lines, sectionStart);
            for (int i = sectionStart + 1; i < end; i++)
            {
                string line = lines[i].TrimStart();
                int equals = line.IndexOf('=');
                if (equals > 0 && line[0] != ';' && line[0] != '#'
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static string SectionName(string line)
        {
            line = line.Trim();
            int close = line.IndexOf(']');
            return line.StartsWith("[") && close > 0 ? line.Substring(1, close - 1).Trim() : null;
        }
    }
}

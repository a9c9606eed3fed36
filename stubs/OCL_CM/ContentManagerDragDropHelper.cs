// Stand-in for the drag-and-drop helper of the outside OCL_CM_Common library: tells whether dropped data names
// Content Manager records, and which (their uris). Understood here: text whose every line is "CM:<uri>", or
// dropped record folders of a Content Manager store (folders holding record.json, named by their uri).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OCL_CM_Common
{
    public static class ContentManagerDragDropHelper
    {
        private const string Prefix = "CM:";

        public static bool IsValidDragDropFormat(IDataObject data) => GetIds(data).Count > 0;

        public static List<string> GetIds(IDataObject data)
        {
            var ids = new List<string>();
            if (data == null)
            {
                return ids;
            }
            if (data.GetDataPresent(DataFormats.FileDrop) && data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                var names = paths.Select(p => Path.GetFileName(p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))).ToList();
                if (paths.Length > 0 && paths.All(p => File.Exists(Path.Combine(p, "record.json"))) && names.All(IsUri))
                {
                    ids.AddRange(names);
                }
                return ids;
            }
            if (data.GetDataPresent(DataFormats.UnicodeText) && data.GetData(DataFormats.UnicodeText) is string text)
            {
                var uris = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim())
                    .Where(l => l.Length > 0)
                    .Select(l => l.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ? l.Substring(Prefix.Length).Split(':')[0] : null)
                    .ToList();
                if (uris.Count > 0 && uris.All(IsUri))
                {
                    ids.AddRange(uris);
                }
            }
            return ids;
        }

        private static bool IsUri(string text) => !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
    }
}

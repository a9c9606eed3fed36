// Stand-in for the drag-and-drop helper of the outside OCL_ECM client library: tells whether dropped data
// names ECM objects, and which. Understood here: text whose every line is "ECM:<id>", or dropped object
// folders of an ECM store (folders holding object.json, named by their id; see EcmStore.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OCL_ECM
{
    public static class EcmDragDropHelper
    {
        private const string Prefix = "ECM:";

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
                if (paths.Length > 0 && paths.All(p => File.Exists(Path.Combine(p, EcmStore.ObjectFileName))))
                {
                    ids.AddRange(paths.Select(p => Path.GetFileName(p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))));
                }
                return ids;
            }
            if (data.GetDataPresent(DataFormats.UnicodeText) && data.GetData(DataFormats.UnicodeText) is string text)
            {
                var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim())
                    .Where(l => l.Length > 0)
                    .ToList();
                if (lines.Count > 0 && lines.All(l => l.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) && l.Length > Prefix.Length))
                {
                    ids.AddRange(lines.Select(l => l.Substring(Prefix.Length).Split(':')[0].TrimEnd('/')));
                }
            }
            return ids;
        }
    }
}

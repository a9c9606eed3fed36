// Stand-in for "Diagnostic Mode Helper.exe", an outside program (not part of this product) that the Welcome
// Launcher starts in diagnostic mode (-d) with --diagnostic-mode, --product-name, --support-address and
// --reg-path. This stand-in only records that it was started, and with what, in its log file beside the
// product's logs, and ends.
using System;
using System.IO;

namespace DiagnosticModeHelper
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RapidRedact", "Logs", "Current");
            Directory.CreateDirectory(folder);
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} Diagnostic mode helper started: {string.Join(" | ", args)}";
            File.AppendAllText(Path.Combine(folder, "Diagnostic Mode Helper.log"), line + Environment.NewLine);
            Console.WriteLine(line);
            return 0;
        }
    }
}

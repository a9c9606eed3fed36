// Part of the OCL_Trapeze stand-in (no public API of its own): runs the Debian command-line tools the
// stand-in hands work on to (tesseract, pdfinfo, pdftoppm, pdftotext) and returns their output.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using OCL_Logging;

namespace OCL_Trapeze
{
    internal static class ExternalTool
    {
        /// <summary>Runs a tool and returns its standard output; a TrapezeException if it fails.</summary>
        public static byte[] Run(string tool, string arguments, int timeoutMilliseconds, int failureCode = 0)
        {
            var startInfo = new ProcessStartInfo(tool, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            Log.Verbose($"Running {tool} {arguments}");
            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                throw new TrapezeException($"Cannot run {tool}: {ex.Message}", failureCode, ex);
            }
            using (process)
            {
                var output = new MemoryStream();
                Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                Task<string> errors = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMilliseconds))
                {
                    try { process.Kill(); } catch (InvalidOperationException) { }
                    throw new TrapezeException($"{tool} took longer than {timeoutMilliseconds / 1000} s", failureCode);
                }
                copy.Wait();
                string errorText = errors.Result.Trim();
                if (process.ExitCode != 0)
                    throw new TrapezeException($"{tool} failed ({process.ExitCode}): {errorText}", failureCode);
                if (errorText.Length > 0)
                    Log.Verbose($"{tool}: {errorText}");
                return output.ToArray();
            }
        }

        public static string Quote(string argument) => "\"" + argument.Replace("\"", "\\\"") + "\"";
    }
}

using OCL_Logging;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace RapidRedact
{
	public class PrinterDocument
	{
		string filePath;

		public PrinterDocument(string filePath)
		{
			// This will give us the full path, so that any process we start will not use the caller's working folder.
			this.filePath = Path.GetFullPath(filePath);
		}

		public bool ApplyVerbOK(PrinterDocumentVerb verb, int maxWaitSeconds)
		{
			Log.Verbose(String.Format("Printer: Sending \"{0}\" using \"{1}\"", Path.GetFileName(filePath), verb), 1);

			ProcessStartInfo psi = new ProcessStartInfo(filePath, verb.Arguments);
			psi.Verb = verb.Name;
			// Under Mono the whole start info is replaced, so verb.Name and verb.Arguments are not
			// used. TickCount & int.MaxValue clears the sign bit: after wrap-around, -5 becomes
			// 2147483643.
			if (Type.GetType("Mono.Runtime") != null)
			{
				// No shell verbs under Mono: the printer driver's stand-in prints the page image as a new print job.
				psi = new ProcessStartInfo(
					Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PrinterDriver.exe"),
					String.Format("--document \"{0}\" {1} \"{2}\"", Path.GetFileName(filePath), Environment.TickCount & int.MaxValue, filePath));
			}
			psi.UseShellExecute = true;
			psi.CreateNoWindow = true;
			Process p = null;
			try
			{
				p = Process.Start(psi);
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				Log.Warning(String.Format("Printer: Failed to print.{0}{1}", Environment.NewLine, e.Message), 1);
				return false;
			}

			// Some verbs, such as "Open", result in a process being started.
			// We don't really need to wait, but it seems prudent to check.
			if (p == null)
			{
				Log.Verbose("Printer: Started print process, result is unknown.", 1);
				return true;
			}
			using var started = p;

			// A maxWaitSeconds of 30 waits up to 30000 ms; 0 checks once without waiting.
			int maxWaitMS = maxWaitSeconds * 1000;
			p.WaitForExit(maxWaitMS);
			// A process still running, or any exit code, still counts as success; only a failed
			// start returns false.
			if (!p.HasExited)
			{
				Log.Verbose("Printer: Started print process, document is printing", 1);
				return true;
			}

			Log.Verbose(String.Format("Printer: Printing complete, exit code = {0}", p.ExitCode), 1);
			return true;
		}

		public bool IsOutlookEmail
		{
			get
			{
				return FileIsOutlookEmail(filePath);
			}
		}

		public bool SupportsVerb(PrinterDocumentVerb verb)
		{
			ProcessStartInfo psi = new ProcessStartInfo(filePath);
			psi.UseShellExecute = true;

			foreach (string fileVerb in Type.GetType("Mono.Runtime") == null ? psi.Verbs : GetPrinterDriverVerbs())
			{
				if (String.Compare(fileVerb, verb.Name, true) == 0)
				{
					return true;
				}
			}

			Log.Verbose(String.Format(
				"Printer: \"{0}\" verb not supported for files of type \"{1}\"",
				verb.Name,
				Path.GetExtension(filePath)),
				1);
			return false;
		}

		/// <summary>Under Mono, "print" for the images that the printer driver's stand-in sends as pages.</summary>
		private string[] GetPrinterDriverVerbs()
		{
			try
			{
				// Disposing the image releases the lock Image.FromFile holds on the file; any load
				// failure means no verbs.
				using (Image.FromFile(filePath))
				{
					return new[] { "print" };
				}
			}
			catch (Exception)
			{
				return new string[0];
			}
		}

		private static bool FileIsOutlookEmail(string filePath)
		{
			return Path.GetExtension(filePath).ToLower() == ".msg";
		}
	}
}

using OCL_Logging;
using OCL_Trapeze;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace RapidRedact
{
	/// <summary>
	/// Owns a spooler handle to the Name printer. The handle is opened in the constructor and
	/// closed by Dispose or the finalizer.
	/// </summary>
	public class RapidRedactPrinter : IDisposable
	{
		private bool disposed;

		// Settings

		private const string Name = "Objective Redact";

		/// <summary>
		/// Win32 ERROR_FILE_NOT_FOUND and ERROR_INSUFFICIENT_BUFFER, as GetDefaultPrinterA reports
		/// them.
		/// </summary>
		private const int errorFileNotFound = 2;
		private const int errorInsufficientBuffer = 122;

		private static readonly PrinterDocumentVerb PrintVerb = new PrinterDocumentVerb(
			"print");

		private static readonly PrinterDocumentVerb PrintToVerb = new PrinterDocumentVerb(
			"printto",
			Name);


		// APIs

		// Retrieves a handle to the specified printer.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool OpenPrinter(
			string printerName,
			ref WinHandle hPrinter,
			IntPtr pDefault); // must be null for Windows printers

		// Closes a printer object or a printer change notification object.
		[DllImport("WinSpool.drv")]
		private static extern bool ClosePrinter(WinHandle hPrinter);

		// Displays a property sheet for a specified printer, with controls used to set the printer configuration.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool PrinterProperties(
			IntPtr hParent,
			WinHandle hPrinter);

		// Retrieves the default printer name for the current user on the local computer.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool GetDefaultPrinterA(
			StringBuilder buffer,
			ref int bufferSize);

		// Sets the default printer for the current user.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool SetDefaultPrinterA(string name);

		// Pauses, resumes, cancels, or restarts a print job.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool SetJob(
			WinHandle hPrinter,
			int jobID, // Retrieved with EnumJobs or GetJob
			int level,
			IntPtr pJob, // Must be null for deletion
			PrintJobCommands command);

		/// <summary>
		/// Attempt printing without demanding user interaction.
		/// </summary>
		/// <remarks>
		/// Unfortunately this is not guaranteed, and support for hands-free printing depends upon both
		/// the type of document and installed applications.
		/// </remarks>
		public static bool TryPrint(string documentFilePath)
		{
			PrinterDocument document = new PrinterDocument(documentFilePath);
			// "print" goes to the default printer, so the default is switched to Name around it.
			// "printto" names the printer directly.
			if (document.SupportsVerb(PrintVerb))
			{
				return TrySwitchDefaultAndPrint(document, PrintVerb);
			}
			if (document.SupportsVerb(PrintToVerb))
			{
				return TryPrint(document, PrintToVerb);
			}
			// Neither verb is registered for this document type, so nothing is attempted.
			return false;
		}

		// Instance

		private WinHandle hPrinter = WinHandle.Null;

		public RapidRedactPrinter()
		{
			Log.Verbose(String.Format("Printer: Opening printer \"{0}\"", Name), 1);
			// The finalizer still runs for an object whose constructor threw. Resetting the handle
			// keeps ClosePrinter from getting a failed handle.
			if (!OpenPrinter(Name, ref hPrinter, IntPtr.Zero))
			{
				hPrinter = WinHandle.Null;
				throw new RapidRedactException("Failed to open printer");
			}
			Log.Verbose("Printer: Opened printer successfully", 1);
		}

		public void DisplayPropertiesDialog(Form parent)
		{
			Log.Verbose("Printer: Displaying properties dialog", 1);
			if (hPrinter.IsNull)
			{
				throw new InvalidOperationException("Failed to display printer properties, null printer handle.");
			}
			if (!PrinterProperties(parent.Handle, hPrinter))
			{
				throw new RapidRedactException("Failed to display printer properties dialog");
			}
			Log.Verbose("Printer: Displayed properties dialog successfully", 1);
		}

		public PrinterJob GetJob(int jobID)
		{
			if (hPrinter.IsNull)
			{
				throw new InvalidOperationException("Failed to get printer job, null printer handle.");
			}
			return new PrinterJob(hPrinter, jobID);
		}

		public void DeleteJob(int jobID)
		{
			Log.Verbose(String.Format("Printer: Deleting print job {0}", jobID), 1);
			if (hPrinter.IsNull)
			{
				throw new InvalidOperationException("Failed to delete printer job, null printer handle.");
			}
			if (!SetJob(
				hPrinter,
				jobID,
				0, // Required for command.
				IntPtr.Zero, // Required to be null for command.
				PrintJobCommands.Delete))
			{
				throw new RapidRedactException("Failed to delete print job.");
			}
			Log.Verbose("Printer: Deleted print job successfully", 1);
		}

		public static string GetDefaultPrinter()
		{
			Log.Verbose("Printer: Getting size of default printer's name", 1);

			// First allow function to tell us how big a buffer we need
			int lastError;
			int nameLength = 0;
			// With no buffer the call fails and writes the required size to nameLength. The last
			// error then says whether a default exists.
			GetDefaultPrinterA(null, ref nameLength);

			lastError = Marshal.GetLastWin32Error();
			switch (lastError)
			{
				// This error code means the user has no default printer. That is not treated as a
				// failure.
				case errorFileNotFound:
					Log.Verbose("Printer: There is no default printer", 1);
					return null;

				case errorInsufficientBuffer:
					Log.Verbose(String.Format("Printer: Getting printer's name (size = {0})", nameLength), 1);
					// The capacity is taken from the size the first call reported.
					StringBuilder nameBuffer = new StringBuilder(nameLength);

					// Get the name
					if (!GetDefaultPrinterA(nameBuffer, ref nameLength))
					{
						lastError = Marshal.GetLastWin32Error();
						// A default removed between the two calls is treated as none rather than
						// as an error.
						if (lastError == errorFileNotFound)
						{
							Log.Verbose("Printer: There is no default printer", 1);
							return null;
						}
						throw new RapidRedactException("Failed to get default printer name", lastError);
					}

					Log.Verbose(String.Format(
						"Printer: The default printer is \"{0}\"",
						nameBuffer), 1);
					return nameBuffer.ToString();

				default:
					throw new RapidRedactException("Failed to get size of default printer's name", lastError);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~RapidRedactPrinter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only the native handle is released, so the work is the same from Dispose and from the
		/// finalizer. The flag makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (!hPrinter.IsNull)
			{
				ClosePrinter(hPrinter);
			}
			hPrinter = WinHandle.Null;
			disposed = true;
		}

		private static bool TrySwitchDefaultAndPrint(PrinterDocument document, PrinterDocumentVerb verb)
		{
			// The old default is read before switching so it can be restored. The switch sits
			// outside the try, so if it throws the default is unchanged and nothing needs
			// restoring.
			string defaultPrinter = RapidRedactPrinter.GetDefaultPrinter();
			RapidRedactPrinter.SetDefaultPrinter(Name);
			try
			{
				return TryPrint(document, verb);
			}
			finally
			{
				// With no earlier default there is nothing to restore to, so Name stays the
				// default.
				if (defaultPrinter == null)
				{
					Log.Verbose(String.Format("Printer: Keep \"{0}\", as no default printer was set previously", Name), 1);
				}
				else
				{
					RapidRedactPrinter.SetDefaultPrinter(defaultPrinter);
				}
			}
		}

		private static bool TryPrint(PrinterDocument document, PrinterDocumentVerb verb)
		{
			const int maxWaitSeconds = 20;

			try
			{
				return document.ApplyVerbOK(verb, maxWaitSeconds);
			}
			catch (Win32Exception ex)
			{
				string msg = string.Format("Printer: Failed to print using verb {0}.{1}{2}", verb, Environment.NewLine, ex.Message);
				Log.Verbose(msg, 1);
				return false;
			}
			catch (Exception ex)
			{
				string msg = String.Format("Failed to print using verb {0}", verb);
				Log.Error(ex, msg);
				return false;
			}
		}

		private static void SetDefaultPrinter(string name)
		{
			Log.Verbose(String.Format("Printer: Setting default printer to \"{0}\"", name), 1);
			if (!SetDefaultPrinterA(name))
			{
				throw new RapidRedactException("Failed to set default printer");
			}
			Log.Verbose("Printer: Set default printer successfully.", 1);
		}

		/// <summary>
		/// Values match the spooler's JOB_CONTROL constants, which SetJob receives unchanged.
		/// </summary>
		private enum PrintJobCommands
		{
			NoCommand = 0,
			Pause = 1,
			Resume = 2,
			Cancel = 3,
			Restart = 4,
			Delete = 5,
			SentToPrinter = 6,
			LastPageEjected = 7
		}
	}
}

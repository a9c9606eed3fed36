using OCL_Trapeze;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RapidRedact
{
	/// <summary>
	/// Fields are filled in declaration order from each DRIVER_INFO_2 entry, version first and then
	/// five strings; adding, removing or reordering instance fields breaks the read.
	/// </summary>
	public struct PrinterDriver
	{
		public readonly int Version;
		public readonly string Name;
		public readonly string Environment;
		public readonly string DriverPath;
		public readonly string DataFilePath;
		public readonly string ConfigFilePath;

		private const int infoVersion = 2;

		private const int errorInsufficientBuffer = 122;

		// Enumerates the printer drivers installed on a specified printer server.
		[DllImport("WinSpool.drv", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "EnumPrinterDriversA")]
		private static extern bool EnumPrinterDriversA(
			string name,
			string environment,
			int infoVersion,
			IntPtr pPrinterDrivers,
			int bufferSize,
			out int bytesNeeded,
			out int driverCount);

		public static List<PrinterDriver> GetAll()
		{
			List<PrinterDriver> returnList = new List<PrinterDriver>();

			// Find out how much memory we need...
			// ...call the function without any memory for pPrinterDrivers...
			int bytesRead, driverCount;
			// Sizing probe: the result is ignored and bytesRead keeps the size needed; any error
			// other than insufficient buffer aborts.
			EnumPrinterDrivers(IntPtr.Zero, 0, out bytesRead, out driverCount);
			// ...and hope that we failed because we were providing a listBufferSize of 0.
			int lastError = Marshal.GetLastWin32Error();
			if (lastError != errorInsufficientBuffer)
			{
				throw new RapidRedactException("Failed to get printer drivers: cannot determine buffer size", lastError);
			}
			// The size covers the entries and the strings they point to, which PtrToStructure
			// copies out before the buffer is freed.
			int bufferSize = bytesRead;
			using (WinPointer pPrinterDrivers = new WinPointer(bufferSize, "list of printer drivers"))
			{
				// Retrieve names, one drivers at a time.
				// We've got a pointer, pointing at a block of unmanaged memory.
				// That big block of memory is a listBufferSize of PRINTER_DRIVER_INFO2 structures laid end-to-end.
				// Ask "EnumDrivers" to populate it.
				if (!EnumPrinterDrivers(pPrinterDrivers, bufferSize, out bytesRead, out driverCount))
				{
					throw new RapidRedactException("Failed to get printer drivers.");
				}

				// Retrieve PrinterDrivers as a list. 
				PrinterDriver printerDriver = new PrinterDriver();
				for (Int32 i = 0; i < driverCount; i++)
				{
					// Get a pointer to the 'n'th item in the array.
					printerDriver = (PrinterDriver)Marshal.PtrToStructure(pPrinterDrivers + i * Marshal.SizeOf(printerDriver), typeof(PrinterDriver));
					returnList.Add(printerDriver);
				}
			}

			return returnList;
		}

		private static bool EnumPrinterDrivers(IntPtr pPrinterDrivers, Int32 bufferSize, out Int32 bytesNeeded, out Int32 driverCount)
		{
			// A null server name means the local machine, and a null environment means drivers for
			// the caller's own platform.
			string environment = null;
			return EnumPrinterDriversA(null, environment, infoVersion, pPrinterDrivers, bufferSize, out bytesNeeded, out driverCount);
		}
	}
}

using OCL_Trapeze;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RapidRedact
{
	/// <summary>
	/// PtrToStructure fills these fields in declaration order from each MONITOR_INFO_2 entry, so
	/// adding, removing or reordering instance fields shifts every offset read.
	/// </summary>
	public struct PortMonitor
	{
		public readonly string Name;
		public readonly string Environment;
		public readonly string DllName;

		private const int infoVersion = 2;

		private const int errorInsufficientBuffer = 122;

		// Retrieves information about the port monitors installed on the specified server.
		[DllImport("WinSpool.drv", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "EnumMonitorsA")]
		private static extern bool EnumMonitorsA(
			string serverName, // pass null for a local server
			int infoVersion, // pass 2
			IntPtr pMonitors, // allocated memory to receive an array of MONITOR2 structures
			int bufferSize, // size of buffer to receive information
			out int bytesNeeded, // receives size of array
			out int monitorCount);  // receives number of elements in array

		public static List<PortMonitor> GetAll()
		{
			List<PortMonitor> returnList = new List<PortMonitor>();

			// Find out how much memory we need...
			// ...call the function without any memory for pMonitors...
			int bytesRead, monitorCount;
			// Probe call with no buffer: its result is ignored and only bytesRead, the size
			// needed, is kept. Any error other than insufficient buffer aborts.
			EnumMonitors(IntPtr.Zero, 0, out bytesRead, out monitorCount);
			// ...and hope that we failed because we were providing a listBufferSize of 0.
			int lastError = Marshal.GetLastWin32Error();
			if (lastError != errorInsufficientBuffer)
			{
				throw new RapidRedactException("Failed to get port monitors: cannot determine buffer size.", lastError);
			}
			// The buffer also holds the strings the entries point to, so it exceeds monitorCount
			// times the struct size; PtrToStructure copies them into managed strings before the
			// buffer is freed.
			int bufferSize = bytesRead;
			using (WinPointer pMonitors = new WinPointer(bufferSize, "List of port monitors"))
			{
				// Retrieve names, one monitors at a time.
				// We've got a pointer, pointing at a block of unmanaged memory.
				// That big block of memory is a listBufferSize of MONITOR2 structures laid end-to-end.
				// Ask "EnumMonitors" to populate it.
				if (!EnumMonitors(pMonitors, bufferSize, out bytesRead, out monitorCount))
				{
					throw new RapidRedactException("Failed to get port monitors.");
				}

				// Retrieve PortMonitors as a list. 
				PortMonitor portMonitor = new PortMonitor();
				for (Int32 i = 0; i < monitorCount; i++)
				{
					// Get a pointer to the 'n'th item in the array.
					portMonitor = (PortMonitor)Marshal.PtrToStructure(pMonitors + i * Marshal.SizeOf(portMonitor), typeof(PortMonitor));
					returnList.Add(portMonitor);
				}
			}

			return returnList;
		}

		private static bool EnumMonitors(IntPtr pMonitors, Int32 bufferSize, out Int32 bytesNeeded, out Int32 monitorCount)
		{
			return EnumMonitorsA(null, infoVersion, pMonitors, bufferSize, out bytesNeeded, out monitorCount);
		}
	}
}

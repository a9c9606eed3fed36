/*
 * Reads a single print job from the spooler into a struct whose field order mirrors the JOB_INFO_1
 * layout, so that PtrToStructure can fill it in one step. The lookup makes two calls: the first
 * uses an empty buffer to learn the size needed, and the second fills a buffer of that size. The
 * submission time comes back as separate SYSTEMTIME parts, which Submitted assembles into a UTC
 * DateTime.
 */
using OCL_Trapeze;
using System;
using System.Runtime.InteropServices;

namespace RapidRedact
{
	public struct PrinterJob
	{
		public readonly int JobID;
		public readonly string PrinterName;
		public readonly string MachineName;
		public readonly string UserName;
		public readonly string Document;
		public readonly string DataType;
		public readonly string StatusName;
		public readonly PrinterJobStatus Status;
		public const PrinterJobStatus PausedAfterSpooling = 0;
		public readonly int Priority; // 1 to 99
		public const int maximumPriority = 99;
		public const int minimumPriority = 1;
		public const int defaultPriority = 1;
		public readonly int Position;
		public readonly int TotalPages;
		public readonly int PagesPrinted;
		#region Don't use fields below. They are an implementation detail.
		/// <summary>
		/// These follow SYSTEMTIME order, so they must stay in this order and width; the day of
		/// week is read in but not used.
		/// </summary>
		short submittedYear;
		short submittedMonth;
		short submittedDayOfWeek;
		short submittedDay;
		short submittedHour;
		short submittedMinute;
		short submittedSecond;
		short submittedMillisecond;
		#endregion

		private const int errorInsufficientBuffer = 122;

		#region APIs

		// Retrieves information about a specified print job.
		[DllImport("WinSpool.drv", SetLastError = true)]
		private static extern bool GetJobA(
			WinHandle hPrinter, // From an earlier call to OpenPrinter
			int jobID,
			int level, // Must be 1: return a JOB_INFO_1 structure
			IntPtr pJob, // Information about specified job
			int jobSize,
			ref int sizeNeeded);

		#endregion

		/// <summary>
		/// This() zeroes every field first, which lets the struct pass itself by ref before any
		/// field is assigned.
		/// </summary>
		public PrinterJob(WinHandle hPrinter, int jobID) : this()
		{
			// Allow caller to handle exceptions
			GetJob(hPrinter, jobID, ref this);
		}

		private static void GetJob(WinHandle hPrinter, int jobID, ref PrinterJob printerJob)
		{
			const int JOB_INFO_1 = 1;

			int jobSize = 0;
			int levelRequired = JOB_INFO_1;
			// This call is expected to fail; only error 122 (insufficient buffer) proves that
			// jobSize now holds the size needed, and any other error throws.
			GetJobA(hPrinter, jobID, levelRequired, IntPtr.Zero, 0, ref jobSize);
			int lastError = Marshal.GetLastWin32Error();
			if(lastError != errorInsufficientBuffer)
			{
				throw new RapidRedactException("Failed to get printer job: cannot determine buffer size", lastError);
			}
			int bufferSize = jobSize;

			using(WinPointer buffer = new WinPointer(bufferSize, "printer job"))
			{
				if(!GetJobA(hPrinter, jobID, levelRequired, buffer, bufferSize, ref jobSize))
				{
					throw new RapidRedactException("Failed to get printer job");
				}
				// The whole struct is overwritten from the buffer while the buffer is still alive,
				// before the using block releases it.
				printerJob = (PrinterJob)Marshal.PtrToStructure(buffer, typeof(PrinterJob));
			}
		}

		public DateTime Submitted
		{
			get
			{
				// A struct that was never filled has month and day 0, so this constructor throws
				// for it.
				return new DateTime(submittedYear, submittedMonth, submittedDay, submittedHour, submittedMinute, submittedSecond, submittedMillisecond, DateTimeKind.Utc);
			}
		}
	}
}

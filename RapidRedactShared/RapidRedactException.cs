/*
 * An exception whose Message joins an activity description with the system's text for a Win32
 * error code, on a second line.
 */
namespace RapidRedact
{
	using System;
	using OCL_Logging;

	using WinEx = System.ComponentModel.Win32Exception;
	using Marshal = System.Runtime.InteropServices.Marshal;

	public class RapidRedactException : Exception
	{
		private WinEx win32Exception;

		/// <summary>
		/// Reads the last Win32 error when constructed, so it must be built straight after the
		/// failing native call.
		/// </summary>
		public RapidRedactException(string activityDescription) : this(activityDescription, Marshal.GetLastWin32Error()) { }

		public RapidRedactException(string activityDescription, int errorCode) : base(activityDescription)
		{
			this.win32Exception = new WinEx(errorCode);
		}

		public override string Message => $"{base.Message}\n{this.win32Exception.Message}";
	}
}

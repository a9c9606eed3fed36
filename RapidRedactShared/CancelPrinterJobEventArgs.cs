/*
 * Event data carrying the ID of the printer job to cancel.
 */
using System;

namespace RapidRedact
{
	public class CancelPrinterJobEventArgs : EventArgs
	{
		public readonly int JobID;

		public CancelPrinterJobEventArgs(int jobID)
		{
			JobID = jobID;
		}
	}
}

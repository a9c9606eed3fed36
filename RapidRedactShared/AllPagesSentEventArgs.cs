/*
 * Event data saying whether the document was complete once all pages were sent.
 */
using System;

namespace RapidRedact
{
	public class AllPagesSentEventArgs : EventArgs
	{
		public readonly bool DocumentComplete;

		public AllPagesSentEventArgs(bool documentComplete)
		{
			DocumentComplete = documentComplete;
		}
	}
}

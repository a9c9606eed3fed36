/*
 * Carries a warning's title and message from a worker to the UI handler. ToString appends both to
 * the base description, so logs show the warning text with the event.
 */
namespace RapidRedact.RedactPageWorkers
{
    /// <remarks>
    /// Event arguments for showing a warning message.
    /// </remarks>
    public class ShowWarningEventArgs : WorkerEventArgs
	{
		public readonly string Title;
		public readonly string Message;

		internal ShowWarningEventArgs(int generation, int pageNum, string title, string message)
			: base(generation, pageNum, @"Show warning")
		{
			Title = title;
			Message = message;
		}

		public override string ToString()
		{
			return string.Format("{0} \"{1} - {2}\"", base.ToString(), Title, Message);
		}
	}
}

/*
 * Progress arguments holding the total page count and a status message. The master sends "Indexing
 * Pages" as it starts page workers and an empty message when it finishes.
 */
namespace RapidRedact.RedactPageWorkers
{
    public class UpdateProgressEventArgs : WorkerEventArgs
	{
		private int pageCount;
		public readonly string Message;
		internal UpdateProgressEventArgs(int generation, int pageNum, int pageCount, string message)
			: base(generation, pageNum, @"Update Progress")
		{
			PageCount = pageCount;
			Message = message;
		}

		public int PageCount
		{
			get { return pageCount; }
			set { pageCount = value; }
		}

		public override string ToString()
		{
			return string.Format("{0} \"{1} - {2}\"", base.ToString(), PageCount, Message);
		}
	}
}

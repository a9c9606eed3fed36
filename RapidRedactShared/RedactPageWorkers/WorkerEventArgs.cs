/*
 * Base for all worker event args. The worker fixes generation and page number, and the UI handler
 * reports back by setting Busy, which asks for a resend, or CancelReason, which fails the call.
 * Succeeded is simply CancelReason being null, and ToString gives the description used in
 * SendEvent's logs.
 */
namespace RapidRedact.RedactPageWorkers
{
	using System.Diagnostics.CodeAnalysis;
	using System.Windows.Forms;
	using OCL_Trapeze;

    /// <remarks>
    /// Base class for all Page-Worker event args.
    /// </remarks>
    public abstract class WorkerEventArgs : System.EventArgs
	{
		public readonly int Generation;
		public readonly int PageNum;

		public bool Succeeded => CancelReason == null;

		public string CancelReason { get; set; }

		private readonly string _description;

		public bool Busy { get; set; }

		protected WorkerEventArgs(int generation, int pageNum, string description)
		{
			Generation = generation;
			PageNum = pageNum;
			Busy = false;
			_description = description;
		}

		public override string ToString()
		{
			return _description;
		}
	}
}

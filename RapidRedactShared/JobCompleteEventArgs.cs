using System;

namespace RapidRedact
{
	/// <summary>
	/// Represents detail provided with a job completion event
	/// </summary>
 /// <remarks>
 /// This is a <see cref="System.EventArgs">argument</see> class for delivering parameters to
 /// a <see cref="System.EventHandler">handler</see> method on an
 /// <see cref="System.EventArgs">event</see> for job completion.
 /// </remarks>
	public class JobCompleteEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Single constructor to encapsulate event parameters
		/// </summary>
		/// <param name="jobID">
		/// ID of the job that completed
		/// </param>
		/// <param name="result">
		/// Result of the job
		/// </param>
		public JobCompleteEventArgs(int jobID, JobResult result)
		{
			// Both values are readonly fields, so they can only be assigned here. A handler cannot
			// change the job ID or result it receives.
			this.JobID = jobID;
			this.Result = result;
		} 
		#endregion Constructors

		#region Public Fields
		/// <summary>
		/// ID of the job that completed
		/// </summary>
		public readonly int JobID;

		/// <summary>
		/// Result of the job
		/// </summary>
		public readonly JobResult Result;

		#endregion Public Fields
  }
}

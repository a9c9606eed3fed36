using System;

namespace RapidRedact
{
	/// <summary>
	/// Base event args for all job ID events, provides members for job ID 
	/// including a mechanism for the subscriber to return the job ID
	/// </summary>
 /// <remarks>
 /// This is a base <see cref="System.EventArgs">argument</see> class for delivering parameters to
 /// a <see cref="System.EventHandler">handler</see> method on an
 /// <see cref="System.EventArgs">event</see>.
 /// </remarks>
	public class GetJobIdEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Single constructor to encapsulate event parameters
		/// </summary>
		public GetJobIdEventArgs()
		{
		} 
		#endregion Constructors

		#region Public Methods
		/// <summary>
		/// Accessor for the job ID for this job
		/// </summary>
		public int JobID
		{
			get
			{
				return jobID;
			}
			// Subscribers set this so the code raising the event can read the job ID back
			// afterwards. It stays 0 if no subscriber assigns it.
			set
			{
				jobID = value;
			}
		}

		#endregion Public Methods
		#region Implementation
		/// <summary>
		/// Local storage for the JobID
		/// </summary>
		private int jobID = 0;

		#endregion Implementation
 }
}

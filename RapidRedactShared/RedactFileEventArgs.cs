using System;
using System.IO;

namespace RapidRedact
{
	/// <summary>
	/// Represents detail provided with a redact file event
	/// </summary>
 /// <remarks>
 /// This is a <see cref="System.EventArgs">argument</see> class for delivering parameters to
 /// a <see cref="System.EventHandler">handler</see> method on an
 /// <see cref="System.EventArgs">event</see> for file redaction requests.
 /// </remarks>
	public class RedactFileEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Single constructor to encapsulate event parameters
		/// </summary>
		public RedactFileEventArgs(DestTypes allowedDestinations, string sourceFilePath, bool useDefaultFolders, string password,
																bool forceOcr, bool thenDelete, string targetsFilePath)
		{
			// Arguments are stored without validation, so null paths or password pass through. A
			// null TargetsFilePath means redaction agents are used instead of a targets file.
			AllowedDestinations = allowedDestinations;
			SourceFilePath = sourceFilePath;
			UseDefaultFolders = useDefaultFolders;
			Password = password;
			ForceOcr = forceOcr;
			ThenDelete = thenDelete;
			TargetsFilePath = targetsFilePath;
		} 
		#endregion Constructors

		#region Public Fields
		/// <summary>
		/// Destination types allowed for this job
		/// </summary>
		public readonly DestTypes AllowedDestinations;

		/// <summary>
		/// Path to the source file for this job
		/// </summary>
		public readonly string SourceFilePath;

		/// <summary>
		/// Whether default folders should be used to store each file (no prompt)
		/// </summary>
		public readonly bool UseDefaultFolders;

		/// <summary>
		/// Password for source file, if needed
		/// </summary>
		public readonly string Password;

		/// <summary>
		/// Whether to ignore text that may already be present in the source file
		/// </summary>
		public readonly bool ForceOcr;

		/// <summary>
		/// Set to true to delete after redact. Used for OCL.net (RRDM Adapter)
		/// </summary>
		public readonly bool ThenDelete;

		/// <summary>
		/// Path to redaction targets file, or null to use redaction agents
		/// </summary>
		public readonly string TargetsFilePath;

		#endregion Public Fields

		#region Public Getters/Setters
		/// <summary>
		/// Accessor for the job ID for this job
		/// </summary>
		public int JobID
		{
			get
			{
				return jobID;
			}
			// Unlike the readonly fields, the job ID is not a constructor argument. It can be
			// filled in after construction and reads 0 until something assigns it.
			set
			{
				jobID = value;
			}
		}

		#endregion Public Getters/Setters

 // Member Variables
		private int jobID = 0;

	}
}

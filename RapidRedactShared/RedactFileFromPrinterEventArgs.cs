using System;
using System.IO;

namespace RapidRedact
{
	/// <summary>
	/// Represents detail provided with a redact file from printer event
	/// </summary>
 /// <remarks>
 /// This is a <see cref="System.EventArgs">argument</see> class for delivering parameters to
 /// a <see cref="System.EventHandler">handler</see> method on an
 /// <see cref="System.EventArgs">event</see> for file redaction requests.
 /// </remarks>
	public class RedactFileFromPrinterEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Single constructor to encapsulate event parameters
		/// </summary>
		public RedactFileFromPrinterEventArgs(DestTypes allowedDestinations, string sourceFilePath, bool useDefaultFolders,
																			string targetsFilePath, bool thenDelete)
		{
			// Unlike RedactFileEventArgs there is no password or OCR option. A null
			// TargetsFilePath means targets are extracted from the source file itself. Values are
			// stored unchecked.
			AllowedDestinations = allowedDestinations;
			SourceFilePath = sourceFilePath;
			UseDefaultFolders = useDefaultFolders;
			TargetsFilePath = targetsFilePath;
			ThenDelete = thenDelete;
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
		/// Path to redaction targets file, or null if targets are in the source file to be extracted
		/// </summary>
		public readonly string TargetsFilePath;

		/// <summary>
		/// Set to true to delete after redact. Used for OCL.net (RRDM Adapter)
		/// </summary>
		public readonly bool ThenDelete;
		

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
			// The job ID is the only member that can change after construction. It reads 0 until
			// something assigns it.
			set
			{
				jobID = value;
			}
		}

		#endregion Public Getters/Setters

		// Member variables
		private int jobID = 0;

	}
}

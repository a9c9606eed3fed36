using System;
using System.IO;

namespace RapidRedact
{
	/// <summary>
	/// Represents detail provided with a redact record from printer event
	/// </summary>
 /// <remarks>
 /// This is a <see cref="System.EventArgs">argument</see> class for delivering parameters to
 /// a <see cref="System.EventHandler">handler</see> method on an
 /// <see cref="System.EventArgs">event</see> for record redaction requests.
 /// </remarks>
	public class RedactRecordFromPrinterEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Single constructor to encapsulate event parameters
		/// </summary>
		/// <param name="allowedDestinations">Destination types allowed for this job</param>
		/// <param name="docOrigin">DOC # and first two characters of origin from ODISP record</param>
		/// <param name="filePath">Path to record in CAPID (ODISP09) format</param>
		/// <param name="thenDelete">Set to true to delete after redact. Used for OCL.net (RRDM Adapter)</param>
		public RedactRecordFromPrinterEventArgs(DestTypes allowedDestinations, string docOrigin, string filePath, bool thenDelete)
		{
			// This has the same shape as RedactRecordEventArgs. Values are stored unchecked, and
			// the readonly fields fix them for the life of this object.
			AllowedDestinations = allowedDestinations;
			DocOrigin = docOrigin;
			FilePath = filePath;
			ThenDelete = thenDelete;
		} 
		#endregion Constructors

		#region Public Fields
		/// <summary>
		/// Destination types allowed for this job
		/// </summary>
		public readonly DestTypes AllowedDestinations;

		/// <summary>
		/// DOC# and first two characters of origin from ODISP record
		/// </summary>
		public readonly string DocOrigin;

		/// <summary>
		/// Path to record in CAPID (ODISP09) format
		/// </summary>
		public readonly string FilePath;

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
			// The job ID is the only mutable member and is not a constructor argument. It stays 0
			// until something assigns it after the args are created.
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

using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;




using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using OCL_CommandLine;
using OCL_Persist;
using OCL_Logging;


namespace RapidRedact
{
	/// <summary>
	/// <see cref="System.MarshalByRefObject"/> for interprocess communication with Document Manager.
	/// </summary>
	/// <remarks>
	/// Document Manager installs an instance of this class as an interprocess communications hook
	/// accessible from the Access DLL and the other applications.
	/// </remarks>
	public class DocumentManagerProxy : IpcProxy
	{
		#region Events

		// Member variable defining delegate
		/// <summary>
		/// Event raised on IPC call to JobComplete()
		/// </summary>
		private static event JobCompleteHandler jobCompleteEvent;

		/// <summary>
		/// Event raised on IPC call to RedactFile()
		/// </summary>
		private static event RedactFileHandler redactFileEvent;

		/// <summary>
		/// Event raised on IPC call to RedactRecord()
		/// </summary>
		private static event RedactRecordHandler redactRecordEvent;
		
		/// <summary>
		/// Event raised on IPC call to RedactFileFromPrinter()
		/// </summary>
		private static event RedactFileFromPrinterHandler redactFileFromPrinterEvent;
		
		/// <summary>
		/// Event raised on IPC call to RedactRecordFromPrinter()
		/// </summary>
		private static event RedactRecordFromPrinterHandler redactRecordFromPrinterEvent;

		/// <summary>
		/// Event raised on IPC call to CancelPrinterJob()
		/// </summary>
		private static event CancelPrinterJobHandler cancelPrinterJobEvent;

		/// <summary>
		/// Event raised on IPC call to ShowHelp()
		/// </summary>
		private static event ShowHelpHandler showHelpEvent;

		/// <summary>
		/// Event raised on IPC call to ShutDown()
		/// </summary>
		private static event ShutDownHandler shutDownEvent;

		/// <summary>
		/// Event raised on IPC call to RedactProject()
		/// </summary>
		private static event RedactProjectHandler RedactProjectEvent;
		
		/// <summary>
		/// Register remoting services.
		/// </summary>
		/// <param name="jobCompleteHandler">Method to handle notification that a job has completed</param>
		/// <param name="redactFileHandler">Method to handle redact file requests</param>
		/// <param name="redactRecordHandler">Method to handle redact record requests</param>
		/// <param name="redactFileFromPrinterHandler">Method to handle redact file from printer requests</param>
		/// <param name="redactRecordFromPrinterHandler">Method to handle redact record from printer requests</param>
		/// <param name="cancelPrinterJobHandler">Method to handle cancel printer job requests</param>
		/// <param name="showHelpHandler">Method to handle display help requests</param>
		/// <param name="shutDownHandler">Method to handle shut down requests</param>
		/// <param name="redactProjectHandler">Method to handle redact Project requests</param>
		/// <exception cref="Exception">Failed to register</exception>
		public static void RegisterServer(JobCompleteHandler jobCompleteHandler, RedactFileHandler redactFileHandler,
																			RedactRecordHandler redactRecordHandler,
																			RedactFileFromPrinterHandler redactFileFromPrinterHandler,
																			RedactRecordFromPrinterHandler redactRecordFromPrinterHandler,
																			CancelPrinterJobHandler cancelPrinterJobHandler,
																			ShowHelpHandler showHelpHandler,
																			ShutDownHandler shutDownHandler,
																			RedactProjectHandler redactProjectHandler)
		{
			// Get port name
			string ipcPortName = GetPortName(Process.GetCurrentProcess().Id);

			// The server registers a type, not an instance. Handlers are therefore kept in static
			// events that any instance serving a call can raise.
			try
			{
				// Register event handlers
				jobCompleteEvent += jobCompleteHandler;
				// All handlers are attached before the service is registered, so no incoming
				// request finds its event still empty. Calling RegisterServer twice attaches every
				// handler twice. A null argument leaves its event empty, and requests for that
				// event are then refused or dropped.
				redactFileEvent += redactFileHandler;
				redactRecordEvent += redactRecordHandler;
				redactFileFromPrinterEvent += redactFileFromPrinterHandler;
				redactRecordFromPrinterEvent += redactRecordFromPrinterHandler;
				cancelPrinterJobEvent += cancelPrinterJobHandler;
				showHelpEvent += showHelpHandler;
				shutDownEvent += shutDownHandler;
				RedactProjectEvent += redactProjectHandler;

				// Register the current process' instance of this class as an IPC singleton. The IPC
				// port name is computed from the current process' ID and the service name is also
				// fixed (single service process), so there can only be one instance
				IpcProxy.RegisterSingletonServer(typeof(DocumentManagerProxy), ipcPortName, serviceName);
			}
			catch (Exception ex)
			{
				// Rethrow to provide extra detail
				throw new Exception(string.Format("Failed to register {0} service on port {1}", serviceName, ipcPortName), ex);
			}
			
			return;
		}
		#endregion EventDeclaration

		// Member variables
		internal static string serviceName = "DocumentManagement";
	
		#region Public Methods for use by Client Applications

		/// <summary>
		/// Apply the configured logging level
		/// </summary>
		static void CheckLoggingLevel()
		{
			// This is read at the start of every remote call, so a changed logging setting applies
			// from the next request without a restart.
			Log.Level = Settings.LoggingLevel;
		}

		#region Redact Methods Called by Access DLL

		/// <summary>
		/// Request redaction of a file and (optionally) delivery to one or more destinations
		/// </summary>
		/// <param name="allowDestinations">Destination types to allow (ignored if Save As is
		/// disallowed, E-mail is disallowed or MAPI is unavailable, or the batch configuration has
		/// been set up for CAPID logging and archival)</param>
		/// <param name="sourceFilePath">Path to source file</param>
		/// <param name="useDefaultFolders">Whether to store in default folders instead of prompting
		/// (only when Save As and Archive are allowed)</param>
		/// <param name="password">Password for source file, if required</param>
		/// <param name="forceOcr">Whether to ignore text that may already be present in source file</param>
		/// <param name="thenDelete">Set to true to delete after redact. Used for OCL.net (RRDM Adapter)</param>
		/// <param name="targetsFilePath">Path to file containing pre-created redaction targets. If null, will use existing Redaction Agents</param>
		/// <returns>Job ID assigned to this job</returns>
		/// <exception cref="Exception">No handler registered for event</exception>
		public int RedactFile(DestTypes allowDestinations, string sourceFilePath, bool useDefaultFolders, string password, bool forceOcr, bool thenDelete, string targetsFilePath)
		{
			CheckLoggingLevel();

			// Log the request
			string message = string.Format("Document Manager received request to redact file \"{0}\" to \"{1}\"", sourceFilePath, allowDestinations);
			if (useDefaultFolders)
			{
				message += ", using default folders";
			}
			if (password != null)
			{
				// Only the password's length is logged, never its text.
				message += string.Format(", {0}-character password", password.Length);
			}
			if (forceOcr)
			{
				message += ", forcing OCR";
			}
			if (thenDelete)
			{
				message += ", then delete";
			}

			// Should only be populated from Redaction Agent, not Client Agent
			if (targetsFilePath != null)
			{
				// Only the file name is logged, not the full path.
				message += string.Format(", redaction targets from {0}", Path.GetFileName(targetsFilePath));
			}

			Log.Verbose(message);

			// Check that we have a handler
			if (redactFileEvent == null)
			{
				// The exception travels back to the calling process, where
				// DocumentManagerInvocation logs it and rethrows.
				throw new Exception("Document Manager dropped request: no \"Redact file\" event");
			}

			// Call the handler
			RedactFileEventArgs e = new RedactFileEventArgs(allowDestinations, sourceFilePath, useDefaultFolders,
																							password, forceOcr, thenDelete, targetsFilePath);
			// Handlers run synchronously on the thread that received the remoting call, which is
			// not necessarily the UI thread. The caller gets whatever JobID the handler left in e;
			// with several handlers attached, the last assignment wins.
			redactFileEvent(this, e);

			// Log the fact that the request was handled
			message = string.Format("Document Manager handled \"Redact file\" request successfully, (job {0})", e.JobID);
			// The request is logged at Verbose and the success at Info.
			Log.Info(message);

			// Return the job ID assigned by the handler
			return e.JobID;
		}

		/// <summary>
		/// Request redaction of a record and delivery to one or two destinations
		/// </summary>
		/// <param name="allowDestinations">Destination types to allow (ignored if Save As is disabled)</param>
		/// <param name="docOrigin">DOC # and first two characters of origin from ODISP record</param>
		/// <param name="filePath">Path to record in CAPID (ODISP09) format</param>
		/// <param name="thenDelete">Set to true to delete after redact</param>
		/// <returns>Job ID assigned to this job</returns> 
		/// <exception cref="Exception">No handler registered for event</exception>
		public int RedactRecord(DestTypes allowDestinations, string docOrigin, string filePath, bool thenDelete)
		{
			CheckLoggingLevel();

			// Log the request
			string message = string.Format("Document Manager received request to redact record \"{0}\" to {1}", docOrigin, allowDestinations);
			if (thenDelete)
			{
				message += ", then delete";
			}
			Log.Verbose(message);

			// Check that we have a handler
			if (redactRecordEvent == null)
			{
				throw new Exception("Document Manager dropped request: no \"Redact record\" event");
			}

			// Call the handler
			RedactRecordEventArgs e = new RedactRecordEventArgs(allowDestinations, docOrigin, filePath, thenDelete);
			// Same contract as RedactFile: the handler must set e.JobID before returning.
			redactRecordEvent(this, e);

			// Log the fact that the request was handled
			message = string.Format("Document Manager handled \"Redact record\" request successfully, (job {0})", e.JobID);
			Log.Info(message);

			// Return the job ID assigned by the handler
			return e.JobID;
		}

		#endregion Redact Methods called by Access DLL

 
		#region Redact Methods called by Client Applications

		#region Redact File from Printer
		/// <summary>
		/// Request redaction of a spooled file and (optionally) delivery to one or more destinations
		/// </summary>
		/// <param name="allowDestinations">Destination types to allow (ignored if Save As is
		/// disallowed, E-mail is disallowed or MAPI is unavailable, or the batch configuration has
		/// been set up for CAPID logging and archival)</param>
		/// <param name="sourceFilePath">Path to source file</param>
		/// <param name="useDefaultFolders">Whether to store in default folders instead of prompting
		/// (only when Save As and Archive are allowed)</param>
		/// <param name="targetsFilePath">Path to redaction targets file, or null if redaction targets
		/// are included in the source file and should be extracted</param>
		/// <param name="thenDelete">Set to true to delete after redact. Used for OCL.net (RRDM Adapter)</param>
		/// <returns>Job ID assigned to this job</returns>
		/// <exception cref="Exception">No handler registered for event</exception>
		public int RedactFileFromPrinter(DestTypes allowDestinations, string sourceFilePath, bool useDefaultFolders, string targetsFilePath, bool thenDelete)
		{
			CheckLoggingLevel();

			// Log the request
			string message = string.Format("Document Manager received request to redact file \"{0}\" from printer to \"{1}\"", sourceFilePath, allowDestinations);
			if (useDefaultFolders)
			{
				message += ", using default folders";
			}
			if (thenDelete)
			{
				message += ", then delete";
			}
			Log.Verbose(message);

			// Check that we have a handler
			if (redactFileFromPrinterEvent == null)
			{
				throw new Exception("Document Manager dropped request: no \"Redact file from printer\" event");
			}

			// Call the handler
			RedactFileFromPrinterEventArgs e = new RedactFileFromPrinterEventArgs(allowDestinations, sourceFilePath, useDefaultFolders, targetsFilePath, thenDelete);
			// targetsFilePath may be null here, in which case the handler is expected to take the
			// targets from the source file.
			redactFileFromPrinterEvent(this, e);

			// Log the fact that the request was handled
			message = string.Format("Document Manager handled \"Redact file from printer\" request successfully, (job {0})", e.JobID);
			Log.Info(message);

			// Return the job ID assigned by the handler
			return e.JobID;
		}

		/// <summary>
		/// Request redaction of a record from printer and delivery to one or two destinations
		/// </summary>
		/// <param name="allowDestinations">Destination types to allow (ignored if Save As is disabled)</param>
		/// <param name="docOrigin">DOC # and first two characters of origin from ODISP record</param>
		/// <param name="filePath">Path to record in CAPID (ODISP09) format</param>
		/// <param name="thenDelete">Set to true to delete after redact</param>
		/// <returns>Job ID assigned to this job</returns>
		/// <exception cref="Exception">No handler registered for event</exception>
		public int RedactRecordFromPrinter(DestTypes allowDestinations, string docOrigin, string filePath, bool thenDelete)
		{
			CheckLoggingLevel();

			// Log the request
			Log.Verbose(string.Format("Document Manager received request to redact record \"{0}\" from printer to {1}", docOrigin, allowDestinations));

			// Check that we have a handler
			if (redactRecordFromPrinterEvent == null)
			{
				throw new Exception("Document manager dropped request: no \"Redact record from printer\" event");
			}

			// Call the handler
			RedactRecordFromPrinterEventArgs e = new RedactRecordFromPrinterEventArgs(allowDestinations, docOrigin, filePath, thenDelete);
			redactRecordFromPrinterEvent(this, e);

			// Log the fact that the request was handled
			Log.Info(string.Format("Document Manager handled \"Redact record from printer\" request successfully, (job {0})", e.JobID));

			// Return the job ID assigned by the handler
			return e.JobID;
		}

		#endregion Redact from Printer

		/// <summary>
		/// Request cancellation of a spooled job that hasn't yet been processed
		/// </summary>
		/// <param name="jobID">Job ID returned by <see cref="RedactFileFromPrinter"/> or
		/// <see cref="RedactRecordFromPrinter"/></param>
		/// <exception cref="Exception">No handler registered for event</exception>
		public void CancelPrinterJob(int jobID)
		{
			CheckLoggingLevel();

			Log.Verbose(string.Format("Document Manager received request to cancel \"from printer\" job {0}", jobID));

			// Check that we have a handler
			if (cancelPrinterJobEvent == null)
			{
				// A missing handler is an error here and reaches the caller, unlike JobComplete.
				throw new Exception("Document manager dropped request: no \"Cancel from printer job\" event");
			}

			// Call the handler
			CancelPrinterJobEventArgs e = new CancelPrinterJobEventArgs(jobID);
			// The job ID is passed through unchecked; deciding what to do with unknown or already
			// processed jobs is left to the handler.
			cancelPrinterJobEvent(this, e);

			// Log the fact that the request was handled
			Log.Info("Document Manager handled request to cancel \"from printer\" job successfully");

			return;
		}

		/// <summary>
		/// Request redaction of a Redaction Project
		/// </summary>
		/// <param name="sourceType">The type of source data</param>
		/// <param name="sourceData">Depending on the source type this will be a project file path or project file payload (serialized XML).</param>
		public void RedactProject(ProjectSourceType sourceType, string sourceData)
		{
			CheckLoggingLevel();

			// Log the request
			string message = string.Format("Document Manager received Redact Project request \"{0}\" ({1})", sourceData, sourceType);
			// sourceData is logged in full, which for a payload source means the whole serialized
			// project.
			Log.Verbose(message);

			// Check that we have a handler
			if (RedactProjectEvent == null)
			{
				throw new Exception("Document Manager dropped request: no \"Redact Project\" event");
			}

			// Call the handler
			RedactProjectEventArgs e = new RedactProjectEventArgs(sourceType, sourceData);
			// Unlike the file and record requests, this returns no job ID to the caller.
			RedactProjectEvent(this, e);

			// Log the fact that the request was handled
			message = string.Format("Document Manager handled \"Redact Project\" request successfully");
			Log.Info(message);

			return;
		}

		#endregion Redact Methods called by Client Applications

 
		#region Other Methods Called by Client Applications
 
		/// <summary>
		/// Notify Document Manager that a job completed
		/// </summary>
		/// <param name="jobID">Job ID previously obtained from <see cref="RedactRecord"/> or
		/// <see cref="RedactFile"/></param>
		/// <param name="result">Result of the job</param>
		public void JobComplete(int jobID, JobResult result)
		{
			CheckLoggingLevel();

			Log.Verbose(string.Format("Document Manager received notification that job {0} completed with result \"{1}\"", jobID, result));

			// Check that we have a handler
			if (jobCompleteEvent == null)
			{
				// A missing handler only logs a warning, so reporting completion never throws back
				// to the caller. ShowHelp and ShutDown do the same.
				Log.Warning("Document Manager dropped request: no \"Job complete\" event");
			}
			else
			{
				// Call the handler
				JobCompleteEventArgs e = new JobCompleteEventArgs(jobID, result);
				jobCompleteEvent(this, e);

				// Log the fact that the notification was handled
				Log.Verbose("Document Manager handled \"Job complete\" successfully");
			}

			return;
		}

		/// <summary>
		/// Web browser -- Help, About
		/// </summary>
		public void ShowHelp()
		{
			CheckLoggingLevel();

			// Drop the request if there's no event handler
			if (showHelpEvent == null)
			{
				Log.Warning("Document Manager dropped request to display help");
			}
			else
			{
				// Handle the event
				showHelpEvent(this, new EventArgs());
				Log.Verbose("Document Manager handled request to display help");
			}
			
			return;
		}

		/// <summary>
		/// Shut down requests from the Redaction Agent should be asynchronous
		/// so the agent doesn't receive an error of a server no longer
		/// being available.  Other requests (from RemoteApp, the Client Agent
		/// or RRPeek) should all be synchronous so that the Client processes will
		/// shut down.
		/// </summary>
		public void ShutDown()
		{
			CheckLoggingLevel();

			// Drop the request if there's no event handler
			if (shutDownEvent == null)
			{
				Log.Warning("Document Manager dropped request to shut down");
			}
			else
			{
				// Handle the event
				shutDownEvent(this, new ShutDownEventArgs(false));
				Log.Verbose("Document Manager handled request to shut down");
			}

			return;
		}

		/// <summary>
		/// Do nothing, just return successfully. This is
		/// used when the RRDM Service or the Remote App wants to 
		/// show a message and the the user reboots before clicking OK.
		/// Since the reboot is allowed, the Product must be configured
		/// to still show the message. RRDM will always show the message on 
		/// startup. So, instead of shutting down, the RRDM Adapter calls
		/// the RemoteApp to allow it to display its adviser to the user.
		/// The RRDM Adapter uses other RRDM Property, not Remote App. This
		/// method allows the RRDM Adapter to communicate with the Remote App
		/// without the Remote App doing anything (besides potentially start)
		/// </summary>
		public void DoNothing()
		{
			// Clients call this repeatedly to probe whether the server answers, so it must do
			// nothing beyond logging.
			CheckLoggingLevel();
			Log.Verbose("Document Manager handled do-nothing notification");
		}
			#endregion Other Methods Called by Client Applications

		#endregion Public Methods for use by client applications

		#region Implementation
		
		/// <summary>
		/// Get the IPC port name for a specified process ID
		/// </summary>
		/// <param name="processID">Process ID</param>
		/// <returns>IPC port name</returns>
		/// <remarks>
		/// For a given machine, process IDs are unique.  Combining the process ID with the process name
		/// and the machine name guarantees uniqueness across the network, if required.  In this case
		/// it is not required so just the process ID part is added to the name to disambiguate from
		/// other processes.
		/// </remarks>
		internal static string GetPortName(int processID)
		{
			// Client and server both build the name here from the Document Manager's process ID;
			// process 4120 gives "RR_Document_Manager_4120". A format change must keep both sides
			// calling this method.
			return string.Format("RR_Document_Manager_{0}", processID);
		}
		#endregion Implementation
	}
}

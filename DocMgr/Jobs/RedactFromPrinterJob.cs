using System;
using System.IO;
using System.Text;
using RapidRedact;
using OCL_Logging;
using OCL_Persist;

namespace DocMgr.Jobs
{
    /// <summary>
    /// A redaction job fed by a print run. It is either queued ahead of printing as the single
    /// pending job, or built on demand when a print arrives that no pending job matches. Either
    /// way, it must get a printer job id through GetNewJob before Start can run.
    /// </summary>
    class RedactFromPrinterJob : DocMgrJob
    {
        /// <summary>
        /// Sentinel meaning no printer job id has been assigned yet. Start refuses to run while it
        /// holds, and ToString reports "nothing from printer yet".
        /// </summary>
        private const int ObviouslyBadPrinterJobId = -99;

        /// <summary>
        /// The only pending-job slot. Every read and write goes through PendingJobLock, and adding
        /// a new pending job overwrites whatever is there.
        /// </summary>
        private static RedactFromPrinterJob _pendingJob;

        private readonly string _docOrigin;
        private readonly string _sourceFilePath;
        private readonly string _targetsFilePath;
        private readonly bool _thenDelete;
        private readonly bool _useDefaultFolders;

        private static readonly object PendingJobLock = new object();
        /// <summary>
        /// Starts at 1 because NextPageNum hands out the current value before incrementing it.
        /// After three reads it is 4 and PageCount reports 3.
        /// </summary>
        private int _nextPageNum = 1;
        private int _printerJobId = ObviouslyBadPrinterJobId;

        /// <summary>
        /// Builds a pending job before any print arrives. ProcessId and DeviceContextHandle hold
        /// placeholder values until GetJob copies in the real ones from the print start.
        /// </summary>
        private RedactFromPrinterJob(DestTypes allowDestinations, string docOrigin, string sourceFilePath, 
                                     bool useDefaultFolders, string targetsFilePath, bool thenDelete, 
                                     Notifier notifier, DocMgrCommandLine cmd)
            : base(allowDestinations, GetBaseName(sourceFilePath), notifier, cmd)
        {
            _docOrigin = docOrigin;
            _sourceFilePath = sourceFilePath;
            _useDefaultFolders = useDefaultFolders;
            _targetsFilePath = targetsFilePath;

            _thenDelete = thenDelete;
            ProcessId = -1;
            DeviceContextHandle = 0;
        }

        /// <summary>
        /// Builds a job for a print that matched no pending job, with a fixed set of destinations.
        /// With no source file and _thenDelete false, Start adds no /file option and Complete or
        /// Abort delete nothing.
        /// </summary>
        private RedactFromPrinterJob(string sourceFileName, int processId, int hDeviceContext, 
                                     Notifier notifier, DocMgrCommandLine cmd)
            : base(DestTypes.Logging | DestTypes.Email | DestTypes.File | DestTypes.Him, GetBaseName(sourceFileName), notifier, cmd)
        {
            _sourceFilePath = null;
            ProcessId = processId;
            DeviceContextHandle = hDeviceContext;

            _docOrigin = null;
            _useDefaultFolders = false;
            _targetsFilePath = null;
            _thenDelete = false;
        }

        /// <summary>
        /// Falls back to "Unknown" when Path throws on the given path, so the base constructor
        /// always receives the string this method returns.
        /// </summary>
        private static string GetBaseName(string filePath)
        {
            try
            {
                return Path.GetFileNameWithoutExtension(filePath);
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }


        public int PrinterJobId
        {
            get { return _printerJobId; }
        }

        /// <summary>
        /// Reading this property has a side effect: each read returns the next page number and
        /// advances the counter.
        /// </summary>
        public int NextPageNum
        {
            get { return _nextPageNum++; }
        }

        public int PageCount
        {
            get { return _nextPageNum - 1; }
        }

        public bool PerformOcr { get; private set; }

        public Watermark Watermark { get; private set; }

        internal int ProcessId { get; set; }
        internal int DeviceContextHandle { get; set; }


        /// <summary>
        /// Entry point for a printer start message. It reuses a matching pending job or creates a
        /// new one, then stamps in the printer job id that Start checks for.
        /// </summary>
        public static RedactFromPrinterJob GetNewJob(string applicationPath,
                                                     string printJobName,
                                                     int processId, int hDeviceContext,
                                                     Notifier notifier, int printerJobId,
                                                     DocMgrCommandLine cmd)
        {
            Log.Verbose(string.Format("Getting job for Start message for printing from process {0}", processId));
            var job = GetJob(applicationPath, printJobName, processId, hDeviceContext, notifier, cmd);
            job._printerJobId = printerJobId;
            Log.Info(string.Format("Got job {0} successfully", job));
            return job;
        }

        /// <summary>
        /// Overload for callers with no document origin.
        /// </summary>
        public static int AddPendingJob(DestTypes allowDestinations, string documentFilePath, bool useDefaultFolders, string targetsFilePath, 
                                        bool thenDelete, Notifier notifier, DocMgrCommandLine cmd)
        {
            return AddPendingJob(allowDestinations, null, documentFilePath, useDefaultFolders, targetsFilePath, 
                                 thenDelete, notifier, cmd);
        }


        /// <summary>
        /// Overload for callers that use neither default folders nor a targets file.
        /// </summary>
        public static int AddPendingJob(DestTypes allowDestinations, string docOrigin, string documentFilePath, 
                                        bool thenDelete, Notifier notifier, DocMgrCommandLine cmd)
        {
            return AddPendingJob(allowDestinations, docOrigin, documentFilePath, false, null, 
                                 thenDelete, notifier, cmd);
        }

        public static void CancelPendingJob(int jobId)
        {
            Log.Verbose(string.Format("Cancelling pending job #{0}", jobId));
            if (RemovePendingJobOk(jobId))
                Log.Info("Cancelled pending job successfully");
        }

        /// <summary>
        /// Replaces any existing pending job, logging a warning if one is being discarded. It
        /// returns the new job's id, which callers pass to CancelPendingJob.
        /// </summary>
        private static int AddPendingJob(DestTypes allowDestinations, string docOrigin, string documentFilePath, 
                                         bool useDefaultFolders, string targetsFilePath,
                                         bool thenDelete, Notifier notifier, DocMgrCommandLine cmd)
        {
            lock (PendingJobLock)
            {
                if (_pendingJob != null)
                {
                    Log.Warning(string.Format("Discarding pending {0}, replacing with a new pending job", _pendingJob));
                }
                _pendingJob = new RedactFromPrinterJob(allowDestinations, docOrigin, documentFilePath, 
                                                       useDefaultFolders, targetsFilePath, thenDelete, notifier, cmd);
                Log.Info(string.Format("Added pending {0}", _pendingJob));
                return _pendingJob.JobId;
            }
        }

        /// <summary>
        /// Clears the slot only when the pending job's id equals jobId. An empty slot or a
        /// different id leaves it untouched and returns false.
        /// </summary>
        private static bool RemovePendingJobOk(int jobId)
        {
            lock (PendingJobLock)
            {
                if (_pendingJob == null)
                {
                    Log.Warning("Failed to remove pending job: no jobs pending");
                    return false;
                }
                if (_pendingJob.JobId != jobId)
                {
                    Log.Warning("Failed to remove pending job: no jobs match");
                    return false;
                }
                _pendingJob = null;
                return true;
            }
        }

        /// <summary>
        /// A matched pending job is taken out of the slot and given the process and device-context
        /// values from the print. With no match, a fresh job is named from the application and
        /// print job name.
        /// </summary>
        private static RedactFromPrinterJob GetJob(string applicationPath, string printJobName, 
                                                   int processId, int hDeviceContext, 
                                                   Notifier notifier, DocMgrCommandLine cmd)
        {
            // Matching and removal each take the lock separately. The matched job is returned
            // whatever RemovePendingJobOk reports.
            var job = GetMatchingPendingJob(applicationPath, printJobName);
            if (job == null)
            {
                return new RedactFromPrinterJob(GetSourceFileName(applicationPath, printJobName), processId, hDeviceContext, 
                                                notifier, cmd);
            }
            Log.Verbose(string.Format("Retrieving pending job {0}", job));
            if (RemovePendingJobOk(job.JobId))
                Log.Info("Retrieved job successfully, pending no more.");
            job.ProcessId = processId;
            job.DeviceContextHandle = hDeviceContext;
            return job;
        }

        private static RedactFromPrinterJob GetMatchingPendingJob(string applicationPath, string printJobName)
        {
            lock (PendingJobLock)
            {
                if (_pendingJob == null)
                {
                    return null;
                }
                return _pendingJob.IsMatchForPrintJob(printJobName, applicationPath) ? _pendingJob : null;
            }
        }

        /// <summary>
        /// A null or whitespace-only result is replaced by "From printer", so the new job always
        /// has a non-blank name to derive its base name from.
        /// </summary>
        private static string GetSourceFileName(string applicationPath, string printJobName)
        {
            string name = GetSource(Path.GetFileName(applicationPath), printJobName);
            if (name == null || name.Trim().Length == 0)
            {
                name = "From printer";
            }
            return name;
        }

        /// <summary>
        /// Strips application-specific decoration from the print job name. For example, "notes.txt
        /// - Notepad" becomes "notes.txt" and "Microsoft Word - Plan.docx" becomes "Plan.docx".
        /// Outlook names bypass FileHelper.GetValidFileName.
        /// </summary>
        private static string GetSource(string applicationFileName, string printJobName)
        {
            switch (applicationFileName.ToLower())
            {
                case "notepad.exe":
                    return RemoveSuffix(printJobName, " - Notepad");

                case "winword.exe":
                    return RemovePrefix(printJobName, "Microsoft Word - ");

                case "powerpnt.exe":
                    return RemovePrefix(printJobName, "Microsoft PowerPoint - ");

                case "outlook.exe":
                    return GetOutlookSourceFilePath(printJobName);

                case "excel.exe":
                case "explorer.exe":
                    return FileHelper.GetValidFileName(printJobName);

                default:
                    return FileHelper.GetValidFileName(printJobName);
            }
        }

        /// <summary>
        /// Comparison ignores case under the current culture. A name without the suffix comes back
        /// unchanged.
        /// </summary>
        private static string RemoveSuffix(string name, string suffix)
        {
            if (!name.EndsWith(suffix, StringComparison.CurrentCultureIgnoreCase))
            {
                return name;
            }
            return name.Substring(0, name.Length - suffix.Length);
        }

        /// <summary>
        /// Same rules as RemoveSuffix, applied to the start of the name.
        /// </summary>
        private static string RemovePrefix(string name, string prefix)
        {
            if (!name.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
            {
                return name;
            }
            return name.Substring(prefix.Length);
        }

        /// <summary>
        /// Outlook's two generic print-style titles become "Outlook email". Any other title is
        /// returned exactly as given, original casing included.
        /// </summary>
        private static string GetOutlookSourceFilePath(string printJobName)
        {
            var name = printJobName.ToLower();
            if (name == "microsoft outlook - memo style" || name == "microsoft outlook - table style")
            {
                return "Outlook email";
            }
            return printJobName;
        }


        public override void Start()
        {
            Log.Level = RapidRedact.Settings.LoggingLevel;
            // Guards against starting a job that never went through GetNewJob.
            if (_printerJobId == ObviouslyBadPrinterJobId)
            {
                throw new InvalidOperationException(
                    "Failed to start \"Redact from printer\" job: printer job ID not set");
            }

            // OCR is on only when the OCR feature is licensed and the configured level is
            // OverrideAccuracy.
            PerformOcr = Feature.OCR.Licensed &&
                         (Settings.OcrLevel == Settings.OcrLevels.OverrideAccuracy);
            Watermark = Settings.Watermark;

            // Builds the review tool's argument string: job id, destinations and base file name
            // come first. Each optional switch is added only when its field is set, so a
            // printer-created job gets none of /file, /defaultfolders, /targetsfile or /origin.
            var parms = new StringBuilder();
            parms.AppendFormat("{0} /destinations \"{1}\" /printer /basefilename \"{2}\" /licencemessages", JobId, AllowDestinations, BaseFileName);
            if (_sourceFilePath != null)
            {
                parms.AppendFormat(" /file \"{0}\"", _sourceFilePath);
            }
            if (_useDefaultFolders)
            {
                parms.Append(" /defaultfolders");
            }

            if (_targetsFilePath != null)
            {
                parms.AppendFormat(" /targetsfile \"{0}\"", _targetsFilePath);
            }
            if (_docOrigin != null)
            {
                parms.AppendFormat(" /origin \"{0}\"", _docOrigin);
            }

            // The tool is created with the current Notifier before Notifier is replaced by an
            // InterProcessNotifier wrapping that tool. Reversing these two lines would hand the
            // tool its own wrapper.
            Tool = new RapidRedact.Processes.ReviewToolInvocation(parms.ToString(), Notifier);
            Notifier = new InterProcessNotifier(Tool);
        }

        /// <summary>
        /// Marks the job as sent and shows progress. When the job was queued with thenDelete, it
        /// also deletes the source file.
        /// </summary>
        public void Complete()
        {
            Sent = true;
            ShowProgress(Sent);
            if (_thenDelete)
                FileHelper.DeleteFile(_sourceFilePath);
        }

        /// <summary>
        /// Mirrors Complete but reports not sent. The source file is still deleted when thenDelete
        /// was set, so it goes whether the job succeeds or is aborted.
        /// </summary>
        public void Abort()
        {
            Sent = false;
            ShowProgress(Sent);
            if (_thenDelete)
                FileHelper.DeleteFile(_sourceFilePath);
        }

        /// <summary>
        /// Used in log messages. The wording shows whether a printer job id has been assigned yet.
        /// </summary>
        public override string ToString()
        {
            if (_printerJobId == ObviouslyBadPrinterJobId)
            {
                return string.Format(@"redact-from-printer job #{0} (nothing from printer yet) for ""{1}""", JobId, BaseFileName);
            }
            return string.Format(@"redact-from-printer job #{0} (printer job #{2}) for ""{1}""", JobId, BaseFileName, _printerJobId);
        }

        /// <summary>
        /// Wraps the three-argument match check so that every verdict is logged with the
        /// application's file name.
        /// </summary>
        private bool IsMatchForPrintJob(string printJobName, string appFilePath)
        {
            var appFileName = Path.GetFileName(appFilePath);

            var matches = IsMatchForPrintJob(printJobName, appFilePath, appFileName);

            string verdict = matches ? "matches" : "does not match";

            Log.Info(string.Format(@"Printer job ""{0}"" from app ""{1}"" {2} pending job.", printJobName, appFileName, verdict));
            return matches;
        }

        private bool IsMatchForPrintJob(string printJobName, string appFilePath, string appFileName)
        {
            // A print with no job name matches any pending job.
            if (printJobName == null)
            {
                return true;
            }

            // Office applications match when the print job name contains the pending job's
            // BaseFileName. The check is case-sensitive, so BaseFileName "Plan" matches "Microsoft
            // Word - Plan.docx" but not "plan.docx". Outlook and Explorer prints always match.
            switch (appFileName.ToLower())
            {
                case "notepad.exe":
                case "winword.exe":
                case "powerpnt.exe":
                case "excel.exe":
                    return printJobName.Contains(BaseFileName);

                case "outlook.exe":
                    return true;

                case "explorer.exe":
                    return true;

                default:
                    // For other applications, the source name is derived as GetSourceFileName
                    // would for a new job, its extension is dropped, and a case-insensitive
                    // containment test is applied against the print job name.
                    var sourceFileName = Path.GetFileNameWithoutExtension(GetSourceFileName(appFilePath, printJobName));
                    return printJobName.ToLower().Contains(sourceFileName.ToLower());
            }
        }
    }
}

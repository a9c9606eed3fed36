/*
 * Base class for document-manager jobs, each keyed by an integer id in one static registry that
 * every constructor adds to and the disposing path removes from. New jobs get ids from
 * GetNewJobId, which first scans running review tool invocations and registers a DiscoveredJob for
 * each unknown id, so the counter moves past ids already in use. Constructors given an explicit id
 * also push the counter past it. MarkAsCompleted flags a job and disposes it if it has already
 * been sent, which disposes its temp-file helper and drops it from the registry.
 */
namespace DocMgr.Jobs
{
    using System;
    using System.Collections.Generic;
    using OCL_Logging;
    using OCL_Persist;
    using RapidRedact;
    using RapidRedact.Processes;

    internal abstract class DocMgrJob : IDisposable
    {
        /// <summary>
        /// Live jobs by id; Dictionary.Add in the private constructor throws ArgumentException if
        /// an id is registered twice.
        /// </summary>
        protected static Dictionary<int, DocMgrJob> JobsByJobId = new Dictionary<int, DocMgrJob>();
        /// <summary>
        /// Next id handed out by GetNewJobId; registering an explicit id of 7 while this is 3
        /// raises it to 8.
        /// </summary>
        private  static int _nextJobId = 1;

        private readonly string _progressTitle;
        private bool _disposed;

        protected DestTypes AllowDestinations;
        protected string BaseFileName;
        protected DocMgrCommandLine Cmd;
        protected bool Completed;
        protected int JobId;
        protected Notifier Notifier;
        protected bool Sent;
        protected TempFileHelper TempFileHelper;
        protected ReviewToolInvocation Tool;

        /// <summary>
        /// Wraps a job attached to an existing review tool; Completed starts as whether that tool
        /// has already stopped running.
        /// </summary>
        protected DocMgrJob(int jobId, ReviewToolInvocation tool, DocMgrCommandLine cmd) : this(
            jobId,
            DestTypes.None,
            "Unknown",
            null,
            cmd)
        {
            Tool = tool;
            Completed = !tool.IsRunning;

            if (_nextJobId <= jobId)
            {
                _nextJobId = jobId + 1;
            }
        }

        /// <summary>
        /// Job with no tool attached, so it starts incomplete and IsActive stays false for it.
        /// </summary>
        protected DocMgrJob(int jobId, DocMgrCommandLine cmd) : this(
            jobId,
            DestTypes.None,
            "Unknown",
            null,
            cmd)
        {
            Tool = null;
            Completed = false;

            if (_nextJobId <= jobId)
            {
                _nextJobId = jobId + 1;
            }
        }

        /// <summary>
        /// Constructor for brand-new jobs: the id comes from GetNewJobId after a refresh, and the
        /// progress title becomes the truncated base file name.
        /// </summary>
        protected DocMgrJob(DestTypes allowDestinations, string baseFileName, Notifier notifier, DocMgrCommandLine cmd) :
            this(GetNewJobId(notifier), allowDestinations, baseFileName, notifier, cmd)
        {
            _progressTitle = GetProgressTitle(BaseFileName);
        }

        private DocMgrJob(
            int jobId,
            DestTypes allowDestinations,
            string baseFileName,
            Notifier notifier,
            DocMgrCommandLine cmd)
        {
            // Null, empty or whitespace-only names become "Unnamed" before they scope the temp
            // files and title.
            if ((baseFileName == null) || (baseFileName.Trim().Length == 0))
            {
                baseFileName = "Unnamed";
            }

            JobId = jobId;
            AllowDestinations = allowDestinations;
            BaseFileName = baseFileName;
            Notifier = notifier;
            Cmd = cmd;
            TempFileHelper = new RapidRedactTempFileHelper("DocMgr\\" + BaseFileName);
            // Default title; the new-job constructor overwrites it after this body runs.
            _progressTitle = "Progress";

            // Registration comes last, after every field is set.
            JobsByJobId.Add(JobId, this);
        }

        public int Id { get { return JobId; } }

        public ReviewToolInvocation ToolInvocation { get { return Tool; } }
        /// <summary>
        /// Jobs without a tool, such as a DiscoveredJob built from an id alone, never count as
        /// active.
        /// </summary>
        public bool IsActive { get { return Tool != null && Tool.IsRunning; } }

        public abstract void Start();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Completion can arrive for an id this process never registered; failures are logged, not
        /// rethrown.
        /// </summary>
        public static void MarkAsCompleted(int jobId)
        {
            try
            {
                // An unknown id gets a DiscoveredJob, which registers itself already sent, so it
                // is disposed below at once; what remains is the id counter advanced past jobId.
                var job = JobsByJobId.ContainsKey(jobId) ? JobsByJobId[jobId] : new DiscoveredJob(jobId);

                job.Completed = true;
                // Unsent jobs stay registered after completing until they are disposed elsewhere.
                if (job.Sent)
                {
                    job.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to mark job {jobId} as completed");
            }
        }

        public static int GetActiveJobCount()
        {
            var count = 0;
            foreach (var job in JobsByJobId.Values)
            {
                if (job.IsActive)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Refreshes from running tools first, then returns a copy so callers can enumerate while
        /// jobs are disposed and removed.
        /// </summary>
        internal static List<DocMgrJob> GetAll(Notifier notifier)
        {
            RefreshJobs(notifier);
            return new List<DocMgrJob>(JobsByJobId.Values);
        }

        public string CreateTempFile(int pageNum)
        {
            return TempFileHelper.CreateFile($"Page {pageNum}");
        }

        ~DocMgrJob()
        {
            Dispose(false);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls no-ops; only the disposing path touches the
        /// temp-file helper and the registry, the finalizer path just sets the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                TempFileHelper.Dispose();
                JobsByJobId.Remove(JobId);
            }

            _disposed = true;
        }

        protected void ShowProgress(bool documentIsComplete)
        {
            // Nothing is shown for a complete document.
            if (!documentIsComplete)
            {
                Notifier.ShowMessage(_progressTitle, "Document incomplete");
            }
        }

        /// <summary>
        /// Names up to 20 characters pass unchanged; a 25-character name keeps its first 17
        /// characters plus "...", giving exactly 20.
        /// </summary>
        private static string GetProgressTitle(string fullTitle)
        {
            return fullTitle.Length <= 20 ? fullTitle : fullTitle.Substring(0, 20 - "...".Length) + "...";
        }

        private static void RefreshJobs(Notifier notifier)
        {
            foreach (var tool in ReviewToolInvocation.GetAll(notifier))
            {
                EnsureJobExistsForTool(tool);
            }
        }

        private static void EnsureJobExistsForTool(ReviewToolInvocation tool)
        {
            // Tools that do not respond are skipped and logged rather than queried for a job id.
            if (!tool.IsResponding)
            {
                Log.Info($"No job for non-responsive tool {tool}. Is this a VisualStudio .vshost process?");
                return;
            }

            try
            {
                var jobId = tool.GetJobId();
                if (JobsByJobId.ContainsKey(jobId))
                {
                    return;
                }

                // The result is not kept because the base constructor adds the job to JobsByJobId.
                new DiscoveredJob(jobId, tool);
            }
            catch (InvalidOperationException e)
            {
                Log.Warning($"Failed to ensure job exists: \"{e.Message}\" for tool \"{tool}\"");
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                Log.Info($"No job for non-responsive tool {tool}. Lost Comms, tool probably closing down.");
            }
        }

        /// <summary>
        /// Refreshing first lets discovered ids raise the counter before allocation; post-increment
        /// returns the current value, so 5 is returned and 6 is left for the next job.
        /// </summary>
        private static int GetNewJobId(Notifier notifier)
        {
            RefreshJobs(notifier);
            return _nextJobId++;
        }
    }
}

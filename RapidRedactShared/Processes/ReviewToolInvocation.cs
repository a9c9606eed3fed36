/*
 * Wraps a running review tool process and talks to it over .NET Remoting through a ReviewToolProxy
 * at an IPC address derived from the process ID. One constructor launches a new tool and waits for
 * its proxy to answer; the other attaches to a process found by GetAll. A static map from process
 * ID to invocation makes GetAll return the same object for a process on every call and evicts
 * processes that have exited. Each remote call first waits briefly for the proxy to respond. Most
 * failures are logged or shown through the notifier rather than thrown; AddPageFile and GetJobId
 * rethrow some of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using OCL_Logging;

namespace RapidRedact.Processes
{
    /// <summary>
    /// Launches or shows an existing instance of the Review Tool.
    /// </summary>
    public class ReviewToolInvocation : Invocation 
    {    
        private const string ProcessName = "ScanReviewTool";
        private const string ExeName = ProcessName + ".exe";
        /// <summary>
        /// Used as the wait limit for every remote call after startup.
        /// </summary>
        private const double MaxWaitTime = 5; // seconds

        private static readonly string AppPath = Path.Combine(ProgramDirectoryPath, ExeName);
        private readonly ReviewToolProxy _proxy;
        /// <summary>
        /// Shared by GetAll and AddInvocation, so an invocation and its proxy are reused for as
        /// long as its process runs.
        /// </summary>
        private static readonly Dictionary<int, ReviewToolInvocation> InvocationsByProcessId = new Dictionary<int, ReviewToolInvocation>();

        /// <summary>
        /// Each matching process in the current session is either evicted and disposed if it has
        /// exited, reused from the map, or wrapped in a new invocation. The private constructor can
        /// throw, which would end this call.
        /// </summary>
        public static List<ReviewToolInvocation> GetAll(Notifier notifier)
        {
            List < ReviewToolInvocation > invocations = new List<ReviewToolInvocation>();
            foreach (Process process in ProcessLauncher.GetProcessesByName(ProcessName))
            {
                if (process.HasExited)
                {
                    if (InvocationsByProcessId.ContainsKey(process.Id)) InvocationsByProcessId.Remove(process.Id);
                    process.Dispose();
                    continue;
                }
                ReviewToolInvocation invocation;
                if (InvocationsByProcessId.ContainsKey(process.Id))
                {
                    invocation = InvocationsByProcessId[process.Id];
                    // The newly fetched Process object is a duplicate handle, so it is disposed
                    // and the cached invocation's own Process is kept.
                    process.Dispose(); // the invocation keeps the one it was made with
                }
                else
                {
                    invocation = new ReviewToolInvocation(process, notifier);
                    InvocationsByProcessId.Add(process.Id, invocation);
                }
                invocations.Add(invocation);
            }

            return invocations;
        }

        public static void BroadcastShutDown(bool force, Notifier notifier)
        {
            foreach (ReviewToolInvocation reviewTool in GetAll(notifier))
            {
                // Skips invocations whose process exited after GetAll checked it.
                if (reviewTool.process != null && !reviewTool.process.HasExited) reviewTool.ShutDown(force);
            }
        }

        private ReviewToolInvocation(Process process, Notifier notifier): base(process, notifier)
        {
            try
            {
                // Activator.GetObject only builds a transparent proxy and does not contact the
                // tool, so an unreachable tool surfaces on the first remote call instead.
                _proxy = (ReviewToolProxy) Activator.GetObject(
                            typeof(ReviewToolProxy),
                            GetIpcServerUrl(ReviewToolProxy.GetPortName(process.Id), ReviewToolProxy.serviceName));
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to connect to existing Review Tool process {process.Id}");
                throw;
            }
        }

        /// <summary>
        /// Start loading an instance of the Review Tool running the indicated document
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public ReviewToolInvocation(string args, Notifier notifier) : base(notifier)
        {
            // A license is required before anything is launched; otherwise no process is started.
            if (LicenseHelper.Current == null)
            {
                throw new InvalidOperationException($"Please open {CustomisationHelper.ProductName} and enter a license before opening a document.");
            }
            
            try
            {
                // Run throws RapidRedactException if the executable cannot be started, which the
                // catch below reports and rethrows.
                process = ProcessLauncher.Run(AppPath, args);
                string portName = ReviewToolProxy.GetPortName(process.Id);
                string url = GetIpcServerUrl(portName, ReviewToolProxy.serviceName);
                
                _proxy = (ReviewToolProxy)Activator.GetObject(
                    typeof(ReviewToolProxy),
                    url);
                
                // Startup allows 30 for the proxy to answer, rather than MaxWaitTime, because the
                // tool has only just been launched.
                WaitForProxyToStartResponding(30d, "starting review");
                ProcessLauncher.SetForegroundOk(process);
                // The invocation is registered only after a successful launch. Any failure above
                // is shown to the user and rethrown, and nothing is registered.
                AddInvocation(process.Id, this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to launch Review Tool with command-line arguments {args}");
                notifier.ShowError("Launch Review Tool", ex,
                                   "Failed to open document to redact");
                throw;
            }
        }

        public string Name
        {
            get { return GetMainWindowTitle(); }
        }
        
        public bool IsResponding
        {
            get { return ProxyResponding(); }
        }

        public bool IsRunning
        {
            get { return !process.HasExited; }
        }
        
        public void Show()
        {
            ProcessLauncher.SetForegroundOk(process);
        }

        public override string ToString()
        {
            return $"Review Tool in process #{process.Id}";
        }

        public void AddPageFile(int pageNum, string filePath)
        {
            AddPageFile(pageNum, 0, filePath);
        }

        /// <summary>
        /// Tells the review tool to add another page to the document.
        /// </summary>
        public void AddPageFile(int pageNum, int totalPages, string filePath)
        {
            try
            {
                // Made absolute because the path is read by another process, which would resolve a
                // relative path against its own working directory.
                filePath = Path.GetFullPath(filePath);
                WaitForProxyToStartResponding(MaxWaitTime, "adding a page");
                _proxy.AddPageFile(pageNum, totalPages, filePath);
            }
            catch (InvalidOperationException)
            {
                // A failed wait or a broken IPC link only logs here, so the caller is not told the
                // page was dropped. Any other exception is logged and rethrown.
                Log.Info($"Failed to add page (process {process.Id})");
            }
            catch (System.Runtime.Remoting.RemotingException) // failed IPC
            {
                Log.Warning($"Failed to add page {pageNum}, the review tool may have been closed.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to tell Review Tool to add page {pageNum} from file {filePath}");
                throw;
            }
        }
        
        /// <summary>
        /// Mark all pages sent (but more documents may be scanned)
        /// </summary>
        public void AllPagesSent(bool documentComplete)
        {
            try
            {
                WaitForProxyToStartResponding(MaxWaitTime, "marking end of document");
                _proxy.AllPagesSent(documentComplete);
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                // Remoting failures are shown as a hidable error and all others are only logged,
                // so this method never throws.
                notifier.ShowHidableError("Finishing Document in Review Window", ex, "Failed to send No More Pages", "Failed to tell all pages sent");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to tell Review Tool all pages sent");
            }            
        }

        public void ShowMessage(string title, string text, OCL_Logging.LogLevels level, string errorId)
        {
            try
            {
                WaitForProxyToStartResponding(MaxWaitTime, "displaying a message");
                _proxy.ShowMessage(title, text, level, errorId);
            }
            catch (Exception)
            {
                Log.Info("Failed to tell Review Tool to display message");
            }
        }


        public int GetJobId()
        {
            try
            {
                WaitForProxyToStartResponding(MaxWaitTime, "getting job ID");
                return _proxy.GetJobID();
            }
            catch (Exception ex)
            {
                // Unlike the other remote calls, a failure here is rethrown to the caller after
                // logging.
                Log.Info($"Failed to get Job ID for Review Tool process {process.Id}: {ex.Message}");
                throw;
            }
        }
        
        /// <summary>
        /// Attempt to shut the respective review tool instance down.
        /// </summary>
        public void ShutDown(bool force)
        {
            try
            {
                // The window is raised first; the shutdown request is then sent on a separate
                // thread, so this returns without waiting for the tool to close.
                Show();
                ReviewToolNotificationHelper.ShutDown(_proxy, force);
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                notifier.ShowHidableError("Closing Review Window", ex, "Failed to send Shut Down", "Failed to tell Review Tool to shut down");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to tell Review Tool to shut down");
            }            
        }

        protected override bool ProxyResponding()
        {
            try
            {
                // A no-op round trip; any exception, including a remoting failure, counts as not
                // responding.
                _proxy.DoNothing();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void AddInvocation(int processId, ReviewToolInvocation invocation)
        {
            // A stale entry under the same ID is replaced, since Dictionary.Add would throw on a
            // duplicate key.
            if (InvocationsByProcessId.ContainsKey(processId))
            {
                Log.Warning($"Discarding existing review tool invocation for process ID {processId}");
                InvocationsByProcessId.Remove(processId);
            }
            InvocationsByProcessId.Add(processId, invocation);
        }
    }
}

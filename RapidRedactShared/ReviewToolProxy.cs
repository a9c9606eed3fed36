/*
 * Server side of the review tool's IPC interface, registered as a remoting singleton on a port
 * named after the current process id. Clients push page files, signal that all pages are sent, ask
 * for the job id, request messages or request shutdown. Each call is forwarded to a static event
 * whose handler RegisterServer attached. With no handler, page and message requests are logged and
 * dropped, while all-pages-sent, job-id and shutdown requests throw back to the caller.
 */
using System;
using System.Threading;
using OCL_Logging;

namespace RapidRedact
{
    public class ReviewToolProxy : IpcProxy
    {
        internal static string serviceName = "Reviewing";

        /// <summary>
        /// Handlers are subscribed before registration so they are in place before the first remote
        /// call can arrive.
        /// </summary>
        public static void RegisterServer(AddPageHandler addPageHandler, AllPagesSentHandler allPagesSentHandler,
                                          ShowMessageHandler showMessageHandler, GetJobIdHandler getJobIdHandler,
                                          ShutDownHandler shutDownHandler)
        {
            string portName = GetPortName(System.Diagnostics.Process.GetCurrentProcess().Id);
            try
            {
                addPageEvent += addPageHandler;
                allPagesSentEvent += allPagesSentHandler;
                showMessageEvent += showMessageHandler;
                getJobIdEvent += getJobIdHandler;
                shutDownEvent += shutDownHandler;

                RegisterSingletonServer(typeof(ReviewToolProxy), portName, serviceName);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format("Failed to register {0} service on port {1}", serviceName, portName), ex);
            }
        }

        static event AddPageHandler addPageEvent;

        /// <summary>
        /// For callers without a page count; it passes 0 as the total.
        /// </summary>
        public void AddPageFile(int pageNum, string filePath)
        {
            int totalPages = 0;
            AddPageFile(pageNum, totalPages, filePath);
        }

        public void AddPageFile(int pageNum, int totalPages, string filePath)
        {
            // Lowers the priority of the thread handling this remote call before anything else,
            // including when the request is then dropped.
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

            if (addPageEvent == null)
            {
                OCL_Logging.Log.Warning(string.Format("Review Tool dropped request to add page {0} from file {1}",
                                       pageNum, filePath), 1);
                return;
            }

            AddPageEventArgs eventArgs = new AddPageEventArgs(pageNum, totalPages, filePath);
            addPageEvent(this, eventArgs);

            OCL_Logging.Log.Verbose(string.Format("Review Tool handled request to add page {0} from file {1}",
                                      pageNum, filePath), 1);
        }

        static event AllPagesSentHandler allPagesSentEvent;

        public void AllPagesSent(bool documentComplete)
        {
            if (allPagesSentEvent == null)
            {
                throw new System.Exception("Review Tool dropped notification of all pages sent");
            }

            allPagesSentEvent(this, new AllPagesSentEventArgs(documentComplete));
        }

        static event GetJobIdHandler getJobIdEvent;

        /// <summary>
        /// The handler fills JobID on the shared event args, and that value is what the remote
        /// caller receives.
        /// </summary>
        public int GetJobID()
        {
            if (getJobIdEvent == null)
            {
                throw new System.Exception("Review Tool dropped request for job ID");
            }

            GetJobIdEventArgs args = new GetJobIdEventArgs();
            getJobIdEvent(this, args);

            int jobID = args.JobID;

            OCL_Logging.Log.Verbose(string.Format("Review Tool handled request for job ID. ID = {0}", jobID), 1);

            return jobID;
        }

        static event ShowMessageHandler showMessageEvent;

        public void ShowMessage(string title, string text, OCL_Logging.LogLevels level, string errorID)
        {
            if (showMessageEvent == null)
            {
                // The format places the level first in the text even though it is argument {2}.
                OCL_Logging.Log.Warning(string.Format("Review tool dropped request to display {2} message \"{0}\" \"{1}\"",
                                                   title, text, level), 1);
                return;
            }

            ShowMessageEventArgs eventArgs = new ShowMessageEventArgs(title, text, level, errorID);
            showMessageEvent(this, eventArgs);

            OCL_Logging.Log.Verbose(string.Format("Review tool handled request to display {0} message", level), 1);
        }

        static event ShutDownHandler shutDownEvent;

        public void ShutDown(bool force)
        {
            if (shutDownEvent == null)
            {
                throw new System.Exception("Review tool dropped shut-down notification");
            }

            shutDownEvent(this, new ShutDownEventArgs(force));
        }

        public void DoNothing()
        {
            OCL_Logging.Log.Verbose("Review Tool handled do-nothing notification", 1);
        }

        /// <summary>
        /// For example, process 77 listens on "RR_Reviewing_Tool_77".
        /// </summary>
        internal static string GetPortName(int processID)
        {
            return string.Format("RR_Reviewing_Tool_{0}", processID);
        }
    }
}

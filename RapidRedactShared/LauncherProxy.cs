/*
 * Server side of launcher notifications, exposed over .NET Remoting IPC as a singleton under a
 * port name derived from the process id. The launcher passes its four handlers once into static
 * events and then registers the server. Remote calls arrive on instance methods, which forward to
 * those events. A missing handler turns a call into a logged no-op, so clients see no failure for
 * an unsubscribed notification.
 */
using System;
using OCL_Logging;

namespace RapidRedact
{
    public class LauncherProxy : IpcProxy
    {
        /// <summary>
        /// Client and server must agree on this value and on GetPortName; LauncherInvocation builds
        /// its URL from both.
        /// </summary>
        internal static string serviceName = "Launch";

        /// <summary>
        /// Static because remoting creates the singleton instance itself, so handlers cannot be
        /// given to that instance directly.
        /// </summary>
        static event JobCompleteHandler jobCompleteEvent;
        static event PrintAbortHandler printAbortEvent;
        static event ShutDownHandler shutDownEvent;
        static event RedactProjectHandler RedactProjectEvent;

        /// <summary>
        /// Handlers are attached before the server is registered, so they are in place before the
        /// first remote call can arrive; failures are wrapped with the service and port names.
        /// </summary>
        public static void RegisterServer(JobCompleteHandler jobCompleteHandler, PrintAbortHandler printAbortHandler,
                                          ShutDownHandler shutDownHandler, RedactProjectHandler redactProjectHandler)
        {
            string portName = GetPortName(System.Diagnostics.Process.GetCurrentProcess().Id);
            try
            {
                jobCompleteEvent += jobCompleteHandler;
                printAbortEvent += printAbortHandler;
                shutDownEvent += shutDownHandler;
                RedactProjectEvent += redactProjectHandler;

                RegisterSingletonServer(typeof(LauncherProxy), portName, serviceName);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(String.Format("Failed to register {0} service on port {1}", serviceName, portName), ex);
            }
        }


        /// <summary>
        /// Handlers run on the remoting thread during the call, so the remote caller's call returns
        /// only after they finish.
        /// </summary>
        public void JobComplete(int jobID, JobResult result)
        {
            if (jobCompleteEvent == null)
            {
                OCL_Logging.Log.Warning(string.Format("Launcher dropped notification that job {0} completed with result {1}",
                                      jobID, result), 1);
                return;
            }

            JobCompleteEventArgs eventArgs = new JobCompleteEventArgs(jobID, result);
            jobCompleteEvent(this, eventArgs);

            OCL_Logging.Log.Verbose(string.Format("Launcher handled notification that job {0} completed with result {1}"
                                   , jobID, result), 1);
        }

        /// <summary>
        /// Target of the clients' responsiveness probe; it has no effect beyond a log line.
        /// </summary>
        public void DoNothing()
        {
            OCL_Logging.Log.Verbose("Launcher handled do-nothing notification", 1);
        }

        public void PrintAbort()
        {
            if (printAbortEvent == null)
            {
                OCL_Logging.Log.Warning("Launcher dropped print-abort notification", 1);
                return;
            }

            EventArgs eventArgs = new EventArgs();
            printAbortEvent(this, eventArgs);

            OCL_Logging.Log.Verbose("Launcher handled print-abort notification", 1);
        }

        public void ShutDown(bool force)
        {
            if (shutDownEvent == null)
            {
                OCL_Logging.Log.Warning(string.Format("Launcher dropped shut-down notification with force = {0}", force), 1);
                return;
            }

            ShutDownEventArgs eventArgs = new ShutDownEventArgs(force);
            shutDownEvent(this, eventArgs);
            OCL_Logging.Log.Verbose(string.Format("Launcher handled shut-down notification with force = {0}", force), 1);
        }

        public void RedactProject(ProjectSourceType sourceType, string sourceData)
        {
            if (RedactProjectEvent == null)
            {
                OCL_Logging.Log.Warning("Launcher dropped RedactProject notification", 1);
                return;
            }

            RedactProjectEventArgs eventArgs = new RedactProjectEventArgs(sourceType, sourceData);
            RedactProjectEvent(this, eventArgs);
            OCL_Logging.Log.Verbose("Launcher handled RedactProject notification", 1);
        }

        /// <summary>
        /// For example, process id 1234 gives "RR_Launcher_1234", so each launcher process listens
        /// on its own port.
        /// </summary>
        internal static string GetPortName(int processID)
        {
            return string.Format("RR_Launcher_{0}", processID);
        }
    }
}

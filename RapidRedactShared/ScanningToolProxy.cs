/*
 * Server side of the scanning tool's IPC interface: a remoting singleton on a per-process port
 * whose one real operation forwards a shutdown request to the handler given to RegisterServer. A
 * shutdown arriving with no handler throws back to the caller.
 */
using System;
using OCL_Logging;

namespace RapidRedact
{
    public class ScanningToolProxy : IpcProxy
    {
        internal static string serviceName = "Scanning";

        public static void RegisterServer(ShutDownHandler shutDownHandler)
        {
            string portName = GetPortName(System.Diagnostics.Process.GetCurrentProcess().Id);
            try
            {
                shutDownEvent += shutDownHandler;

                RegisterSingletonServer(typeof(ScanningToolProxy), portName, serviceName);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(String.Format("Failed to register {0} service on port {1}", serviceName, portName), ex);
            }
        }

        /// <summary>
        /// Static so the singleton that remoting creates still reaches the handler.
        /// </summary>
        private static event ShutDownHandler shutDownEvent;

        public void ShutDown(bool force)
        {
            if (shutDownEvent == null)
            {
                throw new System.Exception("Scanning tool dropped shut-down notification");
            }

            shutDownEvent(this, new ShutDownEventArgs(force));
        }

        public void DoNothing()
        {
            OCL_Logging.Log.Verbose("Scanning Tool handled do-nothing notification", 1);
        }

        /// <summary>
        /// For example, process id 500 gives "RR_Scanning_Tool_500", the port
        /// ScanningToolInvocation connects to.
        /// </summary>
        internal static string GetPortName(int processID)
        {
            return string.Format("RR_Scanning_Tool_{0}", processID);
        }
    }
}

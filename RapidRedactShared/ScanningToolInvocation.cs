/*
 * Client-side handle to scanning-tool processes over .NET Remoting IPC, either attaching to
 * running ones or launching a new one with command-line arguments. A static cache maps process id
 * to invocation, so repeated scans reuse the same proxy and Process object. Shutdown is the only
 * message sent; the other members list, raise, name and probe the tools.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using OCL_Logging;
using RapidRedact.Processes;
using OCL_UI;

namespace RapidRedact
{
    public class ScanningToolInvocation : Invocation
    {
        private static string processName = "ScanningTool";
        private static string exeName = processName + ".exe";
        private static string appPath = Path.Combine(ProgramDirectoryPath, exeName);

        /// <summary>
        /// Filled by GetAll and by the launching constructor; entries are not removed here.
        /// </summary>
        private static Dictionary<int, ScanningToolInvocation> invocationsByProcessID = new Dictionary<int, ScanningToolInvocation>();

        /// <summary>
        /// Gets a list of all running, responsive scanning tools.
        /// </summary>
        /// <param name="notifier">Used to show messages if a scanning tool is running but unresponsive.</param>
        /// <returns>List of invocations for responsive scanning tools.</returns>
        public static List<ScanningToolInvocation> GetAll(Notifier notifier)
        {
            List<ScanningToolInvocation> running = new List<ScanningToolInvocation>();

            foreach (Process process in ProcessLauncher.GetProcessesByName(processName))
            {
                // Exited processes are skipped; an id seen before returns its cached invocation.
                if (!process.HasExited)
                {
                    if (!invocationsByProcessID.ContainsKey(process.Id))
                    {
                        ScanningToolInvocation invocation = new ScanningToolInvocation(process, notifier);
                        invocationsByProcessID.Add(process.Id, invocation);
                    }
                    // For a newly cached id the invocation holds this same Process object, so only
                    // duplicates from later scans are disposed.
                    ScanningToolInvocation tool = invocationsByProcessID[process.Id];
                    running.Add(tool);
                    if (tool.process != process)
                    {
                        process.Dispose(); // the invocation keeps the one it was made with
                    }
                }
            }

            return running;
        }

        public static void BroadcastShutDown(bool force, Notifier notifier)
        {

            // GetAll already skips exited processes; the check is repeated in case a tool exits
            // between the scan and its turn.
            List<ScanningToolInvocation> tools = GetAll(notifier);
            foreach (ScanningToolInvocation tool in tools)
            {
                if ((tool.process != null)
                 && (!tool.process.HasExited))
                {
                    tool.ShutDown(force);
                }
            }
        }

        /// <summary>
        /// Attaching constructor: builds the proxy only, without waiting; failures are logged and
        /// rethrown.
        /// </summary>
        public ScanningToolInvocation(Process process, Notifier notifier)
            : base(process, notifier)
        {
            try
            {
                proxy = (ScanningToolProxy)Activator.GetObject(typeof(ScanningToolProxy),
                                                               GetIpcServerUrl(ScanningToolProxy.GetPortName(process.Id), ScanningToolProxy.serviceName));
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, string.Format("Failed to connect to existing Scanning Tool process {0}", process.Id));
                throw;
            }
        }

        /// <summary>
        /// Launching constructor: starts the executable with args, waits up to 5 seconds, then
        /// caches this invocation; failures are logged and shown to the user instead of thrown, so
        /// the object can exist with a null process and no cache entry.
        /// </summary>
        public ScanningToolInvocation(string args, Notifier notifier)
            : base(notifier)
        {
            try
            {
                process = ProcessLauncher.Run(appPath, args);

                proxy = (ScanningToolProxy)Activator.GetObject(typeof(ScanningToolProxy),
                                                               GetIpcServerUrl(ScanningToolProxy.GetPortName(process.Id), ScanningToolProxy.serviceName));
                // If the proxy never answers, the wait still returns and the invocation is cached
                // anyway.
                WaitForProxyToStartResponding(5.0, "starting scanning");

                // Dictionary.Add throws if the id is already cached, and the catch turns that into
                // an error message.
                invocationsByProcessID.Add(process.Id, this);
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, string.Format("Failed to launch Scanning Tool with command-line arguments {0}", args));
                notifier.ShowError("Launch Scanning Tool", ex, "A problem occurred while opening the scanning window.");
            }
        }



        #region Invocation methods

        /// <summary>
        /// On Mono this yields ToString's "Scanning tool in process #id", since GetMainWindowTitle
        /// falls back to it.
        /// </summary>
        public string Name
        {
            get
            {
                return GetMainWindowTitle();
            }
        }

        public bool IsResponding
        {
            get
            {
                return ProxyResponding();
            }
        }

        public bool IsRunning
        {
            get
            {
                return (!process.HasExited);
            }
        }

        public void Show()
        {
            ProcessLauncher.SetForegroundOk(process);
        }


        #endregion



        #region IPC methods

        public override string ToString()
        {
            return string.Format("Scanning tool in process #{0}", process.Id);
        }

        /// <summary>
        /// Raises the tool before sending; RemotingException gives a hidable user error, while any
        /// other exception is only logged.
        /// </summary>
        public void ShutDown(bool force)
        {
            try
            {
                Show();
                ScanningToolNotificationHelper.ShutDown(proxy, force);
            }
            catch (RemotingException ex)
            {
                notifier.ShowHidableError("Closing Scanning Window", ex, "Failed to send Shut Down",
                                          "Failed to tell Scanning Tool to shut down");
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to tell Scanning Tool to shut down");
            }
        }


        #endregion



        #region Private helpers

        // Because ScanTool's wait-forever session might not have any UI elements for the user
        // to click on (like the Shut Down button in ScanTool's normal operating mode)
        // we need some way to tell it to shut down.
        private ScanningToolProxy proxy;

        /// <summary>
        /// Probe used by WaitForProxyToStartResponding and IsResponding; any exception means not
        /// responding.
        /// </summary>
        protected override bool ProxyResponding()
        {
            try
            {
                proxy.DoNothing();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion
    }
}

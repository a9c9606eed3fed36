/*
 * Client side of notifications sent to launcher processes. A static cache maps process id to an
 * invocation holding a remoting proxy. Each broadcast rescans running processes under two names,
 * adds invocations for new or restarted ids, and sends the message to every cached launcher whose
 * process is still alive. Each send first raises the welcome launcher and then logs and swallows
 * failures, so one unreachable launcher does not stop the rest. The class can also start or raise
 * the welcome launcher itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using OCL_Logging;
using RapidRedact.Processes;

namespace RapidRedact
{
    public class LauncherInvocation : Invocation
    {
        /// <summary>
        /// Shared by all broadcasts and never pruned; entries for exited processes stay but are
        /// filtered out in GetLaunchers, and are overwritten if the id shows up again.
        /// </summary>
        private static Dictionary<int, LauncherInvocation> launchersByProcessID = new Dictionary<int, LauncherInvocation>();
        private LauncherProxy proxy;

        private static string welcomeLauncherProcessName = "WelcomeLauncher";
        private static string cmdLineLauncherProcessName = "RapidRedactLauncher";
        private static string exeName = welcomeLauncherProcessName + ".exe";
        /// <summary>
        /// Only the welcome launcher can be started from here; the command-line launcher is only
        /// found, never launched.
        /// </summary>
        private static string appPath = Path.Combine(ProgramDirectoryPath, exeName);

        /// <summary>
        /// Reuses a running welcome launcher or starts one, then raises it; any failure is shown to
        /// the user rather than thrown.
        /// </summary>
        public static void ShowWelcomeLauncher(Notifier notifier)
        {
            try
            {
                Process process = ProcessLauncher.GetExistingInstance(welcomeLauncherProcessName);
                if (process == null)
                {
                    process = ProcessLauncher.Run(appPath, "");
                }
                ProcessLauncher.SetForegroundOk(process);
            }
            catch (System.Exception ex)
            {
                notifier.ShowError("Welcome Launcher", ex, string.Format("Failed to open {0}", "Redact Studio")); ;
            }
        }

        public static bool IsWelcomeLauncherRunning()
        {
            return ProcessLauncher.GetExistingInstance(welcomeLauncherProcessName) != null;
        }

        public static void BroadcastJobComplete(int jobID, JobResult result, Notifier notifier)
        {
            // A snapshot list, so launchers that start during the loop are picked up on the next
            // broadcast.
            IEnumerable<LauncherInvocation> launchers = GetLaunchers(notifier);
            foreach (LauncherInvocation launcher in launchers)
            {
                launcher.JobComplete(jobID, result);
            }
        }

        public static void BroadcastPrintAbort(Notifier notifier)
        {
            IEnumerable<LauncherInvocation> launchers = GetLaunchers(notifier);
            foreach (LauncherInvocation launcher in launchers)
            {
                launcher.PrintAbort();
            }
        }

        public static void BroadcastShutDown(bool force, Notifier notifier)
        {
            IEnumerable<LauncherInvocation> launchers = GetLaunchers(notifier);
            foreach (LauncherInvocation launcher in launchers)
            {
                launcher.ShutDown(force);
            }
        }

        public static void BroadcastRedactProject(ProjectSourceType sourceType, string sourceData, Notifier notifier)
        {
            IEnumerable<LauncherInvocation> launchers = GetLaunchers(notifier);
            foreach (LauncherInvocation launcher in launchers)
            {
                launcher.RedactProject(sourceType, sourceData);
            }
        }

        /// <summary>
        /// Neither starts a process nor waits; building the proxy makes no connection, so an
        /// unreachable launcher only shows up when a message is sent.
        /// </summary>
        private LauncherInvocation(Process process, Notifier notifier)
             : base(process, notifier)
        {
            try
            {
                proxy = (LauncherProxy)Activator.GetObject(typeof(LauncherProxy), GetIpcServerUrl(
                                                 LauncherProxy.GetPortName(process.Id), LauncherProxy.serviceName));
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, string.Format("Failed to connect to existing launcher process {0}", process.Id));
                throw;
            }
        }

        private static IEnumerable<LauncherInvocation> GetLaunchers(Notifier notifier)
        {
            // Gets proxy objects for all running launchers.
            // Should only be one of each launcher, but Task Killers and Process
            // Hackers will enjoy showing that sometimes it can be more than one.
            //
            // Use to notify launcher(s) that something has happened, e.g.
            // redaction complete, print abort, application shut down, etc.

            FindNewLaunchers(welcomeLauncherProcessName, notifier);
            FindNewLaunchers(cmdLineLauncherProcessName, notifier);

            // The welcome-launcher scan runs first, then the command-line one; both feed the same
            // dictionary, and only entries whose process has not exited are returned.
            List<LauncherInvocation> launchers = new List<LauncherInvocation>(launchersByProcessID.Count);
            foreach (LauncherInvocation launcher in launchersByProcessID.Values)
            {
                if (launcher.process != null && !launcher.process.HasExited)
                {
                    launchers.Add(launcher);
                }
            }

            return launchers;
        }

        private static void FindNewLaunchers(string processName, Notifier notifier)
        {
            foreach (Process process in ProcessLauncher.GetProcessesByName(processName))
            {
                EnsureLauncherInList(process, notifier);
            }
        }

        private static void EnsureLauncherInList(Process process, Notifier notifier)
        {
            // A cached id with a live process keeps its invocation; a new id, or one whose cached
            // process has exited, gets a fresh invocation that replaces the entry.
            if (launchersByProcessID.ContainsKey(process.Id) && !launchersByProcessID[process.Id].process.HasExited)
            {
                return;
            }

            // If the constructor throws, the exception leaves the broadcast before any message is
            // sent.
            LauncherInvocation launcher = new LauncherInvocation(process, notifier);
            launchersByProcessID[process.Id] = launcher;
        }

        /// <summary>
        /// RemotingException is logged only as a warning, as it is expected when the launcher runs
        /// in a debugger; other exceptions are logged as errors, and neither reaches the broadcast
        /// loop.
        /// </summary>
        private void JobComplete(int jobID, JobResult result)
        {
            WelcomeLauncherToFront();

            try
            {
                LauncherNotificationHelper.JobComplete(proxy, jobID, result);
            }
            catch (RemotingException)
            {
                OCL_Logging.Log.Warning("Failed to send \"Job complete\" message to Launcher, was it running in the debugger?", 1);
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send \"Job complete\" message to Launcher");
            }
        }

        private void PrintAbort()
        {
            WelcomeLauncherToFront();

            try
            {
                LauncherNotificationHelper.PrintAbort(proxy);
            }
            catch (RemotingException )
            {
                OCL_Logging.Log.Warning("Failed to send \"Print abort\" message to Launcher, was it running in the debugger?", 1);
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send \"Print abort\" message to Launcher");
            }
        }

        private void ShutDown(bool force)
        {
            WelcomeLauncherToFront();

            try
            {
                LauncherNotificationHelper.ShutDown(proxy, force);
            }
            catch (RemotingException)
            {
                OCL_Logging.Log.Warning("Failed to send \"Shut down\" message to Launcher, was it running in the debugger?", 1);
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send \"Shut down\" message to launcher");
            }
        }

        /// <summary>
        /// Raises the welcome launcher even when the message goes to a command-line launcher; does
        /// nothing if none is running.
        /// </summary>
        private void WelcomeLauncherToFront()
        {
            Process process = ProcessLauncher.GetExistingInstance(welcomeLauncherProcessName);
            if (process != null)
            {
                ProcessLauncher.SetForegroundOk(process);
            }
        }

        private void RedactProject(ProjectSourceType sourceType, string sourceData)
        {
            WelcomeLauncherToFront();

            try
            {
                LauncherNotificationHelper.RedactProject(proxy, sourceType, sourceData);
            }
            catch (RemotingException)
            {
                OCL_Logging.Log.Warning("Failed to send \"Redact Project\" message to Launcher, was it running in the debugger?", 1);
            }
            catch (System.Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send \"Redact Project\" message to launcher");
            }
        }



        #region Invocation methods

        /// <summary>
        /// Any exception from the no-op call means not responding.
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

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Threading;
using OCL_Logging;

namespace RapidRedact
{
    public abstract class Invocation
    {
        protected Process process;
        protected Notifier notifier;

        /// <summary>
        /// Runs once before first use of any subclass; the second argument turns channel security
        /// on only when the Mono.Runtime type is absent, that is when not running on Mono.
        /// </summary>
        static Invocation()
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), Type.GetType("Mono.Runtime") == null);
        }

        protected static string ProgramDirectoryPath
        {
            get
            {
                return GetExeDirectory();
            }
        }

        /// <summary>
        /// Location of the assembly containing this class, which need not be the entry executable.
        /// </summary>
        private static string GetExeDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }


        /// <summary>
        /// After this call, creating proxyType with new yields a remote proxy to the given URL
        /// rather than a local object.
        /// </summary>
        protected static void RegisterClient(Type proxyType, string ipcPortName, string ipcServiceName)
        {
            string url = GetIpcServerUrl(ipcPortName, ipcServiceName);

            RemotingConfiguration.RegisterWellKnownClientType(
                   proxyType, url);

            OCL_Logging.Log.Verbose(string.Format("Registered IPC client with URL {0} for proxy {1}",
                                   url, proxyType.FullName), 1);
        }

        protected static string GetIpcServerUrl(string ipcPortName, string ipcServiceName)
        {
            return string.Format("ipc://{0}/{1}", ipcPortName, ipcServiceName);
        }


        /// <summary>
        /// Leaves process null so the subclass can find or launch it later.
        /// </summary>
        protected Invocation(Notifier notifier)
        {
            // Base class constructor is being used as a run-time version of an 
            // abstract constructor, because classes in .Net can't have them.

            process = null;
            this.notifier = notifier;
        }

        /// <summary>
        /// For attaching to a process that already exists; a null process is rejected here.
        /// </summary>
        protected Invocation(Process process, Notifier notifier)
        {
            if (process == null)
            {
                throw new System.ArgumentNullException("process");
            }

            this.process = process;
            this.notifier = notifier;
        }

        /// <summary>
        /// Returns "Closed" for an exited process and "Error" when reading the title throws; on
        /// Mono the subclass's ToString stands in for the title.
        /// </summary>
        protected string GetMainWindowTitle()
        {
            if (process.HasExited)
            {
                return "Closed";
            }
            try
            {
                // FRI-3599 Potential: the MainWindowTitle might change from wait-forever to document mode,
                // possibly resulting in InvalidOperationException.
                //     https://msdn.microsoft.com/en-us/library/system.diagnostics.process.mainwindowtitle(v=vs.110).aspx
                // Mono knows no window titles of processes: its MainWindowTitle is the text "null".
                return Type.GetType("Mono.Runtime") != null ? ToString() : process.MainWindowTitle;
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, string.Format("Failed to get main window title for process {0}", process.Id));
                return "Error";
            }
        }
        
        /// <summary>
        /// The action name in before only appears in the give-up message; the first check lets an
        /// already responsive proxy return without timing logs.
        /// </summary>
        protected void WaitForProxyToStartResponding(double maxSecondsToWait, string before)
        {
            if (ProxyResponding())
            {
                return;
            }

            var message = string.Format("Waiting for process {0} to respond", process.Id);
            OCL_Logging.Log.TimingStart(message);

            // Based on local wall-clock time, so a clock change during the wait lengthens or
            // shortens it.
            var giveUpTime = DateTime.Now.AddSeconds(maxSecondsToWait);
            while (!ProxyResponding())
            {
                if (process.HasExited)
                {
                    // Presumably the process closed while we were waiting for it to respond
                    OCL_Logging.Log.Info("Proxy not responding because the process has exited.", 1);
                    break;
                }

                // On timeout, a process whose name ends in ".vshost" gets a user-visible error,
                // otherwise the timeout is only logged; either way the method returns normally and
                // the caller proceeds.
                if (DateTime.Now > giveUpTime)
                {
                    if (process.ProcessName.EndsWith(".vshost"))
                    {
                        // FRI-3629
                        const string debugMsg = "Gave up waiting for response before {0}.\n\nIs the proxy running in a debugger?";
                        var msg = string.Format(debugMsg, before);
                        notifier.ShowError("Redact Studio", msg);
                    }
                    else
                    {
                        const string notRespondingMsg = "Gave up waiting for response before {0}.";
                        var msg = string.Format(notRespondingMsg, before);
                        OCL_Logging.Log.Info(msg, 1);
                    }
                    break;
                }

                // With a 16-second limit this allows about 16 / 0.05 = 320 probes, plus the time
                // each probe itself takes.
                System.Threading.Thread.Sleep(50);
            }

            OCL_Logging.Log.TimingStop(message);
        }

        protected abstract bool ProxyResponding();
    }
}

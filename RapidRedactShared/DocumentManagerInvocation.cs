/*
 * Drives a single document-manager process from the client side over .NET Remoting IPC. The
 * constructor and each public request first make sure a live process exists, reusing a running
 * instance found by name or launching the executable beside this assembly. A remoting proxy is
 * then built with a URL derived from that process's id. Most requests then check the licence, wait
 * up to 16 seconds for the proxy to answer a no-op call, bring the process to the foreground and
 * forward the call, logging any remoting failure. The process and proxy fields are replaced
 * together whenever the old process has exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using RapidRedact.Processes;
using OCL_Logging;

namespace RapidRedact
{
    public class DocumentManagerInvocation : Invocation
    {
        /// <summary>
        /// Used both to find an already running instance by process name and, with ".exe" appended,
        /// to build the launch path.
        /// </summary>
        private static string processName = "DocMgr";
        private static string exeName = processName + ".exe";
        /// <summary>
        /// Resolved once, when the type is initialised, from the folder of the executing assembly,
        /// so the executable is expected beside this assembly.
        /// </summary>
        private static string appPath = Path.Combine(ProgramDirectoryPath, exeName);

        /// <summary>
        /// Seconds passed to WaitForProxyToStartResponding before a request goes ahead regardless.
        /// </summary>
        private const double maxWaitTime = 16.0;

        /// <summary>
        /// Transparent remoting proxy for the process held in the inherited process field; it is
        /// only reassigned together with that field, in EnsureDocumentManagerRunning.
        /// </summary>
        private DocumentManagerProxy proxy;


        /// <summary>
        /// Attaches to or starts the process eagerly, so construction can block on a process
        /// launch; it does not wait for the proxy to respond.
        /// </summary>
        public DocumentManagerInvocation(Notifier notifier)
            : base(notifier)
        {
            EnsureDocumentManagerRunning();
        }


        /// <summary>
        /// Convenience overload with no password, no forced OCR and no targets file; the licence is
        /// checked here and again by the full overload it calls.
        /// </summary>
        public int RedactFile(Form owner, DestTypes allowedDestinations, string sourceFilePath, bool useDefaultFolders, bool thenDelete)
        {
            // A failed licence check raises RapidRedactException with the same numeric code used
            // by every redaction entry point, before any process is touched.
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to redact file",
                    33554472);
            }

            return RedactFile(owner, allowedDestinations, sourceFilePath, useDefaultFolders, null, false, thenDelete, null);
        }

        public int RedactFile(Form owner, DestTypes allowedDestinations, string sourceFilePath, bool useDefaultFolders,
                              string password, bool forceOcr, bool thenDelete, string targetsFilePath)
        {
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to redact file",
                    33554472);
            }

            // Order matters: the process must exist before the wait can poll its proxy, and the
            // wait must end before foregrounding and sending.
            EnsureDocumentManagerRunning();

            // Returns after a timeout or process exit even without a response, so the proxy call
            // below can still fail and land in the catch.
            WaitForProxyToStartResponding(maxWaitTime, "redacting file");
            ProcessLauncher.SetForegroundOk(process);

            try
            {
                // FRI-3551 Decapitate path, as the doc manager ignores the 
                // current working directory and has its own idea about the folder its in.
                sourceFilePath = Path.GetFullPath(sourceFilePath);
                // Relative paths resolve against this process's current directory; a null targets
                // file is passed on as null, while a null source path makes GetFullPath throw into
                // the catch.
                if (targetsFilePath != null)
                {
                    targetsFilePath = Path.GetFullPath(targetsFilePath);
                }

                return proxy.RedactFile(allowedDestinations, sourceFilePath, useDefaultFolders, password, forceOcr, thenDelete, targetsFilePath);
            }
            catch (Exception ex)
            {
                // Exceptions from path resolution or the remote call are logged and rethrown
                // unchanged, so callers still see the original exception type.
                OCL_Logging.Log.Error(ex, "Failed to send RedactFile message to Document Manager");
                throw;
            }
        }

        /// <summary>
        /// Same sequence as RedactFile, but with an origin string and no targets file, password or
        /// useDefaultFolders flag.
        /// </summary>
        public int RedactRecord(Form owner, DestTypes allowDestinations, string origin, string sourceFilePath, bool thenDelete)
        {
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to redact file",
                    33554472);
            }

            EnsureDocumentManagerRunning();

            WaitForProxyToStartResponding(maxWaitTime, "redacting record");
            ProcessLauncher.SetForegroundOk(process);

            try
            {
                // FRI-3551 Decapitate path, as the doc manager ignores the
                // current working directory and has its own idea about the folder its in.
                sourceFilePath = Path.GetFullPath(sourceFilePath);

                return proxy.RedactRecord(allowDestinations, origin, sourceFilePath, thenDelete);
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send RedactRecord message to Document Manager");
                throw;
            }
        }

        /// <summary>
        /// Printer variant; differs from RedactFile by its wait label and by having no password or
        /// OCR option.
        /// </summary>
        public int RedactFileFromPrinter(Form owner, DestTypes allowedDestinations, string sourceFilePath,
                                bool useDefaultFolders, string targetsFilePath, bool thenDelete)
        {
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to redact file",
                    33554472);
            }

            EnsureDocumentManagerRunning();

            WaitForProxyToStartResponding(maxWaitTime, "redacting file page-by-page");
            ProcessLauncher.SetForegroundOk(process);

            try
            {
                // FRI-3551 Decapitate path, as the doc manager ignores the 
                // current working directory and has its own idea about the folder its in.
                sourceFilePath = Path.GetFullPath(sourceFilePath);
                if (targetsFilePath != null)
                {
                    targetsFilePath = Path.GetFullPath(targetsFilePath);
                }

                return proxy.RedactFileFromPrinter(allowedDestinations, sourceFilePath,
                                            useDefaultFolders, targetsFilePath, thenDelete);
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send RedactFileFromPrinter message to Document Manager");
                throw;
            }
        }

        /// <summary>
        /// Sends immediately without ensuring the process runs or waiting for the proxy, so it uses
        /// whatever proxy the constructor or the last request set up.
        /// </summary>
        public void CancelPrinterJob(int jobID)
        {
            try
            {
                proxy.CancelPrinterJob(jobID);
            }
            catch(Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send CancelPrinterJob message to Document Manager");
                throw;
            }
        }

        /// <summary>
        /// Record variant of the printer path; only the source path is made absolute, as there is
        /// no targets file.
        /// </summary>
        public int RedactRecordFromPrinter(Form owner, DestTypes allowDestinations, string origin, string sourceFilePath, bool thenDelete)
        {
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to redact file",
                    33554472);
            }

            EnsureDocumentManagerRunning();

            WaitForProxyToStartResponding(maxWaitTime, "redacting record page-by-page");
            ProcessLauncher.SetForegroundOk(process);

            try
            {
                // FRI-3551 Decapitate path, as the doc manager ignores the
                // current working directory and has its own idea about the folder its in.
                sourceFilePath = Path.GetFullPath(sourceFilePath);

                return proxy.RedactRecordFromPrinter(allowDestinations, origin, sourceFilePath, thenDelete);
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send RedactFileFromPrinter message to Document Manager");
                throw;
            }
        }



        /// <summary>
        /// Treated as a notification: failures are logged and not rethrown, so the caller is not
        /// told if the message was lost.
        /// </summary>
        public void JobComplete(int jobID, JobResult result)
        {
            EnsureDocumentManagerRunning();
            WaitForProxyToStartResponding(maxWaitTime, "reporting job complete");

            ProcessLauncher.SetForegroundOk(process);

            try
            {
                proxy.JobComplete(jobID, result);
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send JobComplete message to Document Manager");
            }
        }

        /// <summary>
        /// Also starts the process if needed, so asking for help can launch the document manager.
        /// </summary>
        public void ShowHelpTopics()
        {
            EnsureDocumentManagerRunning();
            WaitForProxyToStartResponding(maxWaitTime, "showing help");

            ProcessLauncher.SetForegroundOk(process);

            try
            {
                proxy.ShowHelp();
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send ShowHelp message to Document Manager");
            }
        }

        /// <summary>
        /// Never starts a process: with none attached, or one that has exited, there is nothing to
        /// shut down and the call returns at once.
        /// </summary>
        public void ShutDown()
        {
            if (process == null || process.HasExited)
            {
                return;
            }
            WaitForProxyToStartResponding(maxWaitTime, "shutting down");

            ProcessLauncher.SetForegroundOk(process);

            try
            {
                proxy.ShutDown();
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send ShutDown message to Document Manager");
            }
        }

        /// <summary>
        /// A licence failure uses the same code with a project-specific message; remote failures
        /// are rethrown like the redaction calls.
        /// </summary>
        public void RedactProject(Form owner, ProjectSourceType sourceType, string sourceData)
        {
            if (!LicenseHelper.LicenceChecksOutOk(owner, false))
            {
                throw new RapidRedactException("Failed to create redact project",
                    33554472);
            }

            EnsureDocumentManagerRunning();
            WaitForProxyToStartResponding(maxWaitTime, "creating redact project");
            ProcessLauncher.SetForegroundOk(process);

            try
            {
                proxy.RedactProject(sourceType, sourceData);
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to send RedactProject message to Document Manager");
                throw;
            }
        }

        /// <summary>
        /// A null process covers the first call, and HasExited covers a process that died since the
        /// last request; both get a fresh process and a new proxy built for its id.
        /// </summary>
        private void EnsureDocumentManagerRunning()
        {
            if (process == null || process.HasExited)
            {
                process = GetDocumentManagerProcess();
                proxy = GetDocumentManagerProxy(process);
            }
        }

        /// <summary>
        /// An existing instance found by name is preferred, so a second client attaches to the same
        /// document manager rather than starting another.
        /// </summary>
        private static Process GetDocumentManagerProcess()
        {
            Process process = ProcessLauncher.GetExistingInstance(processName);
            if (process == null)
            {
                process = ProcessLauncher.Run(appPath, "");
            }

            return process;
        }

        private static DocumentManagerProxy GetDocumentManagerProxy(Process process)
        {
            // The port name embeds the process id, so a proxy built for one process never reaches
            // a replacement process.
            string portName = DocumentManagerProxy.GetPortName(process.Id);
            string serviceName = DocumentManagerProxy.serviceName;

            string url = GetIpcServerUrl(portName, serviceName);

            // Activator.GetObject only builds a transparent proxy; no connection is made until the
            // first method call, which is why ProxyResponding probes it.
            return (DocumentManagerProxy)Activator.GetObject(typeof(DocumentManagerProxy), url);
        }


        /// <summary>
        /// Any exception from the no-op DoNothing call, including a connection failure before the
        /// server has registered its channel, counts as not responding.
        /// </summary>
        protected override bool ProxyResponding()
        {
            try
            {
                proxy.DoNothing();
                OCL_Logging.Log.Verbose("Document Manager proxy responding", 1);
                return true;
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Verbose(string.Format("Document Manager proxy not responding: {0}",
                                       ex.Message), 1);
                return false;
            }
        }
    }
}

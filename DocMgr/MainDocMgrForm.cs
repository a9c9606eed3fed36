/*
 * Hosts the document manager as an almost invisible tray form. Load creates the Trapeze API and a
 * hidden plug-in control, hides the window and starts a one-second idle timer. It then registers
 * request handlers with DocumentManagerProxy and opens a printer-driver listener on a per-session
 * pipe; if either step fails, the form closes. Each incoming request reaches a Launcher_ handler,
 * which is marshalled onto the form's thread and then either starts a job on a BackgroundWorker or
 * queues a pending printer job, writing the job id back into the event args. The shared _trapeze,
 * _notifier and _cmd are handed to every job and to the listener. The form closes itself after
 * more than two minutes with no active jobs.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using OCL_Logging;
using OCL_Trapeze;
using RapidRedact;
using DocMgr.Jobs;
using System.Drawing;
using Processes = RapidRedact.Processes;

namespace DocMgr
{
    /// <summary>
    /// The main form.
    /// </summary>
    /// <para>It connects to the DocMgr protocol, which receives messages from the
    /// printer driver. Therefore both need to be on the same thread.</para>
    public partial class MainDocMgrForm : Form
    {
        /// <summary>
        /// InitializeComponent must come first, because it creates notifyIcon, which the
        /// TrayIconNotifier wraps and through which all later warnings and errors are shown.
        /// </summary>
        internal MainDocMgrForm(DocMgrCommandLine cmd)
        {
            InitializeComponent();

            _cmd = cmd;
            _notifier = new TrayIconNotifier(notifyIcon);

            // The tray tooltip is not part of the form itself, so its text is passed through
            // Customise separately and replaced with the result.
            CustomisationHelper.Customise(this);
            notifyIcon.Text = CustomisationHelper.Customise(notifyIcon.Text);

            // When Current is null, the null-conditional yields null, which is not equal to true,
            // so no warning is shown.
            if (LicenseHelper.Current?.IsExpired == true)
            {
                _notifier.ShowWarning("License Expired", "The license for this copy of Objective Redact has expired.\n\nPlease contact your supplier to obtain an updated license.");
            }
        }

        /// <summary>
        /// Runs on every timer tick. Any active job refreshes _lastBusyTime; otherwise the idle
        /// time is measured from the last busy tick, or from construction if there never was one.
        /// Example: if the last busy tick was at t, the tick at t+120 s gives exactly 2.0, which is
        /// not greater than 2, so the form stays open; the tick at t+121 s closes it.
        /// </summary>
        private void CloseIfIdle()
        {
            if ( DocMgrJob.GetActiveJobCount() > 0 ) {
                _lastBusyTime = DateTime.Now;
            }
            else if ((DateTime.Now - _lastBusyTime).TotalMinutes > 2)
            {
                Close();        // i.e. we have been idle for 2 minutes
            }
        }

        private void StartIdleTimer()
        {
            // 1000 ms, so the idle check runs once a second. A WinForms Timer ticks on the form's
            // thread, so CloseIfIdle can call Close directly.
            timer.Interval = 1000;
            timer.Enabled = true;
        }

        /// <summary>
        /// The designer already makes the form borderless, 10% opaque and absent from the taskbar.
        /// Shrinking it to 1 by 1 pixels keeps it out of sight while it still has a window handle,
        /// which the Invoke calls need.
        /// </summary>
        private void HideMe()
        {
            Width = Height = 1;
            Left = 2;
            Top = 10;
            Log.Verbose(string.Format("Hiding main window: {0} by {1} at ({2}, {3})", Width, Height, Left, Top));
        }

        /// <summary>
        /// Hands all nine handlers to the proxy in one call. A failure is shown to the user and
        /// reported as false instead of thrown, so that Load can close the form.
        /// </summary>
        private bool RegisterDocMgrOk()
        {
            try
            {
                DocumentManagerProxy.RegisterServer(new JobCompleteHandler(ScanReviewTool_JobComplete),
                                                    new RedactFileHandler(Launcher_RedactFile),
                                                    new RedactRecordHandler(Launcher_RedactRecord),
                                                    new RedactFileFromPrinterHandler(Launcher_RedactFileFromPrinter),
                                                    new RedactRecordFromPrinterHandler(Launcher_RedactRecordFromPrinter),
                                                    new CancelPrinterJobHandler(Launcher_CancelPrinterJob),
                                                    new ShowHelpHandler(RapidRedact_ShowHelpTopics),
                                                    new ShutDownHandler(Launcher_ShutDown),
                                                    new RedactProjectHandler(Launcher_RedactProject));
                return true;
            }
            catch (Exception e)
            {
                _notifier.ShowError("Document Manager", e, "An error occurred while registering the Document Manager.\nThe Document Manager will now shut down.");
                return false;
            }
        }

        /// <summary>
        /// The listener is given _trapeze and _trapezePlugin, so this must run after Load has
        /// created both. Errors are handled in the same way as in RegisterDocMgrOk.
        /// </summary>
        private bool StartListenerOk()
        {                    
            try
            {
                string pipeName = GetPipeName();

                // Start listening for the print driver and export driver to
                // connect.
                _printerDriverListener = new PrinterDriverListener(pipeName, _notifier, _cmd, _trapeze, _trapezePlugin);
                Log.Info(string.Format("Start listening for printer on pipe \"{0}\"", pipeName));

                return true;
            }
            catch (Exception e)
            {
                _notifier.ShowError("Document Manager", e, "An error occurred while connecting to the printer driver.\nThe Document Manager will now shut down.");

                return false;
            }
        }


        /// <summary>
        /// The pipe name ends with the process's session id, so each logged-on session gets its own
        /// pipe; for example, session 1 gives \\.\pipe\RapidRedactPipe1.
        /// </summary>
        private static string GetPipeName()
        {
            int currentSessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            return string.Format(@"\\.\pipe\RapidRedactPipe{0}", currentSessionId);
        }

        /// <summary>
        /// Called from the menu's Opening event, so the menu is rebuilt from scratch each time it
        /// opens. Clearing it also discards the designer-created items. The result is Open, a
        /// separator, one item per active job, a second separator only if there was at least one
        /// such job, and then Exit. With no active jobs it is just Open, a separator and Exit.
        /// </summary>
        private void MakeMenu()
        {
            contextMenuStrip.Items.Clear();

            // The Open item is always there.
            contextMenuStrip.Items.Add(MakeMenuItem("&Open", openToolStripMenuItem_Click));
            contextMenuStrip.Items.Add(new ToolStripSeparator());

            // Add menu item for each active document.
            bool isActive = false;
            foreach (DocMgrJob job in DocMgrJob.GetAll(_notifier))
            {
                if (job.IsActive)
                {
                    contextMenuStrip.Items.Add(MakeMenuItem(job));
                    isActive = true;
                }
            }

            // Add a separator if required.
            if (isActive)
            {
                contextMenuStrip.Items.Add(new ToolStripSeparator());
            }
            
            // The Exit item is always there.
            contextMenuStrip.Items.Add(MakeMenuItem("E&xit", exitToolStripMenuItem_Click));
        }

        private static ToolStripMenuItem MakeMenuItem(string text, EventHandler onClickHandler)
        {
            return new ToolStripMenuItem(text, null, onClickHandler);
        }

        /// <summary>
        /// The job is stored in Tag so that documentToolStripMenuItem_Click can recover it from the
        /// clicked item.
        /// </summary>
        private ToolStripMenuItem MakeMenuItem(DocMgrJob job)
        {
            return new ToolStripMenuItem(job.ToolInvocation.Name, null, documentToolStripMenuItem_Click)
            {
                Tag = job
            };
        }

        /// <summary>
        /// Used by every Launcher_ handler when it is called off the form's thread. Invoke is
        /// synchronous, so the calling thread blocks until the handler finishes on the form's
        /// thread. That is why a JobID written into e there is visible to the caller once this
        /// returns.
        /// </summary>
        private void InvokeOnOwnerThread(Delegate method, object sender, EventArgs e)
        {
            Log.Info(string.Format("Invoking {0} on the thread that owns the form.", method));
            // BeginInvoke can only be done after the form creates a handle
            // or it errors. We could just call Show() but that would steal
            // focus from the client.
            // Conversely, if we block waiting for our Launcher, then we tie up
            // a user thread.
            // So we have to wait.
            while (!IsHandleCreated)
            {
                Log.Info("Waiting for form handle creation.");
                // Polls every 50 ms, with no time limit on the wait.
                Thread.Sleep(50);
            }
            // The delegate wraps the same handler that called this method. On the form's thread
            // InvokeRequired is false, so that handler now takes its else branch and does the
            // work.
            Invoke(method, new object[] { sender, e });
        }

        /// <summary>
        /// Implements the RedactFileHandler for when the event occurs, and
        /// the main window is already created.
        /// </summary>
        private int RedactFile(DestTypes allowDestinations, string sourceFilePath, bool useDefaultFolders,
                               string password, bool forceOcr, bool thenDelete, string targetsFilePath)
        {
            try
            {
                Log.Verbose(string.Format("Starting job to redact document from file \"{0}\"", sourceFilePath));
                // The job shares the form's Trapeze instance, notifier and command line.
                DocMgrJob job = new RedactFileJob(allowDestinations, sourceFilePath, useDefaultFolders, password, forceOcr,
                                                  thenDelete, targetsFilePath, _trapeze, _notifier, _cmd);
                // Returns at once, so the id below is returned before the job has run. Exceptions
                // from Start surface in RunWorkerCompleted and are only logged there, never thrown
                // back to this caller.
                RunJobInBackground(job);
                Log.Verbose(string.Format("Started job successfully, ID = \"{0}\"", job.Id));

                return job.Id;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start a job to redact file");
                // The rethrow reaches the catch in Launcher_RedactFile, which logs again and
                // leaves e.JobID unassigned.
                throw;
            }
        }

        /// <summary>
        /// Implements the RedactRecordHandler for when the event occurs, and
        /// the main window is already created.
        /// </summary>
        private int RedactRecord(DestTypes allowDestinations, string docOrigin, string filePath, bool thenDelete)
        {
            try
            {
                Log.Verbose(string.Format("Starting job to redact record {0} from file {1}", docOrigin, filePath));
                // Uses the record overload of RedactFileJob, which takes a document origin instead
                // of folder, password, OCR and targets options.
                DocMgrJob job = new RedactFileJob(allowDestinations, docOrigin, filePath, thenDelete, _trapeze, _notifier, _cmd);
                RunJobInBackground(job);
                Log.Verbose(string.Format("Started job successfully, ID = \"{0}\"", job.Id));

                return job.Id;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start a job to redact record");
                throw;
            }
        }

        /// <summary>
        /// Implements the RedactFileFromPrinterHandler for when the event
        /// occurs, and the main window is already created.
        /// </summary>
        private int RedactFileFromPrinter(DestTypes allowDestinations, string sourceFilePath, bool useDefaultFolders,
                                          string targetsFilePath, bool thenDelete)
        {
            try
            {
                Log.Verbose(string.Format("Preparing job to redact file from printer. Source path = \"{0}\"", sourceFilePath));
                // Starts nothing. It only registers a pending job and returns its id; the
                // print-driver side takes it from there.
                int jobId = RedactFromPrinterJob.AddPendingJob(allowDestinations, sourceFilePath, useDefaultFolders,
                                                               targetsFilePath, thenDelete, _notifier, _cmd);
                Log.Verbose(string.Format("Prepared job successfully, ID = \"{0}\"", jobId));

                return jobId;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start a job to redact file from printer");
                throw;
            }
        }

        /// <summary>
        /// Implements the RedactRecordFromPrinterHandler for when the event
        /// occurs, and the main window is already created.
        /// </summary>
        private int RedactRecordFromPrinter(DestTypes allowDestinations, string docOrigin, string filePath, bool thenDelete)
        {
            try
            {
                Log.Verbose(string.Format("Preparing job to redact record {0} from printer. File = \"{1}\"", docOrigin, filePath));
                // Same as RedactFileFromPrinter, but for a record identified by its document
                // origin.
                int jobId = RedactFromPrinterJob.AddPendingJob(allowDestinations, docOrigin, filePath, thenDelete, _notifier, _cmd);
                Log.Verbose(string.Format("Prepared job successfully, ID = \"{0}\"", jobId));

                return jobId;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to start a job to redact record from printer");
                throw;
            }
        }

        /// <summary>
        /// Implements the CancelPrinterJobHandler for when the event
        /// occurs, and the main window is already created.
        /// </summary>
        private void CancelPrinterJob(int jobId)
        {
            try
            {
                Log.Verbose(string.Format("Cancelling printer job {0}", jobId));
                // Removes a pending job previously created by AddPendingJob, identified by the id
                // that call returned.
                RedactFromPrinterJob.CancelPendingJob(jobId);
                Log.Verbose("Cancelled printer job successfully");
            }
            catch (Exception e)
            {
                Log.Error(e, string.Format("Failed to cancel printer job {0}", jobId));
                throw;
            }
        }

        /// <summary>
        /// Implements the ShowHelpHandler for when the event occurs, and
        /// the main window is already created.
        /// </summary>
        /// <para>We have to show our own HTML because Windows won't let us
        /// start an <c>.hlp</c> as the Launcher, even though it can be started
        /// in other circumstances.</para>
        private void ShowHelpTopics()
        {
            try
            {
                Log.Count("ShowHelpTopics");
                // An empty topic is passed to request the general help page.
                HelpHelper.ShowHelpPage("");
            }
            catch (Exception e)
            {
                // The {0} placeholder appears twice, so one blank line separates the fixed text
                // from the exception message. Unlike the other request methods, this one shows the
                // error to the user and does not rethrow.
                string message = string.Format("An error occurred when attempting to show help topics.{0}{0}{1}",
                                               Environment.NewLine, e.Message);
                _notifier.ShowError("Unable to Show Help", message);
            }
        }

        /// <summary>
        /// Implements the RedactProjectHandler for when the event occurs, and
        /// the main window is already created.
        /// </summary>
        private void RedactProject(ProjectSourceType sourceType, string sourceData)
        {
            try
            {
                Log.Verbose(string.Format("RedactProject (source = {0}, params = {1})", sourceType, sourceData));
                // The launcher is shown before the project request is broadcast.
                LauncherInvocation.ShowWelcomeLauncher(_notifier);
                LauncherInvocation.BroadcastRedactProject(sourceType, sourceData, _notifier);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during RedactProject");
                throw;
            }
        }

        /// <summary>
        /// The order of steps matters. _trapeze must exist before the checks and plug-in set-up.
        /// The plug-in is added to Controls before InitialisePlugin is called. Registration and the
        /// listener come last, because from that point on requests can arrive, and their handlers
        /// use _trapeze and _trapezePlugin. Because &amp;&amp; short-circuits, a failed
        /// registration means the listener is never started.
        /// </summary>
        private void MainDocMgrForm_Load(object sender, EventArgs e)
        {
            // Create the Trapeze API.
            _trapeze = new RapidRedactTrapeze();
            Log.Verbose("Trapeze API initialised");

            RapidRedact.RapidRedact.PerformTrimChecks(_trapeze, this);         
            RapidRedact.RapidRedact.PerformTabletChecks(this);

            // The plug-in is required for communication purposes.
            _trapezePlugin = new TrapezePlugin()
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Bottom
                          | AnchorStyles.Left | AnchorStyles.Right),
                BackColor = System.Drawing.SystemColors.ControlLight,
                Location = new System.Drawing.Point(0, 0),
                Name = "trapezePlugin",
                Size = new System.Drawing.Size(658, 615),
                TabIndex = 0,
                Visible = false
            };
            // The control stays invisible; it exists only so Trapeze has a plug-in to communicate
            // through.
            Controls.Add(_trapezePlugin);
            _trapeze.InitialisePlugin(_trapezePlugin, null, Settings.TrapezePreferencesRoot, RapidRedact.RapidRedact.ProductName);
            Log.Verbose("Trapeze plug-in initialised");

            if (Settings.DisableTrapezeDebugWarnings)
            {
                // Only the NotesSupport debug messages are turned off, and only when the setting
                // asks for it.
                _trapeze.DisableDebugMessages(Trapeze.DebugMessages.NotesSupport);
            }

            // We're not meant to be user visible.
            HideMe();
            StartIdleTimer();

            // After this point, we're ready to receive messages from the printer driver and export driver.
            if (!(RegisterDocMgrOk() && StartListenerOk()))
            {
                // Closing here still raises FormClosed, where _printerDriverListener may be null
                // if it was never created.
                Close();
            }            
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            CloseIfIdle();
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            LauncherInvocation.ShowWelcomeLauncher(_notifier);
        }

        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            MakeMenu();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LauncherInvocation.ShowWelcomeLauncher(_notifier);
        }

        /// <summary>
        /// Tag was set by MakeMenuItem(DocMgrJob), so the clicked item leads back to its job, whose
        /// tool window is then shown.
        /// </summary>
        private void documentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            (((ToolStripMenuItem)sender).Tag as DocMgrJob).ToolInvocation.Show();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Forces the launcher, review tool and scanning tool to shut down before this form
            // closes.
            LauncherInvocation.BroadcastShutDown(force: true, notifier: _notifier);
            Processes.ReviewToolInvocation.BroadcastShutDown(force: true, notifier: _notifier);
            ScanningToolInvocation.BroadcastShutDown(force: true, notifier: _notifier);

            Close();
        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
        }

        private void MainDocMgrForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every close path: the idle timeout, Exit, a shut-down request or a failed Load.
        /// </summary>
        private void MainDocMgrForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Mono's NotifyIcon does not join the form's components, so the form does not dispose it; its finaliser
            // would then hide it after the program's windows are gone.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            // Null when Load closed the form before the listener was created, or when its
            // constructor threw.
            if (_printerDriverListener != null)
            {
                _printerDriverListener.Dispose();
            }
            // _trapeze is assigned at the very start of Load, before anything there can close the
            // form.
            _trapeze.DisableLogging();
        }
        
        /// <summary>
        /// Every Launcher_ handler follows this pattern. A call from another thread is re-run on
        /// the form's thread through InvokeOnOwnerThread. On the form's thread it brings the form
        /// forward, does the work and stores any result in the event args. Exceptions are logged
        /// and swallowed, so the remote caller gets no exception, and e.JobID is left as it was.
        /// </summary>
        private void Launcher_RedactFile(object sender, RedactFileEventArgs e)
        {
            // protocol depends on us being single-threaded.
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new RedactFileHandler(Launcher_RedactFile),
                                    sender, e);
            }
            else         // Was already in main thread.
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    // Writing the id into e is how it travels back to the requester, including
                    // across the synchronous Invoke.
                    e.JobID = RedactFile(e.AllowedDestinations, e.SourceFilePath, e.UseDefaultFolders, e.Password, e.ForceOcr,
                                         e.ThenDelete, e.TargetsFilePath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Redact file\" from Launcher");
                }
            }
        }

        private void Launcher_RedactRecord(object sender, RedactRecordEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new RedactRecordHandler(Launcher_RedactRecord),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    e.JobID = RedactRecord(e.AllowedDestinations, e.DocOrigin, e.FilePath, e.ThenDelete);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Redact record\" from Launcher");
                }
            }
        }

        private void Launcher_RedactFileFromPrinter(object sender, RedactFileFromPrinterEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new RedactFileFromPrinterHandler(Launcher_RedactFileFromPrinter),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    e.JobID = RedactFileFromPrinter(e.AllowedDestinations, e.SourceFilePath, e.UseDefaultFolders,
                                                    e.TargetsFilePath, e.ThenDelete);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Redact file from printer\" from Launcher");
                }
            }
        }

        private void Launcher_RedactRecordFromPrinter(object sender, RedactRecordFromPrinterEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new RedactRecordFromPrinterHandler(Launcher_RedactRecordFromPrinter),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    e.JobID = RedactRecordFromPrinter(e.AllowedDestinations, e.DocOrigin, e.FilePath, e.ThenDelete);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Redact record from printer\" from Launcher");
                }
            }
        }

        private void Launcher_CancelPrinterJob(object sender, CancelPrinterJobEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new CancelPrinterJobHandler(Launcher_CancelPrinterJob),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    // A cancel produces no result, so nothing is written back into e.
                    CancelPrinterJob( e.JobID );
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Cancel printer job\" from Launcher");
                }
            }
        }

        private void Launcher_ShutDown(object sender, ShutDownEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new ShutDownHandler(Launcher_ShutDown),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    // A shut-down request closes the form, which runs the same FormClosed clean-up
                    // as Exit and the idle timeout.
                    Close();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handler \"Shut down\" from Launcher");
                }
            }
        }

        private void RapidRedact_ShowHelpTopics(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new ShowHelpHandler(RapidRedact_ShowHelpTopics),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    ShowHelpTopics();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Show help topics\"");
                }
            }
        }

        /// <summary>
        /// Comes from the review tool rather than the launcher, but follows the same marshalling
        /// pattern.
        /// </summary>
        private void ScanReviewTool_JobComplete(object sender, JobCompleteEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new JobCompleteHandler(ScanReviewTool_JobComplete),
                                    sender, e);
            }
            else
            {
                Log.Verbose(string.Format("Handling \"Job complete\" from Review Tool for job {0}", e.JobID));
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    // The job is marked completed before the launcher hears the result.
                    DocMgrJob.MarkAsCompleted(e.JobID);
                    LauncherInvocation.BroadcastJobComplete(e.JobID, e.Result, _notifier);
                    Log.Info("Handled \"Job complete\" successfully");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to handle \"Job complete\" from Review Tool");
                }
            }
        }

        private void Launcher_RedactProject(object sender, RedactProjectEventArgs e)
        {
            if (InvokeRequired)
            {
                InvokeOnOwnerThread(new RedactProjectHandler(Launcher_RedactProject),
                                    sender, e);
            }
            else
            {
                try
                {
                    Processes.ProcessLauncher.TrySetForegroundWindow(this);
                    RedactProject(e.SourceType, e.SourceData);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during Launcher_RedactProject");
                }
            }
        }

        /// <summary>
        /// Passed unchanged to every job and to the listener.
        /// </summary>
        private readonly DocMgrCommandLine _cmd;
        private readonly Notifier _notifier;
        /// <summary>
        /// Stays null until StartListenerOk succeeds.
        /// </summary>
        private PrinterDriverListener _printerDriverListener;
        /// <summary>
        /// Assigned in Load, not in the constructor, so request handlers depend on Load having run.
        /// </summary>
        private Trapeze _trapeze;
        private TrapezePlugin _trapezePlugin;
        /// <summary>
        /// Set when the form is constructed, so a manager that never gets a job closes about two
        /// minutes after start-up.
        /// </summary>
        private DateTime _lastBusyTime = DateTime.Now;
    }
}

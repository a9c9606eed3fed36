/*
 * Runs one scanning session. The constructor checks licences and builds a Trapeze viewer plugin
 * inside a scan view. Load adds the sidebar buttons and calls Initialise, which scans pages into a
 * uniquely named file and opens that file for review. From there the user can send the file to the
 * document manager for redaction, save it elsewhere, or discard it; closing asks about unsaved
 * pages unless the work was handed off or the shutdown was forced. When a licence check fails,
 * _trapezePlugin stays null, and Load, Initialise and FormClosing use that null to take the
 * unlicensed path. Window placement and thumbnail pane visibility are kept between runs through
 * sticky settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;
using OCL_Licensing;
using OCL_Trapeze;
using OCL_UI;
using RapidRedactShared;
using RapidRedactSharedUI;
using ScanningTool.Views;

namespace ScanningTool
{
    public partial class MainScanningForm : OdlMainForm
    {
        /// <summary>
        /// The view whose placeholder panel hosts the Trapeze plugin; Load wires its Finished
        /// scanning and Close buttons.
        /// </summary>
        private readonly ScanView _scanView = new ScanView();
        /// <summary>
        /// File the scanner writes into. It is opened for review and passed to the document manager
        /// on finishing. It is deleted after a successful Save As, on discard, or when the scan
        /// produced an empty file.
        /// </summary>
        private readonly string _scannedDocPath;
        private readonly Trapeze _trapeze;
        /// <summary>
        /// Stays null when either licence check in the constructor returns early.
        /// </summary>
        private readonly TrapezePlugin _trapezePlugin;
        /// <summary>
        /// Created in Initialise only after the plugin is initialised; LocationChanged checks it
        /// for null because that event can fire before then.
        /// </summary>
        private ScanningPlugin _scanningPlugin;
        private readonly RapidRedact.Notifier _notifier;
        private readonly RapidRedact.DocumentManagerInvocation _documentManager;
        private readonly RapidRedact.DestTypes _allowedDestinations;
        /// <summary>
        /// Persisted thumbnail pane visibility, true by default; it is applied after the scan opens
        /// and saved back in FormClosing.
        /// </summary>
        private readonly StickyBool _stickyThumbsVisible = new StickyBool("Thumbnails visible in scanning tool", true);
        /// <summary>
        /// Cleared on the first Activated event; nothing else reads it.
        /// </summary>
        private bool _firstActivation = true;
        /// <summary>
        /// Follows whether the Finished scanning button is enabled; while it is true, closing asks
        /// whether to save the scanned pages.
        /// </summary>
        private bool _hasUnsavedWork;
        private bool _stickyWindowRestored; // to prevent location changed event from overwriting items before they've been restored
        private DateTime _contextMenuLastClosedWhen;  // used to manage showing context menu when Menu button is down
        private OdlButton menuButton;
        /// <summary>
        /// True only while ScanPages runs; FormClosing cancels any close during that time.
        /// </summary>
        private bool _isScanningPages;
        /// <summary>
        /// Last window state other than Minimized, recorded by Resize and put back by Activated.
        /// </summary>
        private FormWindowState _savedState;


        public MainScanningForm()
        {
            InitializeComponent();

            TitleBar.AddBranding(SharedResources.objective_redact_logo);
            RapidRedact.CustomisationHelper.Customise(this);

            BackColor = Theme.Current.Layer1BGC;
            ThemeHelper.InitializeMenu(pluginToolbarContextMenuStrip);

            // If the licence checks don't go through this this means that the user has either
            // tried to dodge the licence checks or there was an error. Whichever, it's time to exit
            // this dialog.
            if (!RapidRedact.LicenseHelper.LicenceChecksOutOk(this, false))
            {
                // Returning here leaves the plugin and the other readonly fields null, so Load
                // adds no sidebar buttons and Initialise shows the not-licensed title.
                SetFinishedScanningButtonState(false,
                    "A valid license is required in order to redact documents.");
                return;
            }

            // Is scanning licensed?
            if (!RapidRedact.Feature.Scanning.Licensed)
            {
                // Same early exit as above, for a licence without the scanning feature.
                SetFinishedScanningButtonState(false,
                    "A license that includes the \"Scanning\" feature is required to scan documents.");
                return;
            }


            new RapidRedact.OncePerRapidRedactInstall().CheckForFirstRun(this);

            _scannedDocPath = FileHelper.CreateUniqueFilePath(RapidRedact.Settings.ScannedDocsFolderPath, "Scanned pages");
            _trapeze = new RapidRedact.RapidRedactTrapeze();
            // The plugin is parented to the scan view's placeholder panel, and the view is then
            // given the plugin.
            _trapezePlugin = RapidRedact.RapidRedact.MakeTrapezePlugin(this, _trapeze, _scanView.PluginPlaceholderPanel);
            _scanView.SetTrapezePlugin(_trapezePlugin);

            _notifier = new RapidRedact.MessageBoxNotifier(this);
            // Destinations the document manager may offer when the finished scan is sent for
            // redaction.
            _allowedDestinations = RapidRedact.DestTypes.RemoteClient | RapidRedact.DestTypes.HostedClient | RapidRedact.DestTypes.Embedded;
            _documentManager = new RapidRedact.DocumentManagerInvocation(_notifier);

            // Disabled until a non-empty scan has been opened; this also keeps _hasUnsavedWork
            // false, so closing before then does not prompt.
            SetFinishedScanningButtonState(false, "Please scan the document before proceeding to redaction.");

            RapidRedact.CustomisationHelper.Customise(this);
        }

        private void Initialise()
        {
            // The constructor stopped at a licence check, so there is nothing to initialise or
            // scan.
            if (_trapezePlugin == null)
            {
                Text = string.Format("{0} - Scanning Not Licensed", RapidRedact.RapidRedact.ShortProductName);
                SetFinishedScanningButtonState(false, "A license with the \"Scanning\" feature enabled is required to proceed with scanning.");
                return;
            }

            // The form stays disabled for the whole plugin set-up and scan; the finally block
            // re-enables it even if set-up throws.
            Enabled = false;
            try
            {
                // The plugin is initialised with its preferences before ConfigureTrapezePlugin and
                // ScanningPlugin use it.
                _trapeze.InitialisePlugin(_trapezePlugin, "ScanningPlugin.ini", RapidRedact.Settings.TrapezePreferencesRoot, RapidRedact.RapidRedact.ProductName);
                ConfigureTrapezePlugin(RapidRedact.LicenseHelper.Current);

                _scanningPlugin = new ScanningPlugin(_trapezePlugin, _notifier);
                ConfigureScanningPlugin();

                // Lets the document manager ask this form to close through docMgr_ShutDown, which
                // may be called from another thread.
                RapidRedact.ScanningToolProxy.RegisterServer(docMgr_ShutDown);

                // Runs synchronously inside the disabled section, so the form is not re-enabled
                // until scanning and opening have finished.
                InitiateScanning();
            }
            finally
            {
                Enabled = true;
            }
        }

        private void ConfigureTrapezePlugin(LorrovikLicence licence)
        {
            // Annotation and exemption-code commands are disabled, and OCR and the plugin's own
            // About box are removed. The four page-insert commands are enabled only when the
            // licence has the InsertPages feature.
            _trapezePlugin.Enable(Command.AllAnnotationCommands, false);
            _trapezePlugin.KeepRedactedPages = false;
            _trapezePlugin.Enable(Command.AllExemptionCodeCommands, false);
            _trapezePlugin.Remove(Command.AllOcrCommands);
            _trapezePlugin.Enable(Command.InsertPageBefore, RapidRedact.Feature.InsertPages.IsEnabled(licence));
            _trapezePlugin.Enable(Command.InsertPageAfter, RapidRedact.Feature.InsertPages.IsEnabled(licence));
            _trapezePlugin.Enable(Command.ThumbInsertPageBefore, RapidRedact.Feature.InsertPages.IsEnabled(licence));
            _trapezePlugin.Enable(Command.ThumbInsertPageAfter, RapidRedact.Feature.InsertPages.IsEnabled(licence));
            _trapezePlugin.Remove(Command.ShowAboutBox);
        }


        private void ConfigureScanningPlugin()
        {
            // Routes the plugin's About, Help and toolbar-menu events to this form, so they open
            // the same About form, help topics and context menu as the sidebar does.
            _scanningPlugin.ConfigureForRapidRedact();
            _scanningPlugin.SetAboutBoxEventHandler(plugin_AboutBox);
            _scanningPlugin.SetHelpTopicsEventHandler(plugin_ShowHelpTopics);
            _scanningPlugin.SetToolbarMenuEventHandler(plugin_ShowToolbarMenu);
        }


        private void InitiateScanning()
        {
            // The profile is disposed when the using block ends, after scanning has finished.
            using (var profile = GetDefaultProfile())
            {
                try
                {
                    // The finally block resets the flag even if ScanPages throws, so FormClosing
                    // does not go on refusing to close.
                    _isScanningPages = true;
                    profile.ShowContinueScanDialog = false;
                    profile.ScanPages(this, true, _scannedDocPath);
                }
                finally
                {
                    _isScanningPages = false;
                }
            }

            // A zero-length file is treated as no pages scanned: the file is removed and the form
            // closes.
            var scannedFileInfo = new FileInfo(_scannedDocPath);
            if (scannedFileInfo.Length == 0)
            {
                FileHelper.DeleteFile(_scannedDocPath);
                // Queuing the Close, rather than calling it here, makes it run after this method
                // and Initialise have returned.
                BeginInvoke(new MethodInvoker(Close)); // once Initialise enables the form again: Mono ignores Close on a disabled form
                return;
            }

            try
            {
                // Opens the scanned file at page 1.
                _trapezePlugin.Open(_scannedDocPath, false, 1);
                _trapezePlugin.ThumbnailPaneVisible = _stickyThumbsVisible.Value;
                // Enabling Finished scanning also sets _hasUnsavedWork, so from here on closing
                // prompts to save.
                SetFinishedScanningButtonState(true, "Click to stop scanning and start redacting this document.");
            }
            catch (Exception ex)
            {
                // On failure the button stays disabled and _hasUnsavedWork stays false, so a later
                // close does not prompt.
                _notifier.ShowError("Scanning Pages", ex, "A problem occurred while scanning pages.");
            }
        }


        private ScannerProfile GetDefaultProfile()
        {
            // The profile is read from a fixed subfolder of the scanner profiles root; the caller
            // owns it and disposes it.
            string profileFolder = Path.Combine(RapidRedact.Settings.ScannerProfilesRoot, "{1B0688D8-DF71-4a8a-B0FD-E118A45755F4}");
            var profile = ScannerProfile.OpenRegOrFile(_trapeze, profileFolder, 1);
            profile.Name = "Scan New Document for Redaction";
            return profile;
        }


        private void SetFinishedScanningButtonState(bool enabled, string toolTipText)
        {
            // The only place _hasUnsavedWork becomes true, which ties the save prompt to the
            // button state.
            _hasUnsavedWork = enabled;
            SetControlState(_scanView.FinishedScanningButton, enabled, toolTipText);
        }

        private void SetControlState(Control control, bool enabled, string toolTipText)
        {
            control.Enabled = enabled;
            toolTip.SetToolTip(control, toolTipText);
        }


        private bool SaveWorkOk()
        {
            // When nothing was opened, the work was already handed off, or the shutdown was
            // forced, the form closes without asking.
            if (!_hasUnsavedWork)
            {
                return true;
            }

            string question = "Save the scanned pages?";
            string caption = string.Format("{0} Scanning", RapidRedact.RapidRedact.ShortProductName);
            var icon = MessageBoxIcon.Warning;

            // Yes runs Save As and allows the close only if a path was chosen and the save
            // succeeded. No closes the document and deletes the scan file. Cancel, or any other
            // answer, keeps the form open.
            var answer = _notifier.AskSave(caption, question, null, icon);
            switch (answer)
            {
                case DialogResult.Yes:
                    return SaveScannedPagesOk();
                case DialogResult.No:
                    DiscardScannedPages();
                    return true;
                case DialogResult.Cancel:
                    return false;
                default:
                    Log.Error(string.Format("Unexpected dialog result when closing main scanning form: {0}", answer));
                    return false;
            }
        }


        private bool SaveScannedPagesOk()
        {
            // A cancelled dialog gives null, which cancels the close.
            string savePath = GetSavePath();
            if (savePath == null)
            {
                return false;
            }

            bool failed;
            // The failed flag reports a save error without throwing; the working file is then
            // kept.
            _trapezePlugin.SaveAs(savePath, out failed);
            if (failed)
            {
                return false;
            }

            // The pages now live at savePath, so the working file is removed.
            FileHelper.DeleteFile(_scannedDocPath);
            return true;
        }


        private void DiscardScannedPages()
        {
            // The document is closed in the viewer before its file is deleted.
            _trapezePlugin.CloseDocument(false);
            FileHelper.DeleteFile(_scannedDocPath);
        }


        private string GetSavePath()
        {
            // Remembers the last save location between runs, starting from the user's personal
            // documents folder.
            var pathSetting = new StickyPath("Scanned document", Environment.SpecialFolder.Personal);
            saveScannedFileDialog.InitialDirectory = pathSetting.Value;
            saveScannedFileDialog.FileName = "Scanned document";

            var result = saveScannedFileDialog.ShowDialog(this);
            // Only Cancel counts as no choice; any other result uses the dialog's file name.
            if (result == DialogResult.Cancel)
            {
                return null;
            }

            string savePath = saveScannedFileDialog.FileName;
            // The full chosen file path is stored as the sticky value, and the next call uses it
            // as the initial directory.
            pathSetting.Value = savePath;
            return savePath;
        }


        private static void CheckLoggingLevel()
        {
            // Read again on every activation.
            Log.Level = RapidRedact.Settings.LoggingLevel;
        }

        private void plugin_AboutBox(object sender, EventArgs e)
        {
            ShowAboutBox();
        }

        private void plugin_ShowHelpTopics(object sender, EventArgs e)
        {
            ShowHelpTopics();
       }

        private void plugin_ShowToolbarMenu(object sender, EventArgs e)
        {
            // Anchored at the plugin's top-left corner.
            var showAt = new Point(0, 0);
            pluginToolbarContextMenuStrip.Show(_trapezePlugin, showAt);
        }

        private void docMgr_ShutDown(object sender, RapidRedact.ShutDownEventArgs e)
        {
            // Invoke reruns this handler on the UI thread and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke(new RapidRedact.ShutDownHandler(docMgr_ShutDown), new object[] { sender, e });
                return;
            }

            try
            {
                // Save any work if necessary and shut down
                if (e.Force)
                {
                    // If we're forced then just close
                    _hasUnsavedWork = false;
                }
                // Close goes through FormClosing. Without Force the user may still be asked to
                // save and can cancel. During a scan the close is always cancelled.
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to handle \"Shut down\" from Document Manager");
            }
        }

        private void ShowAboutBox()
        {
            // The About form is given the Trapeze instance and is disposed after it closes.
            using (var form = new RapidRedact.AboutForm(_trapeze))
            {
                form.ShowDialog(this);
            }
        }


        private void ShowHelpTopics()
        {
            _documentManager.ShowHelpTopics();
        }


        private void SendDocumentToDocumentManager()
        {
            // Changes made in the viewer are written back to the scan file first, so the document
            // manager receives them.
            if (_trapezePlugin.DocumentChanged)
            {
                _trapezePlugin.Save();
            }

            // The document is closed in the viewer before its path goes to the document manager.
            _trapezePlugin.CloseDocument(false);
            _documentManager.RedactFile(this, _allowedDestinations, _scannedDocPath, false, true);
            // Cleared only after RedactFile returns, so the Close in FinishedScanningButton_Click
            // does not prompt. If RedactFile throws, the flag stays set.
            _hasUnsavedWork = false;
        }


        private void MainScanningForm_Load(object sender, EventArgs e)
        {
            if (RapidRedact.Settings.RememberWindowPositions)
            {
                // Location is restored first, so MaximizedBounds is computed from the restored
                // position before the size is applied.
                StickyWindow.RestoreLocation(this);
                MaximizedBounds = OdlTitleBar.RefreshMaxFormSize(this);
                StickyWindow.RestoreSize(this);
                TitleBar.RefreshMaxRestoreIcon();
            }
            // Set only now, so LocationChanged events raised by the restore above do not recompute
            // MaximizedBounds.
            _stickyWindowRestored = true;

            // Show the view in the main area.
            ViewsArea.Show(_scanView);


            // Menu, help and about need what the constructor makes once past the licence checks
            if (_trapezePlugin != null)
            {
                // Add the menu/context button to top
                var buttonParams = new OdlSidebarButtonParams("menuButton", MenuButton_Click, buttonImageList.Images[0], buttonImageList.Images[1]);
                // Kept in a field because MenuButton_Click anchors the context menu to this
                // button.
                menuButton = Sidebar.AddButtonToTop(buttonParams);
                toolTip.SetToolTip(menuButton, "Menu");


                // Add the help and about buttons to bottom
                buttonParams = new OdlSidebarButtonParams("helpButton", helpToolStripMenuItem_Click, SharedResources.help_16, SharedResources.help_16_hot);
                var helpButton = Sidebar.AddButtonToBottom(buttonParams);
                toolTip.SetToolTip(helpButton, "Help");

                buttonParams = new OdlSidebarButtonParams("aboutButton", aboutToolStripMenuItem_Click, SharedResources.about_16, SharedResources.about_16_hot);
                var aboutButton = Sidebar.AddButtonToBottom(buttonParams);
                toolTip.SetToolTip(aboutButton, "About");
            }


            // Wire up controls
            _scanView.FinishedScanningButton.Click += FinishedScanningButton_Click;
            _scanView.CloseButton.Click += CloseButton_Click;

            // Called last, after the view is shown and the buttons are wired, because it runs the
            // scan synchronously and may queue a Close.
            Initialise();
        }


        private void MainScanningForm_Resize(object sender, EventArgs e)
        {
            // Minimized is skipped, so Activated always has a state to go back to.
            if (WindowState != FormWindowState.Minimized)
            {
                _savedState = WindowState;
            }
        }

        private void MainScanningForm_Activated(object sender, EventArgs e)
        {
           // Another executable could have changed the logging level
            CheckLoggingLevel();

            // Restore the previous window state that Trapeze would have changed when it's about dialog
            // blew up.
            if (WindowState == FormWindowState.Minimized)
            {
                // Puts back the last state recorded by Resize.
                WindowState = _savedState;
            }

            // That's all we need to do on subsequent activations
            if (!_firstActivation)
            {
                return;
            }
            _firstActivation = false;
        }

        private void MenuButton_Click(object sender, EventArgs e)
        {
            // A click on the button while the menu is open first closes the menu, then arrives
            // here. Any click within 500 ms of the Closed event is ignored so the menu does not
            // reopen. Example: the menu closes at t, a click at t+200 ms is ignored, and a click
            // at t+600 ms shows the menu.
            if (DateTime.Now < _contextMenuLastClosedWhen.AddMilliseconds(500))
            {
                // The context menu has been clicked out of existence just now.
                return;
            }

            // 46 pixels to the right of the menu button's top-left corner.
            var showAt = new Point(46, 0);
            pluginToolbarContextMenuStrip.Show(menuButton, showAt);
        }


        private void pluginToolbarContextMenuStrip_Opening(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            // Brings the enabled and checked states up to date each time the menu opens, so they
            // match the current page, zoom and thumbnail pane.
            UpdateToolbarMenu();
        }

        private void pluginToolbarContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Read by the 500 ms check in MenuButton_Click.
            _contextMenuLastClosedWhen = DateTime.Now;
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.Print, false);
        }

        private void previousPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.PreviousPage, false);
        }

        private void nextPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.NextPage, false);
        }

        private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.ZoomIn, false);
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.ZoomOut, false);
        }

        private void zoomFitToWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Changes ZoomFit, which GetCurrentZoomMenuItem reads to tick this item the next time
            // the menu opens.
            _trapezePlugin.ZoomFit = TrapezePlugin.ZoomFitTo.Window;
        }

        private void zoomFitToWidthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFit = TrapezePlugin.ZoomFitTo.Width;
        }

        private void zoomFitToHeightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFit = TrapezePlugin.ZoomFitTo.Height;
        }

        private void zoomReduceToWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFit = TrapezePlugin.ZoomFitTo.ReduceToWindow;
        }

        private void zoom25ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // These factors are the exact keys of the zoom lookup. A factor reached by zooming in
            // or out that is not a key gives no current item, and the earlier ticks are then left
            // as they were.
            _trapezePlugin.ZoomFactor = 0.25;
        }

        private void zoom50ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFactor = 0.50;
        }

        private void zoom75ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFactor = 0.75;
        }

        private void zoom100ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFactor = 1;
        }

        private void zoom200ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFactor = 2;
        }

        private void zoom400ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.ZoomFactor = 4;
        }

        private void rotateLeftToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.RotatePageLeft, false);
        }

        private void rotateInvertToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.RotatePageInvert, false);
        }

        private void rotateRightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.RotatePageRight, false);
        }

        private void viewThumbnailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.ShowThumbnailPane, false);
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.Undo, false);
        }

        private void dragToolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Drag is the only tool set from this menu, and UpdateToolbarMenu always ticks it.
            _trapezePlugin.CurrentTool = TrapezePlugin.ImageTool.Drag;
        }

        private void appendScanPagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.ScanAppend, false);
        }

        private void deletePageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.DeletePage, false);
        }

        private void deskewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.DeskewPage, false);
        }

        private void despeckleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _trapezePlugin.Execute(Command.DespecklePage, false);
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowHelpTopics();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAboutBox();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FinishedScanningButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count("FinishedScanningButton_Click");
                // If sending throws, Close is skipped and the error is shown, so the form stays
                // open with its work.
                SendDocumentToDocumentManager();
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during FinishedScanningButton_Click");
                _notifier.ShowError("Finished Scanning", ex, "A problem occurred sending the scanned pages for redaction.");
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("CloseButton_Click");
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during CloseButton_Click");
            }
        }

        private void MainScanningForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Log.Verbose("MainScanningForm_FormClosing");

                // Closing is refused while a scan is running, or when SaveWorkOk reports a cancel
                // or a failed save.
                if (_isScanningPages || !SaveWorkOk())
                {
                    e.Cancel = true;
                    return;
                }

                if (_trapezePlugin != null)
                {
                    // Thumbnail visibility is read before ShutDown.
                    _stickyThumbsVisible.Value = _trapezePlugin.ThumbnailPaneVisible;
                    _trapezePlugin.ShutDown();
                }

                // Set explicitly so a close allowed here goes ahead.
                e.Cancel = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during MainScanningForm_FormClosing");
            }
        }

        private void MainScanningForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stores window placement; Load reads it back when remembering window positions is
            // enabled.
            StickyWindow.Store(this);
        }

        private void MainScanningForm_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // only update maxx/maxy if user has moved the window - we don't want to override restore values.
                if (_stickyWindowRestored)
                {
                    MaximizedBounds = OdlTitleBar.RefreshMaxFormSize(this);
                }

                // Keep the tool popup window in the correct place relative to the tabs, if it's visible.
                if (_scanningPlugin != null)
                {
                    // Moves the tool popup along with the form.
                    _scanningPlugin.RefreshToolPopupLocation();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to handle location changed event");
            }
        }
    }
}

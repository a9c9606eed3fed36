using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact.Licence_dialogs;
using ScanningTool;
using ScanningTool.Views;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The Scanning Tool's jobs. The licence refuses here, so each test starts the form (the licence dialog is
    /// cancelled) and then does what its constructor does after the checks; DocMgr is a DocumentManagerProxy
    /// served by this process. The scanner stand-in scans the page images of a folder made per test.
    /// </summary>
    public class ScanningToolTests : IDisposable
    {
        /// <summary>
        /// Finds public and non-public members, both instance and static, for the reflection
        /// helpers.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Each test instance gets its own scanner folder, deleted in Dispose.
        /// </summary>
        private readonly string scannerFolder = Path.Combine(Path.GetTempPath(), "scanner-" + Guid.NewGuid().ToString("N"));
        private readonly AnswerNotifier notifier = new AnswerNotifier();
        /// <summary>
        /// One stack trace is kept for each time the licence dialog opened, showing which call path
        /// asked for it.
        /// </summary>
        private readonly List<StackTrace> licenceRefusals = new List<StackTrace>();
        private MainScanningForm form;
        private TrapezePlugin viewer;
        private string scanPath;

        public ScanningToolTests()
        {
            Directory.CreateDirectory(scannerFolder);
            // The environment variable is process-wide and names this test's folder.
            Environment.SetEnvironmentVariable("RAPIDREDACT_SCANNER_FOLDER", scannerFolder);
        }

        [Fact]
        public void StartRefusedByLicenceShowsNotLicensedAndClosesCleanly()
        {
            // The constructor's licence dialog is cancelled by AnswerDialogs.
            using (AnswerDialogs())
                form = new MainScanningForm();
            form.Show();
            Pump();

            Assert.Contains("Scanning Not Licensed", form.Text);
            Assert.Empty(form.Sidebar.Controls); // menu, help and about need what the refused start did not make
            // The finished-scanning button stays disabled when the start is refused.
            Assert.False(((ScanView)Get(form, "_scanView")).FinishedScanningButton.Enabled);
            // The close handler is called directly, as if the button were clicked.
            Call(form, "CloseButton_Click", form, EventArgs.Empty);
            Pump();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ScanShowsTheScannerPagesInTheViewer()
        {
            StartBehindLicence(pages: 2);

            // Two page images give a two-page document, opened at page 1.
            Assert.Equal(2, viewer.PageCount);
            Assert.Equal(1, viewer.CurrentPageNum);
            // The scan on disk holds the same two pages.
            using (var scan = TiffDocument.OpenExisting(scanPath, false))
                Assert.Equal(2, scan.PageCount);
            Assert.True(((ScanView)Get(form, "_scanView")).FinishedScanningButton.Enabled);
            new ScanningPlugin(viewer, notifier).Dispose(); // the scanning view opened again
        }

        [Fact]
        public void EmptyScanClosesTheTool()
        {
            StartBehindLicence(pages: 0);

            // Nothing scanned means the tool closes and removes its empty scan file.
            Assert.True(form.IsDisposed || !form.Visible);
            Assert.False(File.Exists(scanPath));
        }

        [Fact]
        public void FinishedScanningSavesTheScanAndSendsItToDocMgr()
        {
            StartBehindLicence(pages: 1);
            // The one page is rotated before sending.
            Call(form, "rotateRightToolStripMenuItem_Click", form, EventArgs.Empty);

            using (AnswerDialogs())
                Call(form, "FinishedScanningButton_Click", form, EventArgs.Empty);

            // Pages are made 400×600, so after a right turn the saved page is 600×400, wider than
            // tall.
            using (var page = new Bitmap(scanPath))
                Assert.True(page.Width > page.Height); // the rotated page was saved before sending
            // The request reached DocumentManagerInvocation.RedactFile, whose licence check refuses here.
            string refusal = Assert.Single(licenceRefusals).ToString();
            Assert.Contains("DocumentManagerInvocation.RedactFile", refusal);
            Assert.Contains("MainScanningForm.SendDocumentToDocumentManager", refusal);
            // The viewer is emptied after the scan is handed over.
            Assert.Equal(0, viewer.PageCount);
        }

        [Fact]
        public void MenuCommandsReachTheViewer()
        {
            StartBehindLicence(pages: 2);

            Call(form, "nextPageToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(2, viewer.CurrentPageNum);
            Call(form, "zoom50ToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(0.5, viewer.ZoomFactor);
            Call(form, "zoomFitToWidthToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(TrapezePlugin.ZoomFitTo.Width, viewer.ZoomFit);
            // A new image is put in the scanner folder, so appending adds one page: 2 + 1 = 3.
            MakePages(1, "appended");
            Call(form, "appendScanPagesToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(3, viewer.PageCount);
            Call(form, "deletePageToolStripMenuItem_Click", form, EventArgs.Empty);
            Assert.Equal(2, viewer.PageCount);
            Call(form, "rotateLeftToolStripMenuItem_Click", form, EventArgs.Empty);
            // Rotating marks the document as changed.
            Assert.True(viewer.DocumentChanged);
            // The remaining commands are only run, to see that none of them throws.
            foreach (string item in new[] { "viewThumbnails", "undo", "dragTool", "deskew", "despeckle", "print" })
                Call(form, item + "ToolStripMenuItem_Click", form, EventArgs.Empty);
        }

        [Fact]
        public void CloseCancelKeepsTheToolOpenWithItsScan()
        {
            StartBehindLicence(pages: 1);
            // Cancel is the answer to the close question.
            notifier.Answer = DialogResult.Cancel;

            Call(form, "CloseButton_Click", form, EventArgs.Empty);
            Pump();

            // Exactly one question was asked, and the tool stays open with its scan still on disk.
            Assert.Single(notifier.Asked);
            Assert.False(form.IsDisposed);
            Assert.True(new FileInfo(scanPath).Length > 0);
        }

        [Fact]
        public void CloseSaveWritesTheScanWhereTheUserChose()
        {
            StartBehindLicence(pages: 2);
            // Yes means save, which opens the save dialog filled in by AnswerDialogs.
            notifier.Answer = DialogResult.Yes;
            string chosen = Path.Combine(scannerFolder, "My scan.tif");

            using (AnswerDialogs(saveAs: chosen))
                Call(form, "CloseButton_Click", form, EventArgs.Empty);
            Pump();

            Assert.True(form.IsDisposed);
            using (var saved = TiffDocument.OpenExisting(chosen, false))
                Assert.Equal(2, saved.PageCount);
            // After saving elsewhere, the temporary scan file is deleted.
            Assert.False(File.Exists(scanPath));
        }

        [Fact]
        public void CloseDontSaveDropsTheScan()
        {
            StartBehindLicence(pages: 1);
            // No means discard: the form closes and the scan file is deleted.
            notifier.Answer = DialogResult.No;

            Call(form, "CloseButton_Click", form, EventArgs.Empty);
            Pump();

            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(scanPath));
        }

        [Fact]
        public void HelpAsksDocMgrToShowHelp()
        {
            StartBehindLicence(pages: 1);
            // HelpRequests is a static counter, so the test compares against its value beforehand.
            int before = TestDocMgr.HelpRequests;

            Call(form, "helpToolStripMenuItem_Click", form, EventArgs.Empty);

            Assert.Equal(before + 1, TestDocMgr.HelpRequests);
        }

        [Fact]
        public void ShutDownFromDocMgrClosesTheTool()
        {
            StartBehindLicence(pages: 1);

            // A forced shut-down, as DocMgr would send, reaches this process's own form.
            new ScanningToolInvocation(Process.GetCurrentProcess(), notifier).ShutDown(true);
            // Messages are pumped in 50 ms slices for up to 100 rounds (about 5 s) until the form
            // is disposed.
            for (int i = 0; i < 100 && !form.IsDisposed; i++)
                Pump(50);

            Assert.True(form.IsDisposed);
            // A forced shut-down closes without asking about saving.
            Assert.Empty(notifier.Asked);
            FileHelper.DeleteFile(scanPath); // a forced shut-down leaves the scan in the scanned documents folder
        }

        public void Dispose()
        {
            if (form != null && !form.IsDisposed)
            {
                // No is answered to the save question, so closing neither blocks on a dialog nor
                // saves.
                notifier.Answer = DialogResult.No;
                form.Close();
                Pump();
            }
            if (scanPath != null)
                FileHelper.DeleteFile(scanPath);
            // The tool runs once a process: let the next test's form start afresh.
            IChannel channel = ChannelServices.GetChannel("RR_Scanning_Tool_" + Process.GetCurrentProcess().Id);
            if (channel != null)
                ChannelServices.UnregisterChannel(channel);
            // The remoting URI table is reached through reflection, and the "Scanning" entry is
            // removed so the next form can publish it again.
            var services = (System.Collections.Hashtable)typeof(RemotingServices).GetField("uri_hash", Members)?.GetValue(null); // Mono's table
            lock (services)
                services.Remove("Scanning");
            // The static shut-down event is cleared, so the next form makes a fresh one.
            typeof(ScanningToolProxy).GetField("shutDownEvent", Members).SetValue(null, null);
            Directory.Delete(scannerFolder, true);
        }

        /// <summary>Starts the form, then does what its constructor does after the licence checks, and shows it (which scans).</summary>
        private void StartBehindLicence(int pages)
        {
            MakePages(pages, "page");
            using (AnswerDialogs())
                form = new MainScanningForm();
            // Refusals recorded while the constructor ran are dropped, so tests count only later
            // ones.
            licenceRefusals.Clear();

            new OncePerRapidRedactInstall().CheckForFirstRun(form);
            // A unique path in the scanned-documents folder, which Dispose deletes.
            scanPath = FileHelper.CreateUniqueFilePath(Settings.ScannedDocsFolderPath, "Scanned pages");
            Set(form, "_scannedDocPath", scanPath);
            var trapeze = new RapidRedactTrapeze();
            Set(form, "_trapeze", trapeze);
            var scanView = (ScanView)Get(form, "_scanView");
            // The viewer is placed in the scan view's placeholder panel.
            viewer = global::RapidRedact.RapidRedact.MakeTrapezePlugin(form, trapeze, scanView.PluginPlaceholderPanel);
            Set(form, "_trapezePlugin", viewer);
            scanView.SetTrapezePlugin(viewer);
            Set(form, "_notifier", notifier);
            Set(form, "_allowedDestinations", DestTypes.RemoteClient | DestTypes.HostedClient | DestTypes.Embedded);
            // DocMgr is reached through a test invocation of this process's own proxy.
            Set(form, "_documentManager", TestDocMgr.Invocation(notifier));
            // The finished button starts disabled, with the message shown until a scan exists.
            Call(form, "SetFinishedScanningButtonState", false, "Please scan the document before proceeding to redaction.");

            // Showing the form starts the scan. Pumping lets it finish.
            form.Show();
            Pump();
        }

        /// <summary>
        /// Each page is 400×600 white with a black bar at y = 40 × i, so page 1 has it at 40 and
        /// page 2 at 80. The pages are saved as name1.png, name2.png and so on.
        /// </summary>
        private void MakePages(int count, string name)
        {
            for (int i = 1; i <= count; i++)
                using (var page = new Bitmap(400, 600))
                {
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        g.FillRectangle(Brushes.Black, 40, 40 * i, 300, 30);
                    }
                    page.Save(Path.Combine(scannerFolder, $"{name}{i}.png"));
                }
        }

        /// <summary>
        /// Answers the modal dialogs that open while in use: cancels the licence dialog (recording where it was
        /// asked from) and enters a file name in the save dialog.
        /// </summary>
        private IDisposable AnswerDialogs(string saveAs = null)
        {
            // Answered forms are remembered so later ticks do not handle the same dialog twice.
            var answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread, even inside a modal dialog's loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !answered.Contains(f)).ToList())
                {
                    if (dialog is FormEnterSubscription)
                    {
                        // The stack trace records which call path opened the licence dialog.
                        licenceRefusals.Add(new StackTrace());
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                    else if (saveAs != null && dialog.Text == "Save Scanned Pages")
                    {
                        // The exact-type check skips controls derived from ComboBox. The editable
                        // drop-down is the file-name box.
                        Controls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = saveAs;
                        Controls(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    }
                    else
                    {
                        // Other forms are not marked answered, so later ticks look at them again.
                        continue;
                    }
                    answered.Add(dialog);
                }
            };
            timer.Start();
            // The timer is returned as the IDisposable. Disposing it stops the answering.
            return timer;
        }

        /// <summary>
        /// Yields every descendant depth-first: each child, then its own descendants.
        /// </summary>
        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Processes window messages for the given time, sleeping 10 ms between rounds.
        /// </summary>
        private static void Pump(int milliseconds = 500)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static FieldInfo Field(Type type, string name)
        {
            // GetField does not return private fields declared on base classes, so each base type
            // is searched in turn.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }

        private static object Get(object target, string name) => Field(target.GetType(), name).GetValue(target);

        private static void Set(object target, string name, object value) => Field(target.GetType(), name).SetValue(target, value);

        /// <summary>
        /// Handlers are looked up on the runtime type only.
        /// </summary>
        private static object Call(object target, string name, params object[] args) => target.GetType().GetMethod(name, Members).Invoke(target, args);

        /// <summary>Answers the questions the form asks through its notifier.</summary>
        private sealed class AnswerNotifier : Notifier
        {
            /// <summary>
            /// No is the default answer, so questions nobody set up discard rather than save.
            /// </summary>
            public DialogResult Answer = DialogResult.No;
            public readonly List<string> Asked = new List<string>();

            /// <summary>
            /// Messages are dropped. Only questions matter to these tests.
            /// </summary>
            protected override void ShowMessage(string title, string text, OCL_Logging.LogLevels level, string errorId)
            {
            }

            protected override DialogResult ShowQuestion(string title, string question, string preamble, MessageBoxButtons buttons,
                MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string button1Text = null, string button2Text = null, string button3Text = null)
            {
                // Each question is recorded, and the preset Answer is returned whatever buttons
                // were offered.
                Asked.Add(question);
                return Answer;
            }
        }
    }
}

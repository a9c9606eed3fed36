/*
 * Drives the command-line launcher's MainForm without its licence check. StartBehindLicenceCheck
 * unhooks MainForm_Load, puts in the notifier and the viewer engine that Load would have set, and
 * calls MainForm_Activated. CloseDialogs runs an action while a UI timer records and cancels any
 * usage or licence dialog it opens. Tests cover the help and usage screens, parse errors, switch
 * parsing with the password kept out of the log, errors for missing files and records, debug mode,
 * and a print job sent through a separately started DocMgr process. Process-wide settings that a
 * test changes are put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommandLineLauncher;
using RapidRedact.Licence_dialogs;
using OCL_Logging;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The Command-line Launcher (RapidRedactLauncher.exe). The licence check in MainForm_Load refuses here, so the
    /// tries past it set what MainForm_Load sets before the check and call MainForm_Activated, which the start calls next.
    /// </summary>
    public class RapidRedactLauncherTests
    {
        /// <summary>
        /// Reflection flags for the form's private instance fields and handlers.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Collects "title: text" for each message instead of showing a box, so tests can assert on
        /// errors.
        /// </summary>
        private class RecordingNotifier : Notifier
        {
            public readonly List<string> Messages = new List<string>();

            protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
            {
                Messages.Add(title + ": " + text);
            }
        }

        /// <summary>Texts of the dialogs (usage form, licence dialog) that opened while <paramref name="act"/> ran; each is closed.</summary>
        private static List<string> CloseDialogs(Action act)
        {
            // Each dialog's text is its title followed by the text of each top-level control,
            // joined by newlines.
            var seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread inside a modal dialog's message loop.
            // That lets it close dialogs that act itself is waiting on.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is UsageForm || form is FormEnterSubscription)
                    {
                        seen.Add(string.Join("\n", new[] { form.Text }.Concat(form.Controls.Cast<Control>().Select(c => c.Text))));
                        // The dialog returns Cancel to whoever showed it, as if the user had
                        // dismissed it.
                        form.DialogResult = DialogResult.Cancel;
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                act();
            }
            finally
            {
                // Disposing stops the timer, so no tick touches forms opened after act returns.
                timer.Dispose();
            }
            return seen;
        }

        private static MainForm StartBehindLicenceCheck(RecordingNotifier notifier, params string[] args)
        {
            var form = new MainForm(args);
            // A delegate made for the same method and instance equals the one the form subscribed.
            // Removing it unhooks MainForm_Load and its licence check.
            form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, typeof(MainForm).GetMethod("MainForm_Load", Private));
            // The notifier and viewer engine are what MainForm_Load sets before the check.
            // Activated needs them.
            typeof(MainForm).GetField("_notifier", Private).SetValue(form, notifier);
            typeof(MainForm).GetField("_trapeze", Private).SetValue(form, new RapidRedactTrapeze());
            // Activated is called by hand with the form as sender, running the start as if the
            // form had been shown.
            typeof(MainForm).GetMethod("MainForm_Activated", Private).Invoke(form, new object[] { form, EventArgs.Empty });
            return form;
        }

        [Fact]
        public void Start_LicenceRefused_LauncherCloses()
        {
            // Program.Main is private static and is reached through reflection on the launcher's
            // assembly.
            MethodInfo main = typeof(MainForm).Assembly.GetType("CommandLineLauncher.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            // Main sets these for the whole process: put them back for the other tests.
            string module = Log.ModuleName, stickyPath = OCL_Persist.StickyValue.RegistryKeyPath, oncePath = OCL_Persist.OncePerDay.RegistryKeyPath;
            LogLevels level = Log.Level, alertLevel = Log.AlertLevel;
            List<string> dialogs;
            try
            {
                // Main runs the real start, licence check included. The only dialog is closed by
                // CloseDialogs.
                dialogs = CloseDialogs(() => main.Invoke(null, new object[] { new[] { "/help" } }));
            }
            finally
            {
                Log.ModuleName = module;
                Log.Level = level;
                Log.AlertLevel = alertLevel;
                OCL_Persist.StickyValue.RegistryKeyPath = stickyPath;
                OCL_Persist.OncePerDay.RegistryKeyPath = oncePath;
            }

            // Exactly one dialog opened, and it asked for the subscription, so the launcher
            // stopped at the licence.
            Assert.Single(dialogs);
            Assert.Contains("Subscription ID", dialogs[0]);
        }

        [Fact]
        public void NoArguments_UsageFormListsTheSwitches()
        {
            var notifier = new RecordingNotifier();
            MainForm form = null;

            // With no arguments, the usage form is the only dialog.
            List<string> dialogs = CloseDialogs(() => form = StartBehindLicenceCheck(notifier));

            string usage = Assert.Single(dialogs);
            foreach (string option in new[] { "/targets", "/pass", "/delete", "/origin", "/help" })
            {
                Assert.Contains(option, usage);
            }
            // No message went through the notifier: showing usage is not treated as an error.
            Assert.Empty(notifier.Messages);
            // After the usage form closes, the launcher form is either disposed or hidden.
            Assert.True(form.IsDisposed || !form.Visible);
        }

        [Fact]
        public void UsageForm_WhiteTextIsReadableInTheLightTheme()
        {
            // The current theme lives in a private static field. It is saved so it can be put back
            // after the test.
            FieldInfo current = typeof(OCL_UI.Theme).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);
            object theme = current.GetValue(null);
            OCL_UI.Theme.Initialize(OCL_UI.DefaultTheme.Light, Color.Teal, Color.Teal);
            try
            {
                using (var form = new UsageForm())
                {
                    form.Show();
                    // Each label's fore-colour must be brighter than the form background by more
                    // than 0.5 on the 0 to 1 brightness scale. The label name appears in the
                    // failure message.
                    Assert.All(form.Controls.OfType<Label>(), label => Assert.True(label.ForeColor.GetBrightness() - form.BackColor.GetBrightness() > 0.5f, label.Name));
                }
            }
            finally
            {
                current.SetValue(null, theme);
            }
        }

        [Fact]
        public void UnparsableCommandLine_UsageFormShowsTheError()
        {
            // An unknown switch opens the usage form with the parse error in its text.
            List<string> dialogs = CloseDialogs(() => StartBehindLicenceCheck(new RecordingNotifier(), "/bogus"));

            Assert.Contains("Unknown option \"/bogus\".", Assert.Single(dialogs));
        }

        [Fact]
        public void SwitchesAdvertisedWithSlash_AreParsed_AndThePasswordIsNotLogged()
        {
            // The log position is noted before parsing, so only what this parse writes is read
            // back.
            string logFile = Path.Combine(Log.CurrentLogsDirectory, Log.ModuleName + ".log");
            long logStart = LogTail.Length(logFile);
            LogLevels level = Log.Level;
            // Verbose logging makes the command line appear in the log. The old level is restored
            // even if parsing throws.
            Log.Level = LogLevels.Verbose;
            LauncherCommandLine cmd;
            try
            {
                // The short forms /t, /p and /d stand for the targets file, the password and
                // delete-after.
                cmd = new LauncherCommandLine(new[] { "doc.pdf", "/t", "targets.xml", "/p", "pw-Secret", "/d" });
            }
            finally
            {
                Log.Level = level;
            }

            Assert.Equal("doc.pdf", cmd.SourceFilePath);
            Assert.Equal("targets.xml", cmd.TargetsFilePath);
            Assert.Equal("pw-Secret", cmd.Password);
            Assert.True(cmd.ThenDelete);
            string log = LogTail.Since(logFile, logStart);
            // Arguments up to the password switch are logged quoted.
            Assert.Contains("\"doc.pdf\" \"/t\" \"targets.xml\" \"/p\"", log);
            // The password value itself never reaches the log.
            Assert.DoesNotContain("pw-Secret", log);
        }

        [Fact]
        public void RedactMissingFile_ShowsItsError()
        {
            var notifier = new RecordingNotifier();
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");

            // A single file argument means "redact this file". The file does not exist.
            StartBehindLicenceCheck(notifier, missing);

            // Exactly one message was shown, and it carries the reason.
            string error = Assert.Single(notifier.Messages);
            Assert.StartsWith("Cannot Open Document: ", error);
            Assert.Contains("File not found", error);
        }

        [Fact]
        public void RedactRecord_ReportsTheOriginWithoutItsProtocol()
        {
            var notifier = new RecordingNotifier();
            // DocMgr processes that already exist are listed, so only ones started during the test
            // are ended.
            List<int> docMgrsBefore = global::RapidRedact.Processes.ProcessLauncher.GetProcessesByName("DocMgr").Select(p => p.Id).ToList();
            try
            {
                // No document system is here (TRIM needs the viewer), so the record cannot be made into a file.
                StartBehindLicenceCheck(notifier, "/origin", "redact://TRIM:REC/1234");
            }
            finally
            {
                EndDocMgrStartedHere(docMgrsBefore);
            }

            string error = Assert.Single(notifier.Messages);
            Assert.Contains("cannot open the document \"TRIM:REC/1234\"", error);
            Assert.Contains("TRIM is not configured", error);
        }

        [Fact]
        public void DebugMode_FormStaysWithTheResults()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            LogLevels level = Log.Level;

            // /debug keeps the form visible with a per-step results text instead of closing.
            using (MainForm form = StartBehindLicenceCheck(new RecordingNotifier(), "/debug", missing, "/delete"))
            {
                Assert.True(form.Visible);
                string results = ((Label)typeof(MainForm).GetField("descriptionLabel", Private).GetValue(form)).Text;
                // The results show the redact step failed, with the delete step listed under it on
                // an indented line.
                Assert.Contains($"Redact file {Path.GetFileName(missing)} - failed\n  then delete", results);
                form.Close();
            }
            // Log.Level is put back to its value from before the run.
            Log.Level = level;
        }

        [Fact]
        public void PrintedImage_GoesThroughThePrinterDriverAndStartJobTakesItsPendingJob()
        {
            // An image goes through the printer (RedactRecordAction.SendViaPrinter), here just behind
            // DocumentManagerInvocation's licence check: the pending job, then the print verb
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The test works in its own folder, which the finally block deletes.
            string picture = Path.Combine(Directory.CreateDirectory(folder).FullName, "picture.png");
            using (var bitmap = new Bitmap(300, 120)) bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            // An image file is handled through the printer path, not opened directly.
            Assert.Equal(ProcessingMethod.Printer, Document.GetProcessingMethod(picture, null));
            string bin = Path.GetDirectoryName(typeof(DocumentManagerInvocation).Assembly.Location);
            string docMgrLog = Path.Combine(Log.CurrentLogsDirectory, "Document Manager.log");
            long logStart = LogTail.Length(docMgrLog);

            // DocMgr.exe runs in its own process under mono, so its IPC server is separate from
            // this test's.
            using (Process docMgr = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "DocMgr.exe")}\"") { UseShellExecute = false }))
            {
                try
                {
                    // The server's IPC port name includes the DocMgr process id.
                    var proxy = (DocumentManagerProxy)Activator.GetObject(typeof(DocumentManagerProxy), $"ipc://RR_Document_Manager_{docMgr.Id}/DocumentManagement");
                    int jobId = -1;
                    // Calls fail until DocMgr has registered its channel. Retrying up to 300 times
                    // with 100 ms waits gives it about 30 s, and −1 means no job yet.
                    for (int i = 0; i < 300 && jobId < 0; i++)
                    {
                        try { jobId = proxy.RedactRecordFromPrinter(DestTypes.File, "DOC7 PR", picture, false); } catch (Exception) { System.Threading.Thread.Sleep(100); }
                    }

                    // Printing the image hands it to the product's printer driver.
                    Assert.True(RapidRedactPrinter.TryPrint(picture));

                    // DocMgr's log shows the print job matched the pending job, was taken as that
                    // job id, and then failed at the licence check.
                    string log = LogTail.Since(docMgrLog, logStart);
                    Assert.Contains("Printer job \"picture.png\" from app \"C:\\Windows\\System32\\notepad.exe\" matches pending job.", log);
                    Assert.Contains($"Got job redact-from-printer job #{jobId} (printer job #", log);
                    Assert.Contains("Failed to start printer job: System.InvalidOperationException: Please open Sample Redaction Suite and enter a license", log);
                    // The spooled job file has been taken out of the jobs folder.
                    Assert.Empty(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".winspool", "jobs")));
                    Assert.False(RapidRedactPrinter.TryPrint(Path.Combine(bin, "RapidRedactShared.dll.config"))); // not an image: no print verb
                    // DocMgr is asked to shut down. The finally block waits up to 30 s before
                    // killing it.
                    proxy.ShutDown();
                }
                finally
                {
                    if (!docMgr.WaitForExit(30000)) docMgr.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>Ends a DocMgr.exe that the invocation started from this build's folder during the test.</summary>
        private static void EndDocMgrStartedHere(List<int> before)
        {
            // Only DocMgr.exe from this build's folder counts, so other copies are left running.
            string binDir = Path.GetDirectoryName(typeof(DocumentManagerInvocation).Assembly.Location);
            foreach (Process process in global::RapidRedact.Processes.ProcessLauncher.GetProcessesByName("DocMgr").Where(p => !before.Contains(p.Id)))
            {
                // On Linux, /proc/<id>/cmdline holds the process's command line. Where it is
                // missing, the text is empty and nothing matches.
                string cmdLine = File.Exists($"/proc/{process.Id}/cmdline") ? File.ReadAllText($"/proc/{process.Id}/cmdline") : "";
                if (cmdLine.Contains(Path.Combine(binDir, "DocMgr.exe")))
                {
                    process.Kill();
                    // The kill is waited on for up to 5 s, so the next test does not see the
                    // process.
                    process.WaitForExit(5000);
                }
            }
        }
    }
}

/*
 * Drives the Welcome Launcher's private handlers on a real MainWelcomeForm through
 * LauncherFixture. The fixture runs the form on its own STA thread under Application.Run. Its Load
 * handler is detached, and a RecordingNotifier, TestDocMgr's DocumentManagerInvocation and
 * TestLauncher's forwarding handlers are injected in its place. Tests move work onto that thread
 * with Ui (a synchronous Form.Invoke) and reach private members by name through Field and Call.
 * They play the Document Manager by calling the LauncherProxy over IPC. Modal dialogs are answered
 * from an Application.Idle handler, which records their type names in order so the tests can
 * assert which dialogs opened. Settings a test changes are restored by SettingsRestorer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;
using RapidRedact.Licence_dialogs;
using RapidRedact.Reporting.Browser;
using RapidRedact.SearchTargets;
using ScanReviewTool;
using WelcomeLauncher;
using WelcomeLauncher.Presenters;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The Welcome Launcher's jobs, tried behind the licence check: the main form is opened without its Load
    /// handler (which starts with the check, which refuses here); what the jobs need of Load after the check
    /// (its notifier and the registration of the launcher's IPC server) is done the same way on the form's own
    /// members. The Document Manager is this test process, serving a DocumentManagerProxy. Every request to the
    /// Document Manager to redact is licence-checked by DocumentManagerInvocation and refused here: the tests see
    /// the request reach that check (its subscription dialog, shown over the launcher, is cancelled).
    /// A stand-in DocMgr.exe process runs too (the project view and the Review Tool look for the Document Manager by
    /// its process).
    /// </summary>
    [Collection(WelcomeLauncherCollection.Name)]
    public class WelcomeLauncherTests : IClassFixture<FakeDocMgr>
    {
        /// <summary>
        /// Covers static and public members as well as private instance ones, so Field, Call,
        /// Handler and SetField can find any member declared on the type they look at.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly LauncherFixture _launcher;

        public WelcomeLauncherTests(LauncherFixture launcher, FakeDocMgr docMgr)
        {
            _launcher = launcher;
            // xUnit constructs this class once for each test, so calling Reset here gives every
            // test a new notifier and empty dialog, job, queue and project-view state on the
            // shared form.
            _launcher.Reset();
        }

        [Fact]
        public void StartRunsTheLicenceCheckFirstAndClosesWhenItRefuses()
        {
            bool closed = false;
            // Starts at -1 so that a run which never reaches the count cannot pass as 0.
            int sidebarButtons = -1;
            _launcher.Ui(() =>
            {
                // The program's own start: a main form shown with its Load handler
                var form = new MainWelcomeForm();
                form.FormClosed += (s, e) => closed = true;
                form.Show();
                // Lets queued messages run before the sidebar is counted; 0 buttons means Load
                // stopped at the refused check.
                Application.DoEvents();
                sidebarButtons = form.Sidebar.Controls.Count;
            });

            Assert.Contains(nameof(FormEnterSubscription), _launcher.Dialogs);
            Assert.True(closed);
            Assert.Equal(0, sidebarButtons);
        }

        [Fact]
        public void QuickStartSendsTheChosenFileToTheDocumentManager()
        {
            string file = _launcher.MakeTiff("quick.tif");
            // AnswerDialogs types this path into the file dialog's name box and clicks its open
            // button.
            _launcher.FileToChoose = file;

            _launcher.Ui(() => Call(_launcher.Form, "redactFileButton_Click", _launcher.Form, EventArgs.Empty));

            // The order matters: the file dialog comes first, then the licence dialog raised by
            // DocumentManagerInvocation when it receives the redaction request.
            Assert.Equal(new[] { "OpenFileDialog", nameof(FormEnterSubscription) }, _launcher.Dialogs);
            var error = Assert.Single(_launcher.Notifier.Messages);
            Assert.Equal("Not Redacted", error.Title);
            // The refusal is reported once, and the report names the chosen file.
            Assert.Contains(file, error.Text);
            Assert.Contains("Failed to redact file", error.Text); // DocumentManagerInvocation.RedactFile's licence check
        }

        [Fact]
        public void DroppingAFolderWithProjectsOffMakesItTheDefaultFolders()
        {
            string folder = _launcher.MakeFolder("dropped");
            using (new SettingsRestorer())
            {
                // Drop builds a FileDrop DataObject and calls the form's TileQuickStart_DragDrop
                // handler on the UI thread.
                Drop(folder);

                Assert.Equal(folder, Settings.DefaultFoldersInputFolderPath);
                // The output folder is derived from the dropped folder: dropping /x/dropped gives
                // /x/dropped/Redacted Files.
                Assert.Equal(Path.Combine(folder, "Redacted Files"), Settings.DefaultFoldersRedactedOutputFolderPath);
                // and the default folders way starts: refused, as Default Folders is not licensed here
                Assert.Equal("Your licence does not include Default Folders.", Assert.Single(_launcher.Notifier.Messages).Text);
            }
        }

        [Fact]
        public void DroppingAProjectFileShowsItInTheProjectsView()
        {
            string folder = _launcher.MakeFolder("project");
            var project = new Project(ProjectSourceType.FileSystem, "Dropped project", folder);
            string projectFile = Path.Combine(folder, "dropped.redactproj");
            // A .redactproj file is written so that the drop handler receives a project file
            // rather than a folder.
            project.SaveToFile(projectFile);
            // The presenter and its views are shared by every test, so the dropped project is
            // cleared from them in the finally block.
            var projectsView = AllPresenters.MainWelcomePresenter.ProjectsView;
            try
            {
                Drop(projectFile);

                Assert.True(projectsView.Visible);
                Assert.Equal("Dropped project", Assert.Single(projectsView.ProjectViews).Project.Title);
            }
            finally
            {
                // ProjectViews is changed on the UI thread, like every other use of the form's
                // controls.
                _launcher.Ui(() => projectsView.ProjectViews.Clear());
            }
        }

        [Fact]
        public void DefaultFoldersSendsEachFileInTurnAndSummarisesAtTheEnd()
        {
            string folder = _launcher.MakeFolder("input");
            var files = new[] { _launcher.MakeTiff(Path.Combine("input", "a.tif")), _launcher.MakeTiff(Path.Combine("input", "b.tif")) };
            using (new SettingsRestorer())
            {
                // With deletion on, each input file is expected to disappear once its job reports
                // Success.
                Settings.DefaultFoldersDeleteInputFiles = true;
                // What the Default Folders tile does behind its licence gate: the folder's job, and its first file sent
                _launcher.StartFolderJob(folder);
                // The test does not fix which file is sent first; the refused send's message names
                // it, so the first file is the one that message contains.
                string first = files.Single(f => _launcher.Notifier.Messages.Last().Text.Contains(f));
                string second = files.Single(f => f != first);

                // The Document Manager reports each file's job done
                _launcher.Remember(LauncherJob.MakeDefaultFoldersJob(41, first));
                // This call crosses IPC into TestLauncher's forwarding lambda, which invokes the
                // form's DocumentManager_JobComplete.
                _launcher.LauncherProxy.JobComplete(41, JobResult.Success);
                Assert.False(File.Exists(first));
                // Completing one file triggers the next send, and that send's refusal message
                // names the second file.
                Assert.Contains(second, _launcher.Notifier.Messages.Last().Text); // the next file was sent

                _launcher.Remember(LauncherJob.MakeDefaultFoldersJob(42, second));
                _launcher.LauncherProxy.JobComplete(42, JobResult.Success);
                Assert.False(File.Exists(second));
                var summary = _launcher.Notifier.Messages.Last();
                Assert.Equal("Default Folders Complete", summary.Title);
                Assert.Contains("2 files were redacted.", summary.Text);
                // Once the last file completes, the form drops its folder job, so redactFolderJob
                // is null.
                Assert.Null(Field(_launcher.Form, "redactFolderJob"));
            }
        }

        [Fact]
        public void CancellingADefaultFoldersFileShowsTheSummaryOfTheRest()
        {
            string folder = _launcher.MakeFolder("cancelled");
            string first = _launcher.MakeTiff(Path.Combine("cancelled", "a.tif"));
            _launcher.MakeTiff(Path.Combine("cancelled", "b.tif"));
            _launcher.StartFolderJob(folder);

            _launcher.Remember(LauncherJob.MakeDefaultFoldersJob(43, first));
            // A Cancelled result ends the whole folder job instead of moving on to b.tif.
            _launcher.LauncherProxy.JobComplete(43, JobResult.Cancelled);

            var summary = _launcher.Notifier.Messages.Last();
            Assert.Equal("Default Folders Cancelled", summary.Title);
            // The count covers both the cancelled file and the one that was never sent.
            Assert.Contains("2 files were not redacted.", summary.Text);
            // A cancelled file is not deleted.
            Assert.True(File.Exists(first));
            Assert.Null(Field(_launcher.Form, "redactFolderJob"));
        }

        [Fact]
        public void ScanIsGatedByTheScanningFeature()
        {
            // Scanning is refused before any dialog opens, so the notifier receives exactly one
            // message.
            _launcher.Ui(() => Call(_launcher.Form, "scanButton_Click", _launcher.Form, EventArgs.Empty));

            Assert.Equal("Your licence does not include scanning.", Assert.Single(_launcher.Notifier.Messages).Text);
        }

        [Fact]
        public void JobResultsFromTheDocumentManagerAreHandledForTheLaunchersJobs()
        {
            var proxy = _launcher.LauncherProxy;
            _launcher.Remember(LauncherJob.MakeFileJob(51, "/tmp/done.tif"));
            _launcher.Remember(LauncherJob.MakeFileJob(52, "/tmp/failed.tif"));

            proxy.JobComplete(51, JobResult.Success);
            proxy.JobComplete(52, JobResult.Fail);
            // Jobs 51 and 52 are removed once they complete, which leaves Jobs empty; 51 succeeds
            // silently and 52's failure names its file.
            proxy.JobComplete(53, JobResult.Fail); // not this launcher's job: ignored
            // PrintAbort adds a second "Document Not Redacted" message of its own.
            proxy.PrintAbort();

            Assert.Empty(_launcher.Jobs);
            Assert.Equal(new[] { "Document Not Redacted", "Document Not Redacted" }, _launcher.Notifier.Messages.Select(m => m.Title));
            Assert.Contains("/tmp/failed.tif", _launcher.Notifier.Messages[0].Text);
            Assert.Contains("Printing the document for redaction failed", _launcher.Notifier.Messages[1].Text);

            bool closeAsked = false;
            // Cancelling the close keeps the fixture's form alive for later tests while proving
            // that ShutDown asked it to close.
            FormClosingEventHandler keepOpen = (s, e) => { closeAsked = true; e.Cancel = true; };
            _launcher.Ui(() => _launcher.Form.FormClosing += keepOpen);
            proxy.ShutDown(true);
            // The handler is removed straight away so no other close request is cancelled.
            _launcher.Ui(() => _launcher.Form.FormClosing -= keepOpen);
            Assert.True(closeAsked);

            string folder = _launcher.MakeFolder("project-request");
            using (new SettingsRestorer())
            {
                // A project request from the Document Manager sets the Default Folders input path,
                // as dropping a folder does.
                proxy.RedactProject(ProjectSourceType.FileSystem, folder);
                Assert.Equal(folder, Settings.DefaultFoldersInputFolderPath);
            }
        }

        [Fact]
        public void PasswordRequiredAsksForThePasswordAndRetriesWithIt()
        {
            string file = _launcher.MakeTiff("locked.tif");
            // AnswerDialogs types this into DocumentPasswordForm and confirms with OK.
            _launcher.Password = "s3cret";
            _launcher.Remember(LauncherJob.MakeFileJob(61, file));

            _launcher.LauncherProxy.JobComplete(61, JobResult.PasswordRequired);

            // The password dialog opens first; the retry with the password then reaches the
            // licence dialog.
            Assert.Equal(new[] { nameof(DocumentPasswordForm), nameof(FormEnterSubscription) }, _launcher.Dialogs);
            Assert.StartsWith("\"locked.tif\" is protected by a password", _launcher.PasswordPrompts.Single());
            Assert.Contains("Failed to redact the password-protected file", _launcher.Notifier.Messages.Single().Text);

            // The same file asking again: the password given was wrong
            _launcher.Remember(LauncherJob.MakeFileJob(62, file));
            _launcher.LauncherProxy.JobComplete(62, JobResult.PasswordRequired);
            Assert.StartsWith("The password is incorrect", _launcher.PasswordPrompts.Last());
        }

        [Fact]
        public void SettingsAreSavedAndAThemeChangeOffersARestart()
        {
            using (new SettingsRestorer())
            {
                bool lightTheme = Settings.LightTheme;
                // Runs when SettingsForm opens. It flips the theme, turns on input deletion,
                // presses Help (a request to the Document Manager) and then accepts.
                _launcher.SettingsAction = form =>
                {
                    var light = (CheckBox)form.Controls.Find(nameof(Settings.LightTheme), true).Single();
                    light.Checked = !light.Checked;
                    ((CheckBox)form.Controls.Find(nameof(Settings.DefaultFoldersDeleteInputFiles), true).Single()).Checked = true;
                    form.Controls.OfType<Button>().Single(b => b.Text == "Help").PerformClick();
                    ((Button)form.AcceptButton).PerformClick();
                };

                _launcher.Ui(() => Call(_launcher.Form, "SettingsButton_Click", _launcher.Form, EventArgs.Empty));

                Assert.Equal(!lightTheme, Settings.LightTheme);
                Assert.True(Settings.DefaultFoldersDeleteInputFiles);
                // The theme change raises a question, which RecordingNotifier answers No, so no
                // restart happens.
                Assert.Equal("Theme Change", _launcher.Notifier.Questions.Single());
                // The count is relative to Reset, so only the Help press from this test's dialog
                // is counted.
                Assert.Equal(1, _launcher.HelpRequests); // the dialog was given the Document Manager
            }
        }

        [Fact]
        public void HelpAsksTheDocumentManagerAndAboutShowsTheAboutView()
        {
            // The request reaches TestDocMgr's help handler through the form's documentManager,
            // which counts it.
            _launcher.Ui(() => Call(_launcher.Form, "HelpButton_Click", _launcher.Form, EventArgs.Empty));
            Assert.Equal(1, _launcher.HelpRequests);

            var aboutView = AllPresenters.MainWelcomePresenter.AboutView;
            _launcher.Ui(() => Call(_launcher.Form, "aboutToolStripMenuItem_Click", _launcher.Form, EventArgs.Empty));
            Assert.True(aboutView.Visible);
            // The about view has to be hosted in the form's ViewsArea.
            Assert.Same(_launcher.Form.ViewsArea, aboutView.Parent);
            Assert.Contains(aboutView.Controls.OfType<RapidRedactSharedUI.About>().Single().Controls.Cast<Control>(),
                c => c.Text.StartsWith(RapidRedact.ProductName));
        }

        [Fact]
        public void AboutAndLicenceLinksOpenTheWebSiteInTheBrowser()
        {
            string opened = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string browser = Path.ChangeExtension(opened, ".sh");
            // A shell script that writes its first argument to the opened file, so the URL a link
            // opens can be read back.
            File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
            // WaitForExit makes sure the script is executable before any link is clicked.
            Process.Start("chmod", $"+x \"{browser}\"").WaitForExit();
            string before = Environment.GetEnvironmentVariable("BROWSER");
            // The assertions below expect the link's URL to arrive through the program named in
            // BROWSER; the old value is restored in the finally block.
            Environment.SetEnvironmentVariable("BROWSER", browser);
            try
            {
                var about = AllPresenters.MainWelcomePresenter.AboutView.Controls.OfType<RapidRedactSharedUI.About>().Single();
                LinkLabel link = about.Controls.OfType<LinkLabel>().Single(l => l.Text == RapidRedact.ContactUrl);
                // The LinkClicked event is raised through the protected OnLinkClicked with the
                // label's first link, as a click would.
                _launcher.Ui(() => Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0])));

                // The browser starts asynchronously, so the test polls for up to 100 × 100 ms,
                // which is 10 seconds.
                for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(100);
                Assert.Equal("http://" + RapidRedact.ContactUrl, File.ReadAllText(opened).Trim());
                // Deleting the file makes the second poll wait for a fresh write from the next
                // link.
                File.Delete(opened);

                // The licence warning's purchase link: the address without a scheme
                _launcher.Ui(() => Call(new FormLicenseWarning("Licence", "Expired", _launcher.Notifier), "purchaseContactLinkLabel_LinkClicked", null, null));
                for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(100);
                Assert.Equal("http://" + RapidRedact.ContactUrl, File.ReadAllText(opened).Trim());
            }
            finally
            {
                // Runs even when an assertion fails, so BROWSER and the temporary files do not
                // leak into other tests.
                Environment.SetEnvironmentVariable("BROWSER", before);
                File.Delete(browser);
                File.Delete(opened);
            }
        }

        [Fact]
        public void DiagnosticModeStartsTheHelperAndLogsAtTheMostDetailedLevel()
        {
            string logs = Log.CurrentLogsDirectory;
            string helperLog = Path.Combine(logs, "Diagnostic Mode Helper.log");
            // The helper log's length before the run, so only text appended by this launch is
            // examined.
            long helperLogLength = File.Exists(helperLog) ? new FileInfo(helperLog).Length : 0;
            // (the output folder: the test run may load the assemblies from copies elsewhere)
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainWelcomeForm).Assembly.CodeBase).LocalPath), "WelcomeLauncher.exe");

            // Starts the real launcher under mono with -d as a separate process.
            using (var launcher = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" -d") { UseShellExecute = false }))
            {
                try
                {
                    string launcherLog = Path.Combine(logs, "Welcome Launcher.log");
                    // The mark includes the new process's id, so lines written by earlier runs
                    // cannot satisfy the wait.
                    string mark = $"[{launcher.Id}] Verbose: Process launcher: Running application";
                    var giveUp = DateTime.Now.AddSeconds(60);
                    // Waits up to 60 seconds for both the verbose line and new text in the helper
                    // log.
                    while (DateTime.Now < giveUp && !(File.Exists(launcherLog) && File.ReadAllText(launcherLog).Contains(mark)
                                                      && File.Exists(helperLog) && new FileInfo(helperLog).Length > helperLogLength))
                    {
                        Thread.Sleep(200);
                    }

                    Assert.Contains(mark, File.ReadAllText(launcherLog)); // a verbose line: logging below the Info default
                    // Substring from the earlier length keeps only the helper's output from this
                    // run.
                    string started = File.ReadAllText(helperLog).Substring((int)helperLogLength);
                    Assert.Contains("--diagnostic-mode", started);
                    Assert.Contains(RapidRedact.ProductName, started);
                }
                finally
                {
                    // The launcher is killed if it is still running, so a failed wait does not
                    // leave the process behind.
                    if (!launcher.HasExited)
                    {
                        launcher.Kill();
                    }
                }
            }
        }

        [Fact]
        public void DroppedFolderBecomesAProjectOfItsFilesInPlaceOfTheProjectShown()
        {
            // An earlier project view is shown first, so the Single below proves the dropped
            // folder replaced it.
            MakeProjectView("earlier", "x.tif");
            string folder = _launcher.MakeFolder("case");
            string tiff = _launcher.MakeTiff(Path.Combine("case", "a.tif"));
            string audio = Path.Combine(folder, "call.mp3");
            // An empty .mp3 file is expected to be listed as Unsupported.
            File.WriteAllText(audio, "");
            // A saved project exists, but the gate refuses its loading in ProjectsView_Load, so
            // the view still holds one project; the file is deleted in the finally block.
            string saved = new Project(ProjectSourceType.FileSystem, "Saved", folder).SaveToDir(Project.PersistedProjectsDir);
            var projectsView = AllPresenters.MainWelcomePresenter.ProjectsView;
            try
            {
                // What a dropped folder does behind the RedactProjects gate, then the view's first showing, whose
                // loading of the saved projects that gate refuses here
                _launcher.Ui(() => Call(_launcher.Form, "HandleDirectoryProjectApproach", folder));
                _launcher.Ui(() => Call(_launcher.Form, "ProjectsView_Load", projectsView, EventArgs.Empty));

                Assert.True(projectsView.Visible);
                var project = Assert.Single(projectsView.ProjectViews).Project;
                Assert.Equal("case", project.Title);
                // Items are keyed by file path.
                Assert.Equal(ProjectItemStatus.Unprocessed, project.Items[tiff].Status);
                Assert.Equal(ProjectItemStatus.Unsupported, project.Items[audio].Status);
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void ProjectItemsAreSentOneByOneAsEachJobCompletes()
        {
            var view = MakeProjectView("queue", "a.tif", "b.tif");
            // The form's queue of items waiting to be sent, keyed by file path.
            var queue = (IDictionary)Field(_launcher.Form, "_queue");

            _launcher.Ui(() => ((Button)Field(view, "_redactButton")).PerformClick()); // Redact All

            // One item is sent (the request reaches DocumentManagerInvocation's licence check), the other waits
            Assert.Equal(new[] { nameof(FormEnterSubscription) }, _launcher.Dialogs);
            // Exactly one of the two items waits; the other is the one that was sent.
            string waiting = (string)queue.Keys.Cast<object>().Single();
            string sent = view.Project.Items.Keys.Single(k => k != waiting);

            _launcher.Remember(LauncherJob.MakeFileJob(71, sent));
            // Completing the sent item marks it Processed and sends the waiting one, which opens a
            // second licence dialog.
            _launcher.LauncherProxy.JobComplete(71, JobResult.Success);

            Assert.Equal(ProjectItemStatus.Processed, view.Project.Items[sent].Status);
            Assert.Empty(queue);
            Assert.Equal(2, _launcher.Dialogs.Count); // the waiting item was sent

            // A double-clicked item is sent at once
            _launcher.Ui(() =>
            {
                var list = (ListView)Field(view, "_listView");
                // The list item is chosen by its Tag, which holds the project item.
                list.Items.Cast<ListViewItem>().Single(i => i.Tag == view.Project.Items[waiting]).Selected = true;
                Call(view, "List_ItemActivate", list, EventArgs.Empty);
            });
            // The activated item is sent straight away, which opens a third licence dialog.
            Assert.Equal(3, _launcher.Dialogs.Count);
        }

        [Fact]
        public void FiltersListOnlyTheItemsOfTheStatusesShown()
        {
            var view = MakeProjectView("filters", "a.tif", "b.tif", "call.mp3");
            var items = view.Project.Items.Values.ToDictionary(i => Path.GetFileName(i.FilePath));
            var showRedacted = (ToolStripMenuItem)Field(view, "_showRedactedMenuItem");
            var showUnsupported = (ToolStripMenuItem)Field(view, "_showUnsupportedMenuItem");
            // Reads the list on the UI thread through Form.Invoke: column 1 holds the file names,
            // and they are sorted so the assertions do not depend on list order.
            string[] Listed() => (string[])_launcher.Form.Invoke(new Func<string[]>(() => ((ListView)Field(view, "_listView")).Items
                .Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(n => n).ToArray()));
            _launcher.Ui(() => items["a.tif"].Status = ProjectItemStatus.Processed);
            try
            {
                _launcher.Ui(() => showRedacted.PerformClick());
                // Hiding redacted items removes a.tif, which was marked Processed.
                Assert.Equal(new[] { "b.tif", "call.mp3" }, Listed());
                _launcher.Ui(() => showUnsupported.PerformClick());
                Assert.Equal(new[] { "b.tif" }, Listed());
                // A status change while redacted items are hidden updates the list at once and
                // removes b.tif.
                _launcher.Ui(() => items["b.tif"].Status = ProjectItemStatus.Processed); // redacted while redacted items are hidden
                Assert.Empty(Listed());
                _launcher.Ui(() => showRedacted.PerformClick());
                // The call.mp3 file stays hidden because unsupported items are still filtered out.
                Assert.Equal(new[] { "a.tif", "b.tif" }, Listed());
            }
            finally
            {
                // Both filters are shown again even if an assertion failed part-way.
                _launcher.Ui(() =>
                {
                    if (!showRedacted.Checked) showRedacted.PerformClick();
                    if (!showUnsupported.Checked) showUnsupported.PerformClick();
                });
            }
        }

        [Fact]
        public void RedactionTargetsEditorOpensWithTheProjectsTargetsAndWhatItReturnsIsSavedToTheProject()
        {
            var view = MakeProjectView("targets", "a.tif");
            var template = new Template(Guid.NewGuid(), "Invoices", "/tmp/invoice.tif");
            view.Project.SetRedactionTargets(new List<SearchTarget> { new PlainTextSearchTarget(Guid.NewGuid(), "Smith", false, true, null, true) });
            // The project starts with one target, Smith, and the Invoices template.
            view.Project.SetRedactionTemplate(template);
            string shown = null;
            // Runs when AutomaticRedactionsForm opens. shown joins the list's column 1 with ";"
            // and appends the template box, so "Smith Invoices" means the project's one target and
            // its template.
            _launcher.DialogAction = dialog =>
            {
                // The editor reads the sticky targets and template, which the licence withholds here: behind that gate
                Call(dialog, "ShowTargets", new StickySearchTargetList("Default search targets").Value,
                    TemplateHelper.GetTemplate(RegistryHelper.GetString("Current template", StickyValue.RegistryKeyPath, null)));
                var list = (ListView)dialog.Controls.Find("targetsListView", true).Single();
                shown = string.Join(";", list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text)) + " " +
                        dialog.Controls.Find("templateComboBox", true).Single().Text;
                // Adds Jones as a new target and then accepts the dialog.
                dialog.Controls.Find("textTextBox", true).Single().Text = "Jones";
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick();
                ((Button)dialog.AcceptButton).PerformClick();
            };

            _launcher.Ui(() => Call(view, "RedactionTargetsMenuItem_Click", null, EventArgs.Empty));

            Assert.Equal(new[] { nameof(AutomaticRedactionsForm) }, _launcher.Dialogs);
            Assert.Equal("Smith Invoices", shown);
            // The project keeps Smith and adds Jones in that order, and the template is unchanged.
            Assert.Equal(new[] { "Smith", "Jones" }, view.Project.GetRedactionTargets().Select(t => ((PlainTextSearchTarget)t).PlainTextTarget));
            Assert.Equal(template.Id, view.Project.GetRedactionTemplate().Id);
        }

        [Fact]
        public void RedactionTargetsEditorRefusesAnInvalidPattern()
        {
            // The editor reports through its own notifier rather than the launcher's.
            var errors = new RecordingNotifier();
            _launcher.Ui(() =>
            {
                using (var editor = new AutomaticRedactionsForm(null, errors, null, null))
                {
                    ((ComboBox)editor.Controls.Find("kindComboBox", true).Single()).SelectedItem = "Regular expression";
                    // The opening parenthesis is unclosed, so the pattern cannot be parsed as a
                    // regular expression.
                    editor.Controls.Find("textTextBox", true).Single().Text = @"(\d{2}";
                    Call(editor, "AddButton_Click", null, EventArgs.Empty);
                    // The invalid pattern is not added, and the editor shows one message titled
                    // Automatic Redactions.
                    Assert.Empty(editor.SearchTargets);
                }
            });

            Assert.Equal("Automatic Redactions", Assert.Single(errors.Messages).Title);
        }

        [Fact]
        public void ReportsAreRefusedUnlicensedAndBehindTheGateTheBrowserListsWhatTheReviewToolKept()
        {
            string reports = Path.Combine(_launcher.MakeFolder("reports"), "kept");
            using (new SettingsRestorer())
            {
                // With reporting data off, ConfirmReportingDataSettings has to ask for a folder
                // before it can return true.
                Settings.SaveReportingData = false;
                // Reports unlicensed gives ReportingNotLicensedForm, which AnswerDialogs cancels.
                _launcher.Ui(() => Call(_launcher.Form, "ReportsButton_Click", _launcher.Form, EventArgs.Empty));
                Assert.Equal(new[] { nameof(ReportingNotLicensedForm) }, _launcher.Dialogs);

                // Behind the Reporting gate: reporting data is not kept yet, so its location is asked for first
                _launcher.DialogAction = dialog =>
                {
                    dialog.Controls.Find("folderTextBox", true).Single().Text = reports;
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                bool confirmed = false;
                _launcher.Ui(() => confirmed = (bool)Call(_launcher.Form, "ConfirmReportingDataSettings"));
                // Confirming turns reporting data on and creates the folder.
                Assert.True(confirmed && Settings.SaveReportingData && Directory.Exists(reports));
                Assert.Equal(reports, Settings.ReportingDataFolderPath);

                // The Review Tool, behind its licence and Reporting checks, keeps the record of the document it finalises
                string document = _launcher.MakeTiff("reported.tif");
                // The Review Tool is built from a command line whose /file is the document, so the
                // record it writes names that file.
                using (var tool = new MainReviewForm(new ReviewToolCommandLine(new[] { "31", "/destinations", "File", "/file", document })))
                {
                    Call(tool, "StartJob");
                    // StartJob must run before WriteReportingRecord; the record goes to the
                    // reporting folder set above.
                    Call(tool, "WriteReportingRecord");
                }

                string[] row = null;
                _launcher.Ui(() =>
                {
                    using (var browser = new ReportBrowserForm())
                    {
                        // The browser must list exactly one report, the one just written.
                        var item = ((ListView)browser.Controls.Find("reportListView", true).Single()).Items.Cast<ListViewItem>().Single();
                        row = item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
                    }
                });
                // The first column is skipped; the remaining columns must read "1", "0" and the
                // document path.
                Assert.Equal(new[] { "1", "0", document }, row.Skip(1));
            }
        }

        /// <summary>
        /// Every name gets TIFF content, whatever its extension. Single assumes the folder's
        /// project replaces any view shown before.
        /// </summary>
        private ProjectView MakeProjectView(string folderName, params string[] fileNames)
        {
            string folder = _launcher.MakeFolder(folderName);
            foreach (var name in fileNames)
            {
                _launcher.MakeTiff(Path.Combine(folderName, name));
            }
            // What a dropped folder does behind the RedactProjects gate
            _launcher.Ui(() => Call(_launcher.Form, "HandleDirectoryProjectApproach", folder));
            return AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single();
        }

        private void Drop(string path)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            // The drop is offered and allowed as Copy, with the pointer at 0,0.
            var e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            _launcher.Ui(() => Call(_launcher.Form, "TileQuickStart_DragDrop", _launcher.Form, e));
        }

        /// <summary>
        /// Walks up the base types, because GetField on a derived type does not return private
        /// fields that a base class declares.
        /// </summary>
        private static object Field(object o, string name)
        {
            for (var type = o.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Any);
                if (field != null)
                {
                    return field.GetValue(o);
                }
            }
            // The exception names the runtime type and the field, if no type in the chain has the
            // field.
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>
        /// Unlike Field, this looks only at the runtime type; it returns the invoked method's
        /// result boxed, which is null for a void method.
        /// </summary>
        private static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);

        /// <summary>Puts back the settings the tests change.</summary>
        private sealed class SettingsRestorer : IDisposable
        {
            /// <summary>
            /// The field initialisers capture the current settings when the restorer is
            /// constructed, so it must be created before a test changes anything.
            /// </summary>
            private readonly string _input = Settings.DefaultFoldersInputFolderPath;
            private readonly string _output = Settings.DefaultFoldersRedactedOutputFolderPath;
            private readonly bool _delete = Settings.DefaultFoldersDeleteInputFiles;
            private readonly bool _light = Settings.LightTheme;
            private readonly bool _saveReporting = Settings.SaveReportingData;
            private readonly string _reporting = Settings.ReportingDataFolderPath;

            public void Dispose()
            {
                Settings.SaveReportingData = _saveReporting;
                Settings.ReportingDataFolderPath = _reporting;
                Settings.DefaultFoldersInputFolderPath = _input;
                Settings.DefaultFoldersRedactedOutputFolderPath = _output;
                Settings.DefaultFoldersDeleteInputFiles = _delete;
                Settings.LightTheme = _light;
            }
        }

        /// <summary>Notes what the launcher tells the user and answers its questions No.</summary>
        public sealed class RecordingNotifier : Notifier
        {
            public readonly List<(string Title, string Text)> Messages = new List<(string Title, string Text)>();
            public readonly List<string> Questions = new List<string>();

            /// <summary>
            /// Records the message instead of showing any UI, so tests can read titles and texts in
            /// the order they were shown.
            /// </summary>
            protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
            {
                Messages.Add((title, text));
            }

            protected override DialogResult ShowQuestion(string title, string question, string preamble, MessageBoxButtons buttons,
                MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string button1Text = null, string button2Text = null,
                string button3Text = null)
            {
                Questions.Add(title);
                // Always answers No, which declines whatever the launcher asks, such as the
                // restart after a theme change.
                return DialogResult.No;
            }
        }

        /// <summary>
        /// The launcher's main form on its own UI thread, its dialogs answered there as they open, and this
        /// process as its Document Manager.
        /// </summary>
        public sealed class LauncherFixture : IDisposable
        {
            private readonly Thread _uiThread;
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "WelcomeLauncherTests-" + Guid.NewGuid().ToString("N"));

            public LauncherFixture()
            {
                Directory.CreateDirectory(_folder);
                var ready = new ManualResetEventSlim();
                Exception failure = null;
                // The form is created on this thread, so its handle belongs here, and Ui's
                // Form.Invoke runs every action on this thread.
                _uiThread = new Thread(() =>
                {
                    try
                    {
                        Form = new MainWelcomeForm();
                        // A delegate built for the same form and method equals the one Load holds,
                        // so the -= removes the real Load handler.
                        Form.Load -= Handler<EventHandler>(Form, "MainWelcomeFormV2_Load");
                        SetField(Form, "notifier", Notifier);
                        // The document manager is this process, reached over IPC through
                        // TestDocMgr.
                        SetField(Form, "documentManager", TestDocMgr.Invocation(Notifier));
                        // The form's own Document Manager handlers are handed to TestLauncher,
                        // which forwards every IPC call to them until Dispose clears them.
                        TestLauncher.Serve(Handler<JobCompleteHandler>(Form, "DocumentManager_JobComplete"),
                            Handler<PrintAbortHandler>(Form, "DocumentManager_PrintAbort"),
                            Handler<ShutDownHandler>(Form, "DocumentManager_ShutDown"),
                            Handler<RedactProjectHandler>(Form, "DocumentManager_RedactProject"));
                        // AnswerDialogs is hooked to Idle so it can answer modal dialogs while
                        // they run on this thread.
                        Application.Idle += AnswerDialogs;
                        // The constructor waits on this before it uses the form.
                        Form.Shown += (s, e) => ready.Set();
                        Application.Run(Form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        // The failure also sets ready, so the constructor reports the exception at
                        // once instead of waiting out the timeout.
                        ready.Set();
                    }
                });
                // WinForms dialogs and drag-and-drop data need a single-threaded apartment.
                _uiThread.SetApartmentState(ApartmentState.STA);
                // As a background thread, the message loop does not keep the test process alive.
                _uiThread.IsBackground = true;
                _uiThread.Start();
                Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "The main form did not open.");
                Assert.Null(failure);

                // Connects to the launcher's IPC server under this process's id, which
                // TestLauncher registers from Serve.
                LauncherProxy = (LauncherProxy)Activator.GetObject(typeof(LauncherProxy),
                    $"ipc://RR_Launcher_{Process.GetCurrentProcess().Id}/Launch");
            }

            public MainWelcomeForm Form { get; private set; }

            /// <summary>
            /// Reset replaces the notifier for each test and installs the new one on the form.
            /// </summary>
            public RecordingNotifier Notifier { get; private set; } = new RecordingNotifier();

            /// <summary>The launcher's IPC server, as the Document Manager calls it.</summary>
            public LauncherProxy LauncherProxy { get; }

            /// <summary>
            /// The type names of the dialogs answered, in the order they opened; the file dialog is
            /// recorded as "OpenFileDialog".
            /// </summary>
            public List<string> Dialogs { get; } = new List<string>();

            public List<string> PasswordPrompts { get; } = new List<string>();

            public string FileToChoose { get; set; }

            public string Password { get; set; }

            public Action<Form> SettingsAction { get; set; }

            /// <summary>What to do with any other dialog (but the licence's) instead of cancelling it.</summary>
            public Action<Form> DialogAction { get; set; }

            /// <summary>
            /// The help count taken at Reset, so HelpRequests counts only the current test's
            /// requests.
            /// </summary>
            private int helpRequestsAtReset;

            public int HelpRequests => TestDocMgr.HelpRequests - helpRequestsAtReset;

            /// <summary>
            /// The form's own live job table, which this property reads and changes directly.
            /// </summary>
            public IDictionary<int, LauncherJob> Jobs => (IDictionary<int, LauncherJob>)Field(Form, "CurrentJobsByID");

            public void Reset()
            {
                Ui(() =>
                {
                    Notifier = new RecordingNotifier();
                    SetField(Form, "notifier", Notifier);
                    // Clears the remembered password job, so a test's first PasswordRequired is
                    // not taken as a retry.
                    SetField(Form, "mostRecentPasswordJob", null);
                    Jobs.Clear();
                    Dialogs.Clear();
                    PasswordPrompts.Clear();
                    FileToChoose = null;
                    Password = null;
                    SettingsAction = null;
                    DialogAction = null;
                    ((IDictionary)Field(Form, "_queue")).Clear();
                    var projectsView = AllPresenters.MainWelcomePresenter.ProjectsView;
                    // Each project view is disposed before the list is cleared.
                    projectsView.ProjectViews.ForEach(v => v.Dispose());
                    projectsView.ProjectViews.Clear();
                    helpRequestsAtReset = TestDocMgr.HelpRequests;
                });
            }

            public void Ui(Action action)
            {
                // Invoke waits for the action, and exceptions thrown on the UI thread, failed
                // assertions included, come back to the caller.
                Form.Invoke(action);
            }

            public void Remember(LauncherJob job)
            {
                // The form's private Add registers the job under its id, as a real send would.
                Ui(() => Call(Form, "Add", job));
            }

            /// <summary>What StartRedactingFromDefaultFolder does after its licence gate, for the folder given.</summary>
            public void StartFolderJob(string folder)
            {
                Ui(() =>
                {
                    // RedactFolderJob is not public, so it is created by reflection from the
                    // folder and false.
                    var job = Activator.CreateInstance(typeof(MainWelcomeForm).Assembly.GetType("WelcomeLauncher.RedactFolderJob"),
                        Any, null, new object[] { folder, false }, null);
                    SetField(Form, "redactFolderJob", job);
                    // Sends the folder's first file, which the Document Manager's licence check
                    // then refuses.
                    Call(Form, "RedactNextFileFromFolder");
                });
            }

            public string MakeFolder(string name)
            {
                return Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
            }

            public string MakeTiff(string name)
            {
                string path = Path.Combine(_folder, name);
                // A blank 50×50 bitmap saved as TIFF; any subfolder in name must already exist, so
                // tests call MakeFolder first.
                using (var page = new Bitmap(50, 50))
                {
                    page.Save(path, ImageFormat.Tiff);
                }
                return path;
            }

            public void Dispose()
            {
                // Clears the forwarded handlers, so IPC calls arriving between test classes reach
                // no form.
                TestLauncher.Serve(null, null, null, null);
                try
                {
                    Ui(() =>
                    {
                        Application.Idle -= AnswerDialogs;
                        Form.Dispose();
                    });
                }
                finally
                {
                    // The temporary folder is deleted even if disposing the form fails.
                    Directory.Delete(_folder, true);
                }
            }

            private void AnswerDialogs(object sender, EventArgs e)
            {
                // Skips every thread but the form's own, where all dialogs are created and must be
                // touched.
                if (Thread.CurrentThread != _uiThread)
                {
                    return;
                }

                // The form behind the main form's openFileDialog, reached through private fields,
                // so the file dialog can be told apart from other open forms.
                var fileDialog = (Form)Field(Field(Form, "openFileDialog"), "form");
                foreach (var dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Skips forms that belong to another thread, forms that are hidden or not
                    // modal, and forms already answered; the Tag stops a dialog being answered
                    // twice on later Idle events before it closes.
                    if (dialog.InvokeRequired || !dialog.Visible || !dialog.Modal || dialog.Tag as string == "answered")
                    {
                        continue;
                    }

                    dialog.Tag = "answered";
                    if (dialog == fileDialog)
                    {
                        Dialogs.Add("OpenFileDialog");
                        var fileNames = (ComboBox)Field(Field(Form, "openFileDialog"), "fileNameComboBox");
                        // The chosen path is typed into the name box and then the open button is
                        // clicked, as a user would.
                        fileNames.Text = FileToChoose;
                        ((Button)Field(Field(Form, "openFileDialog"), "openSaveButton")).PerformClick();
                        continue;
                    }

                    Dialogs.Add(dialog.GetType().Name);
                    if (dialog is DocumentPasswordForm)
                    {
                        PasswordPrompts.Add(dialog.Controls["promptLabel"].Text);
                        dialog.Controls["passwordTextBox"].Text = Password;
                        // The prompt is recorded and the given password typed in before
                        // confirming, so PasswordPrompts shows what each request said.
                        dialog.DialogResult = DialogResult.OK;
                    }
                    else if (dialog is SettingsForm && SettingsAction != null)
                    {
                        SettingsAction(dialog);
                    }
                    else if (DialogAction != null && !(dialog is FormEnterSubscription))
                    {
                        DialogAction(dialog);
                    }
                    else
                    {
                        // Any dialog left unhandled is cancelled, so no modal dialog blocks a
                        // test.
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                }
            }

            private static T Handler<T>(object target, string method) where T : class
            {
                // Binds a delegate of type T to the named method on target, found on target's
                // runtime type.
                return (T)(object)Delegate.CreateDelegate(typeof(T), target, target.GetType().GetMethod(method, Any));
            }

            private static void SetField(object o, string name, object value)
            {
                // Looks only at the runtime type, unlike Field, so the field must be declared
                // there.
                o.GetType().GetField(name, Any).SetValue(o, value);
            }
        }
    }
}

/*
 * Tests the Welcome Launcher's ECM and Content Manager integration against stores kept as files in
 * a temporary folder, which the registry settings point to. An ECM object is
 * objects/<id>/object.json plus its version files. A Content Manager record is
 * records/<uri>/record.json plus its revision files. Each test builds these files, calls the
 * launcher form's or project view's non-public handlers by reflection on the form's UI thread, and
 * then checks the stored JSON, downloaded temporary files, new log text, dialogs shown and
 * notifier messages. One launcher form is shared through a collection fixture. So the constructor
 * resets it, and Dispose removes project views, restores settings and log level, and deletes the
 * files made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OCL_CM_Common;
using OCL_ECM;
using OCL_Logging;
using RapidRedact.Licence_dialogs;
using RapidRedact.SearchTargets;
using ScanReviewTool;
using WelcomeLauncher;
using WelcomeLauncher.Presenters;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>The tests that use the Welcome Launcher's main form share one: a process serves one launcher.</summary>
    [CollectionDefinition(Name)]
    public class WelcomeLauncherCollection : ICollectionFixture<WelcomeLauncherTests.LauncherFixture>
    {
        /// <summary>
        /// Test classes naming this collection share one launcher fixture, and xUnit runs them one
        /// after another rather than in parallel.
        /// </summary>
        public const string Name = "Welcome Launcher";
    }

    /// <summary>
    /// The ECM and Content Manager jobs of the Welcome Launcher, each on its own store folder (the "servers" of the
    /// OCL_ECM and OCL_CM stand-ins), named by the settings. The Feature checks (EcmIntegration,
    /// ContentManagerIntegration, RedactProjects) refuse here: each test sees its check refuse, then calls the
    /// launcher's code that runs after it. Sending a record to the Document Manager is refused by its licence check.
    /// </summary>
    [Collection(WelcomeLauncherCollection.Name)]
    public class EcmAndContentManagerTests : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly WelcomeLauncherTests.LauncherFixture _launcher;
        private readonly RegistryRestorer _registry = new RegistryRestorer();
        /// <summary>
        /// A unique folder per test instance, holding both stores. Dispose deletes it.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EcmCmTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _ecm;
        private readonly string _cm;
        private readonly string _log = Path.Combine(Log.CurrentLogsDirectory, Log.ModuleName + ".log");
        /// <summary>
        /// The log's length when the test starts. NewLog reads only what is added after it.
        /// </summary>
        private readonly long _logStart;
        /// <summary>
        /// Captured before the constructor raises the level, so Dispose can put it back.
        /// </summary>
        private readonly LogLevels _logLevel = Log.Level;
        /// <summary>
        /// Paths registered through TempFile. Dispose deletes them, since the helpers write them
        /// outside the test folder.
        /// </summary>
        private readonly List<string> _tempFiles = new List<string>();

        public EcmAndContentManagerTests(WelcomeLauncherTests.LauncherFixture launcher)
        {
            _launcher = launcher;
            // The launcher form is shared, so whatever an earlier test left in the fixture is
            // cleared first.
            _launcher.Reset();
            _ecm = Directory.CreateDirectory(Path.Combine(_folder, "ecm")).FullName;
            _cm = Directory.CreateDirectory(Path.Combine(_folder, "cm")).FullName;
            _registry.Set(RegistryRestorer.SettingsKey, nameof(Settings.EcmServerUrl), new Uri(_ecm).AbsoluteUri);
            _registry.Set(RegistryRestorer.SettingsKey, nameof(Settings.EcmAuthMethod), "IntegratedWindows");
            _registry.Set(RegistryRestorer.SettingsKey, nameof(Settings.ContentManagerConnection), "NetSdk");
            // The database server is the test folder and the database id "cm" is the name of the
            // cm folder under it.
            _registry.Set(RegistryRestorer.SettingsKey, nameof(Settings.ContentManagerDatabaseServer), _folder);
            _registry.Set(RegistryRestorer.SettingsKey, nameof(Settings.ContentManagerDatabaseId), "cm");
            // No ECM instance or Content Manager connection set by an earlier test is kept, so the
            // settings written above are the ones in use.
            EcmHelper.EcmInstance = null;
            ContentManagerHelper.ContentManagerConnection = null;
            _ = EcmHelper.DocumentConfig.Version + ContentManagerHelper.DocumentConfig.Version; // as the launcher's Main does
            Log.Level = LogLevels.Verbose; // the launcher notes the record it sends at this level
            _logStart = LogTail.Length(_log);
        }

        public void Dispose()
        {
            // Project views belong to the shared form. They are disposed and removed on its UI
            // thread so the next test's .Single() finds only its own view.
            _launcher.Ui(() =>
            {
                var projectsView = AllPresenters.MainWelcomePresenter.ProjectsView;
                projectsView.ProjectViews.ForEach(v => v.Dispose());
                projectsView.ProjectViews.Clear();
            });
            EcmHelper.EcmInstance = null;
            ContentManagerHelper.ContentManagerConnection = null;
            Log.Level = _logLevel;
            _registry.Dispose();
            // File.Delete does not throw when a registered file was never written.
            _tempFiles.ForEach(File.Delete);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void DroppedEcmDocumentIsDownloadedAndSentToTheDocumentManagerAsARecord()
        {
            EcmObject("fIN", "folder", "Inbox");
            string name = "Letter " + Guid.NewGuid().ToString("N");
            EcmDocument("A1", "fIN", name);
            // Drag-drop text naming ECM object A1 in the "ECM:<id>" form.
            var data = new DataObject(DataFormats.UnicodeText, "ECM:A1");

            // The drop goes through the form's tile handler. Here the EcmIntegration check refuses
            // it and only writes to the log.
            Drop(data);
            Assert.Contains("HandleEcmDrop shouldn't be called unless ECM integration is enabled", NewLog());

            // Behind the EcmIntegration check, with RedactProjects off: the branch HandleEcmDrop takes
            var sent = Assert.Throws<RapidRedactException>(() => Run("HandleEcmDropProjectsDisabled", EcmDragDropHelper.GetIds(data)));

            Assert.StartsWith("Failed to redact file", sent.Message); // DocumentManagerInvocation.RedactRecord's licence check
            // The only dialog shown is the subscription dialog.
            Assert.Equal(new[] { nameof(FormEnterSubscription) }, _launcher.Dialogs);
            Assert.Contains("Starting job of type (File) to redact record ECM:A1", NewLog());
            // The downloaded file is the document's stored version. It is named after the
            // document, with its .tif extension, in the helpers' "ECM" temporary folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_ecm, "objects", "A1", "v1.tif")), File.ReadAllBytes(TempFile("ECM", name + ".tif")));
        }

        [Fact]
        public void EcmCaseFileBecomesAProjectWhoseTargetsAreSavedAsANewVersionAndRefreshReadsItAgain()
        {
            // The definition that marks qCASE as a case file.
            File.WriteAllText(Path.Combine(_ecm, "definitions.json"), "[{ Id: 'dCASE', InternalName: 'ois:type:opengovfile' }]");
            // The catalogue fields read from the case: "v" points at the variables object, "p"
            // holds the project document and "i" holds the input folder.
            File.WriteAllText(Path.Combine(_ecm, "fields.json"),
                "[{ Id: 'v', InternalName: 'redact:field:variables' }, { Id: 'p', InternalName: 'redact:field:project' }, { Id: 'i', InternalName: 'redact:field:inputcontainer' }]");
            EcmObject("qCASE", "file", "Case 7", null, new { DefinitionId = "dCASE", CatalogueValues = Catalogue(("v", "eVARS")) });
            // Its project field starts empty and its input container is fIN.
            EcmObject("eVARS", "electronicobject", "Redact Variables", "qCASE", new { CatalogueValues = Catalogue(("p", null), ("i", "fIN")) });
            EcmObject("fIN", "folder", "Sensitive documents");
            EcmDocument("A1", "fIN", "A letter");
            // An alias of A1 in the same folder. Items end up holding A1 only, not a second entry
            // for the alias.
            EcmObject("zALIAS", "alias", "Z alias of the letter", "fIN", new { OriginalId = "A1" });

            // Drag-drop text naming the case file qCASE.
            var data = new DataObject(DataFormats.UnicodeText, "ECM:qCASE");
            Run("HandleEcmDropProjectsDisabled", EcmDragDropHelper.GetIds(data)); // RedactProjects off: refused
            // The refusal is reported as the notifier's one message.
            Assert.Contains("needs the Redact Projects feature", _launcher.Notifier.Messages.Single().Text);

            Run("HandleEcmDropProjectsEnabled", EcmDragDropHelper.GetIds(data)); // behind the RedactProjects check
            var view = AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single();
            string projectId = view.Project.SaveLocation; // the project document made in the case file
            // Registered only so Dispose deletes the project files the launcher downloads.
            TempFile("ECM", view.Project.Id + ".redactProj");
            TempFile("ECM", "Redact Project.redactProj");
            Assert.Equal(new[] { "A1" }, view.Project.Items.Keys);
            // The new project document's id is written into the variables object's "p" field.
            Assert.Equal(projectId, (string)CatalogueValue("eVARS", "p"));

            // Redaction targets: what RedactionTargetsMenuItem_Click does around its dialog
            _launcher.Ui(() =>
            {
                // The version id this returns is the one SaveProject then saves to.
                string versionId = Wait<string>(CallOn(view, "RefreshProjectIfNecessary"));
                view.Project.SetRedactionTargets(new List<SearchTarget> { new PlainTextSearchTarget(Guid.NewGuid(), "Smith", true, true, null, false) });
                Wait<string>(CallOn(view, "SaveProject", versionId));
            });
            // The targets are saved as version 2 of the project document, and that version is
            // released.
            Assert.Contains("Smith", (string)ProjectVersion(projectId, 2)["RedactionTargetsXml"]);

            // A new document in the case's input folder: refresh saves and shows the project again
            EcmDocument("A2", "fIN", "Another letter");
            _launcher.Ui(() => CallOn(view, "RefreshProjectMenuItem_Click", view, EventArgs.Empty));
            // Version 3, saved by the refresh, lists both documents of the input folder.
            Assert.Equal(new[] { "A1", "A2" }, ((JObject)ProjectVersion(projectId, 3)["Items"]).Properties().Select(p => p.Name));
            Assert.Equal(new[] { "A1", "A2" }, view.Project.Items.Keys);
            Assert.Contains("Smith", view.Project.RedactionTargetsXml);
            Assert.Null(EcmHelper.DefaultConfig.ProjectDocumentId); // the project changed a config of its own

            // A version saved elsewhere without A2. Its refresh before the targets editor fails here (the project file
            // cannot be downloaded): the version made for the editor is not left open.
            string objectJson = Path.Combine(_ecm, "objects", projectId, "object.json");
            // stored is the project's object.json. withoutA2 is the released version 3 with A2
            // taken out.
            JObject stored = JObject.Parse(File.ReadAllText(objectJson)), withoutA2 = ProjectVersion(projectId, 3);
            ((JObject)withoutA2["Items"]).Remove("A2");
            File.WriteAllText(Path.Combine(_ecm, "objects", projectId, "elsewhere.redactProj"), withoutA2.ToString());
            ((JArray)stored["Versions"]).Add(JObject.FromObject(new { Number = 4, Released = true, FileName = "elsewhere.redactProj" }));
            // Version 4 is now the latest and released, with its file written beside the others.
            File.WriteAllText(objectJson, stored.ToString());
            string download = TempFile("ECM", "Redact Project.redactProj");
            File.Delete(download);
            // A directory in place of the file makes the next download of the project file fail.
            Directory.CreateDirectory(download);
            // The refresh fails with UnauthorizedAccessException, thrown back through Wait.
            _launcher.Ui(() => Assert.ThrowsAny<UnauthorizedAccessException>(() => Wait<string>(CallOn(view, "RefreshProjectIfNecessary"))));
            Directory.Delete(download, true);
            // No version is left unreleased after the failure.
            Assert.All(JObject.Parse(File.ReadAllText(objectJson))["Versions"], v => Assert.True((bool)v["Released"]));

            // The timer's refresh drops the row of A2, follows the new A1 and Redact All sends what is left
            _launcher.Ui(() => CallOn(view, "Timer_Tick", null, EventArgs.Empty));
            // The project view's private list of items.
            var list = (ListView)view.GetType().GetField("_listView", Any).GetValue(view);
            _launcher.Ui(() => Assert.Equal(new[] { "A1" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text)));
            // Registered so Dispose deletes the document that Redact All downloads.
            TempFile("ECM", "A letter.tif");
            _launcher.Ui(() => ((Button)view.GetType().GetField("_redactButton", Any).GetValue(view)).PerformClick());
            // The record job is started in the background, so the log is polled for up to 10
            // seconds.
            for (int i = 0; i < 100 && !NewLog().Contains("redact record ECM:A1"); i++) Thread.Sleep(100);
            Assert.Contains("Starting job of type (File) to redact record ECM:A1", NewLog());
            _launcher.Ui(() => view.Project.Items["A1"].Status = ProjectItemStatus.Processed);
            // The third column shows the item's status as display text.
            _launcher.Ui(() => Assert.Equal(ProjectItemStatus.Processed.GetDisplayText(), list.Items[0].SubItems[2].Text));

            // A refresh whose save fails (the project file cannot be written) leaves no new version open
            EcmDocument("A3", "fIN", "Third letter");
            string projectFile = TempFile("ECM", view.Project.Id + ".redactProj");
            File.Delete(projectFile);
            // A directory in the project file's place makes the refresh's save fail.
            Directory.CreateDirectory(projectFile);
            _launcher.Ui(() => CallOn(view, "RefreshProjectMenuItem_Click", view, EventArgs.Empty));
            Directory.Delete(projectFile);
            // Read back after the failed refresh to check the versions.
            var versions = JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", projectId, "object.json")))["Versions"];
            Assert.All(versions, v => Assert.True((bool)v["Released"]));

            // A project document saved without an ECM config opens again from its case file
            string saved = Path.Combine(_ecm, "objects", projectId, (string)versions.Last["FileName"]);
            // The latest saved project document, rewritten below without its EcmIntegrationConfig.
            JObject withoutConfig = JObject.Parse(File.ReadAllText(saved));
            withoutConfig.Remove("EcmIntegrationConfig");
            File.WriteAllText(saved, withoutConfig.ToString());
            // The case file is dropped again, this time with the config missing from the saved
            // document.
            Run("HandleEcmDropProjectsEnabled", EcmDragDropHelper.GetIds(data));
            var reopened = AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single();
            // A new view replaced the one shown before.
            Assert.NotSame(view, reopened);
            Assert.Equal(projectId, reopened.Project.EcmIntegrationConfig.ProjectDocumentId);
        }

        [Fact]
        public void DroppedContentManagerRecordIsDownloadedAndSentToTheDocumentManagerAsARecord()
        {
            // A unique original file name, so the downloaded copy cannot be a file left by an
            // earlier run.
            string name = "letter " + Guid.NewGuid().ToString("N") + ".tif";
            // Record 1 is a top-level container of the Case type, with no document.
            CmRecord(1, "Case 7", CaseType, 0);
            // Record 2 is a document filed in record 1, with one revision.
            CmRecord(2, "Letter", DocumentType, 1, name);
            // Drag-drop text naming Content Manager record 2 in the "CM:<uri>" form.
            var data = new DataObject(DataFormats.UnicodeText, "CM:2");

            // Here the ContentManagerIntegration check refuses the drop and only writes to the
            // log.
            Drop(data);
            Assert.Contains("HandleContentManagerDrop shouldn't be called unless Content Manager integration is enabled", NewLog());

            Run("HandleCMItem", ContentManagerDragDropHelper.GetIds(data)); // behind the ContentManagerIntegration check

            Assert.Equal(new[] { nameof(FormEnterSubscription) }, _launcher.Dialogs); // DocumentManagerInvocation.RedactRecord's licence check
            // The failed send is reported as the notifier's one message, naming the record.
            Assert.Equal("Unable to handle Content Manager object ID '2'", _launcher.Notifier.Messages.Single().Text);
            Assert.Contains("Starting job of type (File) to redact record CM:2", NewLog());
            // The downloaded file is revision 1's stored file, under its original file name in the
            // "CM" temporary folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_cm, "records", "2", "r1.tif")), File.ReadAllBytes(TempFile("CM", name)));
        }

        [Fact]
        public void ContentManagerContainerBecomesAProjectRecordAndItsTargetsAreSavedBack()
        {
            CmRecord(1, "Case 7", CaseType, 0);
            CmRecord(2, "Letter", DocumentType, 1, "letter.tif");

            Run("HandleContentManagerContainer", "1"); // the project record is made, then the RedactProjects check refuses to show it
            Assert.Contains("needs the Redact Projects feature", _launcher.Notifier.Messages.Single().Text);
            // The new project record is record 3, the first URI after the two made above.
            var record = CmStored(3);
            // Registered so Dispose deletes the project file the helper wrote.
            TempFile("CM", (string)record["Revisions"][0]["OriginalFileName"]);
            // The project record has the project type and is filed in container 1.
            Assert.Equal(new[] { (long)ProjectType, 1 }, new[] { (long)record["RecordTypeUri"], (long)record["ContainerUri"] });
            // Revision 1 of the project lists document record 2 as its only item.
            Assert.Equal(new[] { "2" }, ((JObject)CmRevision(3, 1)["Items"]).Properties().Select(p => p.Name));

            // Opened again (the existing project record is read), shown behind the check, and its targets saved
            Run("AddProjectToProjectsView", ContentManagerHelper.CreateProjectFromContainer("1"));
            var view = AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single();
            _launcher.Ui(() =>
            {
                string id = Wait<string>(CallOn(view, "RefreshProjectIfNecessary"));
                view.Project.SetRedactionTargets(new List<SearchTarget> { new PlainTextSearchTarget(Guid.NewGuid(), "Smith", true, true, null, false) });
                Wait<string>(CallOn(view, "SaveProject", id));
            });
            // The targets are saved as revision 2 of record 3.
            Assert.Contains("Smith", (string)CmRevision(3, 2)["RedactionTargetsXml"]);
            // Saving reused record 3. No further record was made.
            Assert.False(Directory.Exists(Path.Combine(_cm, "records", "4")));
            Assert.Null(ContentManagerHelper.DefaultConfig.ProjectDocumentId); // the project changed a config of its own
        }

        [Fact]
        public void RedactProjectRequestsForEcmAndContentManagerOpenTheirProjects()
        {
            EcmObject("fIN", "folder", "Inbox");
            EcmDocument("A1", "fIN", "Letter");
            CmRecord(1, "Case 7", CaseType, 0);
            CmRecord(2, "Letter", DocumentType, 1, "letter.tif");

            // As the Document Manager passes on the command-line launcher's requests
            _launcher.LauncherProxy.RedactProject(ProjectSourceType.ECM, "fIN");
            _launcher.LauncherProxy.RedactProject(ProjectSourceType.ContentManager, "1");

            // Both requests reach the RedactProjects check and are refused there.
            Assert.Equal(2, _launcher.Notifier.Messages.Count(m => m.Text.Contains("needs the Redact Projects feature")));
            // The Content Manager request made its project record before the refusal.
            Assert.Equal(new[] { "2" }, ((JObject)CmRevision(3, 1)["Items"]).Properties().Select(p => p.Name)); // the container's project
            // Registered so Dispose deletes the project file the helper wrote.
            TempFile("CM", (string)CmStored(3)["Revisions"][0]["OriginalFileName"]);

            Run("HandleEcmDropProjectsEnabled", new List<string> { "fIN" }); // the ECM request behind the RedactProjects check
            var project = AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single().Project;
            // The project takes its title from the folder's name.
            Assert.Equal("Inbox", project.Title);
            Assert.Equal(new[] { "A1" }, project.Items.Keys);
        }

        [Fact]
        public void AnItemRedactedFromAnEcmProjectIsSavedToEcmLinkedToItsOriginalAndShownRedacted()
        {
            EcmObject("fIN", "folder", "Inbox");
            string name = "Letter " + Guid.NewGuid().ToString("N");
            EcmDocument("A1", "fIN", name);
            Run("HandleEcmDropProjectsEnabled", new List<string> { "fIN" }); // the project, behind the RedactProjects check
            var view = AllPresenters.MainWelcomePresenter.ProjectsView.ProjectViews.Single();
            // The project view's private list of items.
            var list = (ListView)view.GetType().GetField("_listView", Any).GetValue(view);

            // The item activated: its record job reaches DocumentManagerInvocation's licence check
            _launcher.Ui(() =>
            {
                list.Items[0].Selected = true;
                // Activating the selected row starts a record job for A1.
                CallOn(view, "List_ItemActivate", list, EventArgs.Empty);
            });
            // The job starts in the background, so the log is polled for up to 10 seconds.
            for (int i = 0; i < 100 && !NewLog().Contains("redact record ECM:A1"); i++) Thread.Sleep(100);
            Assert.Contains("Starting job of type (File) to redact record ECM:A1", NewLog());
            // Registered so Dispose deletes the document that was downloaded.
            TempFile("ECM", name + ".tif");

            // The Review Tool as the Document Manager starts it for that job, finalised: its ECM save, behind the EcmIntegration check
            string redacted = Path.Combine(_folder, "R - Letter.tif");
            MakeTiff(redacted);
            // The command line holds a job id, the File destination, the ECM origin of A1 and the
            // redacted file.
            using (var form = new MainReviewForm(new ReviewToolCommandLine(new[] { "28", "/destinations", "File", "/origin", "ECM:A1", "/file", redacted })))
            {
                ((Task)CallOn(form, "SaveToEcm", redacted)).Wait(30000);
            }

            // A1's object.json now carries one link, whose TargetId names the redacted copy.
            string linked = (string)JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", "A1", "object.json")))["Links"].Single()["TargetId"];
            JObject copy = JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", linked, "object.json")));
            // The copy is filed in the same folder as A1.
            Assert.Equal("fIN", (string)copy["ParentId"]);
            // The copy's first version holds the redacted file's bytes.
            Assert.Equal(File.ReadAllBytes(redacted), File.ReadAllBytes(Directory.GetFiles(Path.Combine(_ecm, "objects", linked), "v1.*").Single()));
            _launcher.Ui(() => CallOn(view, "Timer_Tick", null, EventArgs.Empty)); // the project's refresh
            _launcher.Ui(() => Assert.Equal(ProjectItemStatus.Processed.GetDisplayText(), list.Items.Cast<ListViewItem>().Single().SubItems[2].Text));

            // Hidden while redacted items are hidden, it shows its new status when that brings it back
            var showRedacted = (ToolStripMenuItem)view.GetType().GetField("_showRedactedMenuItem", Any).GetValue(view);
            // Hides redacted items. The finally block clicks again to show them, so the shared
            // form is left as it was.
            _launcher.Ui(() => showRedacted.PerformClick());
            try
            {
                // Setting the status brings the hidden item back into the list.
                _launcher.Ui(() => view.Project.Items["A1"].Status = ProjectItemStatus.Unprocessed);
                _launcher.Ui(() => Assert.Equal(ProjectItemStatus.Unprocessed.GetDisplayText(), list.Items.Cast<ListViewItem>().Single().SubItems[2].Text));
            }
            finally
            {
                _launcher.Ui(() => showRedacted.PerformClick());
            }
        }

        [Fact]
        public void CommandLineOriginsAreToldApartAndFetchedByTheHelpers()
        {
            // What RedactRecordAction (RapidRedactLauncher) asks of the helpers for /origin ECM:<id> and CM:<uri>
            string name = "Memo " + Guid.NewGuid().ToString("N");
            EcmObject("fIN", "folder", "Inbox");
            EcmDocument("A1", "fIN", name);
            CmRecord(1, "Case 7", CaseType, 0);
            CmRecord(2, "Memo", DocumentType, 1, name + ".tif");
            CmRecord(3, "Redact Project", ProjectType, 1, name + ".redactProj");

            // The trailing slash after the id is accepted, and fIN is a folder.
            Assert.True(EcmHelper.IsFolder(EcmHelper.GetObjectId("ECM:fIN/"))); // sent as a project
            // The version suffix after the id is accepted.
            string documentId = EcmHelper.GetObjectId("ECM:A1:v#1");
            Assert.False(EcmHelper.IsFile(documentId) || EcmHelper.IsFolder(documentId)); // fetched, and sent as a record
            Assert.Equal(TempFile("ECM", name + ".tif"), EcmHelper.MakeDocumentFile(documentId).Result);
            Assert.Equal("ECM:A1", EcmHelper.MakeEcmPath(documentId));
            // The slash in "Q1/Q2" cannot appear in a file name.
            EcmDocument("A2", "fIN", "Q1/Q2 " + name); // a name that is no file name
            // The slash becomes a space, so "Q1/Q2 Memo…" is saved as "Q1 Q2 Memo….tif".
            Assert.Equal(TempFile("ECM", "Q1 Q2 " + name + ".tif"), EcmHelper.MakeDocumentFile("A2").Result);

            // Record 1 is a case, and cases are not electronic.
            Assert.False(ContentManagerHelper.IsElectronic(ContentManagerHelper.GetObjectId("CM:1"))); // sent as projects
            Assert.True(ContentManagerHelper.IsProject(ContentManagerHelper.GetObjectId("CM:3")));
            // Record 2 is an electronic document and not a project.
            Assert.False(ContentManagerHelper.IsProject("2") || !ContentManagerHelper.IsElectronic("2")); // fetched, and sent as a record
            Assert.Equal(TempFile("CM", name + ".tif"), ContentManagerHelper.MakeDocumentFile("2", true));
            Assert.Equal("CM:2", ContentManagerHelper.MakeContentManagerPath("2"));
        }

        /// <summary>
        /// Only the log text written since the constructor.
        /// </summary>
        private string NewLog() => LogTail.Since(_log, _logStart);

        private void Drop(IDataObject data)
        {
            // A drop at (0, 0) with no key state, allowing and asking for Copy.
            var e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            // Runs the form's tile drop handler on the launcher's UI thread.
            _launcher.Ui(() => Call("TileQuickStart_DragDrop", _launcher.Form, e));
        }

        /// <summary>Runs one of the launcher's handlers on its UI thread; rethrows what it throws.</summary>
        private object Run(string method, params object[] args)
        {
            object result = null;
            _launcher.Ui(() => result = Call(method, args));
            // Handlers that return a Task are waited for here, after the UI call has returned.
            // GetResult rethrows the task's own exception rather than an AggregateException.
            if (result is Task task)
            {
                task.GetAwaiter().GetResult();
            }
            return result;
        }

        /// <summary>
        /// Finds a form method by name alone, so it needs a name that is not overloaded.
        /// </summary>
        private object Call(string method, params object[] args)
        {
            try
            {
                return typeof(MainWelcomeForm).GetMethod(method, Any).Invoke(_launcher.Form, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the handler's own exception rather than the reflection wrapper, so
                // Assert.Throws can match its type.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Record type URIs, used both in record-types.json and in each record's RecordTypeUri.
        /// </summary>
        private const long DocumentType = 1, ProjectType = 2, CaseType = 3;

        private void CmRecord(long uri, string title, long type, long container, string document = null)
        {
            string folder = Directory.CreateDirectory(Path.Combine(_cm, "records", uri.ToString())).FullName;
            // Rewritten on every call with the same three types, so the type list is there
            // whichever record comes first.
            File.WriteAllText(Path.Combine(_cm, "record-types.json"), $"[{{ Uri: {DocumentType}, Name: 'Document' }}, " +
                $"{{ Uri: {ProjectType}, Name: 'Redact Project' }}, {{ Uri: {CaseType}, Name: 'Case' }}]");
            // A record with a document gets one revision, stored as r1.tif under its original
            // name. A record without one is a container with no revisions.
            var revisions = document == null ? new object[0] : new object[] { new { Number = 1, FileName = "r1.tif", OriginalFileName = document, Extension = "tif" } };
            File.WriteAllText(Path.Combine(folder, "record.json"), JsonConvert.SerializeObject(new
            {
                Number = "REC/" + uri, Title = title, RecordTypeUri = type, IsContainer = document == null, ContainerUri = container, Revisions = revisions
            }));
            if (document != null)
            {
                MakeTiff(Path.Combine(folder, "r1.tif"));
            }
        }

        /// <summary>
        /// Parses record.json of the record with that URI.
        /// </summary>
        private JObject CmStored(long uri) => JObject.Parse(File.ReadAllText(Path.Combine(_cm, "records", uri.ToString(), "record.json")));

        /// <summary>
        /// Finds the revision with that number and parses the file it names as JSON. Only project
        /// records, whose revisions are project files, can be read this way.
        /// </summary>
        private JObject CmRevision(long uri, int number)
        {
            var revision = CmStored(uri)["Revisions"].Single(r => (int)r["Number"] == number);
            return JObject.Parse(File.ReadAllText(Path.Combine(_cm, "records", uri.ToString(), (string)revision["FileName"])));
        }

        /// <summary>
        /// The catalogue shape the ECM objects carry: one entry whose FieldValues pair each field
        /// id with its values. A null value gives an empty Values array, so ("p", null) leaves the
        /// project field blank.
        /// </summary>
        private static object Catalogue(params (string Field, string Value)[] values) => new[]
        {
            new { FieldValues = values.Select(v => new { Field = new { Id = v.Field }, Values = v.Value == null ? new object[0] : new object[] { new { Value = v.Value } } }) }
        };

        /// <summary>
        /// Reads the first value of a field from the object's first catalogue entry.
        /// </summary>
        private JToken CatalogueValue(string id, string field) =>
            JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", id, "object.json")))["CatalogueValues"][0]["FieldValues"]
                .Single(f => (string)f["Field"]["Id"] == field)["Values"][0]["Value"];

        /// <summary>
        /// Fails unless the version is released, then parses its project file.
        /// </summary>
        private JObject ProjectVersion(string id, int number)
        {
            var obj = JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", id, "object.json")));
            var version = obj["Versions"].Single(v => (int)v["Number"] == number);
            Assert.True((bool)version["Released"]);
            return JObject.Parse(File.ReadAllText(Path.Combine(_ecm, "objects", id, (string)version["FileName"])));
        }

        /// <summary>
        /// Blocks on a Task&lt;T&gt; returned through reflection and rethrows its own exception.
        /// </summary>
        private static T Wait<T>(object task) => ((Task<T>)task).GetAwaiter().GetResult();

        /// <summary>
        /// Finds a method on any object by name alone, so it needs a name that is not overloaded.
        /// </summary>
        private static object CallOn(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any).Invoke(o, args);

        /// <summary>A file the helpers write in their temporary folder (deleted after the test).</summary>
        private string TempFile(string tag, string fileName)
        {
            // The helpers' temporary folder for that tag. The path is registered for deletion
            // whether or not a file is ever written there.
            string path = Path.Combine(IntegrationsHelper.GetTempDirPath(tag), fileName);
            _tempFiles.Add(path);
            return path;
        }

        private void EcmObject(string id, string type, string name, string parent = null, object more = null)
        {
            // ParentId is written as null for a top-level object.
            var obj = JObject.FromObject(new { Type = type, Name = name, ParentId = parent });
            if (more != null)
            {
                // Adds the extra properties, such as a definition, catalogue values, versions or
                // OriginalId, to the stored object.
                obj.Merge(JObject.FromObject(more));
            }
            string folder = Directory.CreateDirectory(Path.Combine(_ecm, "objects", id)).FullName;
            File.WriteAllText(Path.Combine(folder, "object.json"), obj.ToString());
        }

        private void EcmDocument(string id, string parent, string name)
        {
            // A document with one released version, stored as v1.tif.
            EcmObject(id, "document", name, parent, new { Extension = "tif", Versions = new[] { new { Number = 1, Released = true, FileName = "v1.tif" } } });
            MakeTiff(Path.Combine(_ecm, "objects", id, "v1.tif"));
        }

        private static void MakeTiff(string path)
        {
            // A blank 40×30 image, saved as a one-page TIFF.
            using (var page = new Bitmap(40, 30))
            {
                page.Save(path, ImageFormat.Tiff);
            }
        }
    }
}

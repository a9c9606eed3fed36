/*
 * Runs the launcher's main window. On load it builds the sidebar and welcome tiles. It turns
 * files, folders and ECM or ContentManager ids, arriving from dialogs, drag and drop or
 * LauncherProxy callbacks, into redaction jobs started through DocumentManager. Each job started
 * here is recorded in CurrentJobsByID under the id DocumentManager returned. When a completion
 * callback arrives, that entry picks the next step: the next queued project item, the next
 * default-folder file, a password prompt or an error message. Default-folder runs share
 * redactFolderJob, and project items pass through _queue. notifier is only created in the Load
 * handler, so most of the flow depends on Load having run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCL_ECM;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using OCL_UI;
using OCL_UI.Events;
using RapidRedact;
using RapidRedact.Processes;
using RapidRedact.SearchTargets;
using OCL_CM_Common;
using RapidRedactSharedUI;
using Assembly = System.Reflection.Assembly;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace WelcomeLauncher
{
    public class MainWelcomeForm : OdlMainForm
    {
        /// <summary>
        /// Shared presenter from AllPresenters. It owns the welcome, projects and about views,
        /// switches between them and raises ViewChangeEvent, which drives the sidebar highlight.
        /// </summary>
        private readonly Presenters.MainWelcomePresenter _mainPresenter = Presenters.AllPresenters.MainWelcomePresenter;
        /// <summary>
        /// Maps a view to the sidebar button that shows it, so a view change can highlight the
        /// right button. Only the welcome, about and (when licensed) projects views are added, so
        /// other views leave the highlight alone.
        /// </summary>
        private readonly Dictionary<IOdlView, OdlButton> _buttonViewLookup = new Dictionary<IOdlView, OdlButton>();
        /// <summary>
        /// Button currently drawn as selected; null until the first view change that has a matching
        /// button.
        /// </summary>
        private OdlButton _currentlySelectedButton;
        private OdlButton _menuButton;
        private OdlButton _welcomeButton;
        private OdlButton _projectsViewButton;
        private OdlButton _aboutButton;
        /// <summary>
        /// Single processing engine instance. It decides each file's processing method and is
        /// handed to the About and Settings forms and to the plugin set up in CreateTrapezePlugin.
        /// </summary>
        private Trapeze trapeze = new RapidRedactTrapeze();
        /// <summary>
        /// Jobs started by this form, keyed by the id DocumentManager returned. An entry lives from
        /// Add until JobCompleted removes it, and its presence is how a completion is recognised as
        /// one of ours.
        /// </summary>
        private Dictionary<int, LauncherJob> CurrentJobsByID = new Dictionary<int, LauncherJob>();
        /// <summary>
        /// Non-null only while a default-folder run is in progress: set in
        /// StartRedactingFromDefaultFolder, cleared by DeleteRedactFolderJob on completion, cancel,
        /// abort or an empty or missing folder.
        /// </summary>
        private RedactFolderJob redactFolderJob;
        /// <summary>
        /// Assigned in the Load handler; until then it is null, including for the lazily built
        /// DocumentManager.
        /// </summary>
        private RapidRedact.Notifier notifier;
        /// <summary>
        /// Created at the end of Load by CreateTrapezePlugin and shared with the Settings form and
        /// the presenter.
        /// </summary>
        private TrapezePlugin trapezePlugin;
        /// <summary>
        /// Persisted value used as the open dialog's InitialDirectory; SelectFileAndRedact
        /// overwrites it with the path of each file the user picks.
        /// </summary>
        private StickyString m_originalFilesFolder = new StickyPath("Original files folder", Environment.SpecialFolder.Personal);
        private StickyBool m_closeWhenComplete = new StickyBool("Close welcome menu when work complete", false);
        /// <summary>
        /// Becomes true once Load has finished restoring the window, so LocationChanged events
        /// fired while the window is being set up do not recompute MaximizedBounds.
        /// </summary>
        private bool _stickyWindowRestored = false;
        /// <summary>
        /// Time the hamburger menu last closed; MenuButton_Click ignores clicks within 500 ms of
        /// it.
        /// </summary>
        private DateTime _contextMenuLastClosedWhen;
        /// <summary>
        /// Project items waiting to be redacted, keyed by ProjectItem.GetId() so the same item is
        /// never queued twice. Items are taken one at a time by RedactNextInQueue. The queue is
        /// cleared whenever a new single file, folder or project is opened, so items from an
        /// earlier activation are dropped.
        /// </summary>
        private readonly Dictionary<string, ProjectItem> _queue = new Dictionary<string, ProjectItem>();
        /// <summary>
        /// Backing field for the lazy DocumentManager property.
        /// </summary>
        private DocumentManagerInvocation documentManager;
        /// <summary>
        /// Job whose file the user last supplied a password for. Comparing its path with the next
        /// prompt's file tells the password dialog whether this is a repeat prompt for the same
        /// file; cancelling the dialog resets it.
        /// </summary>
        private LauncherJob mostRecentPasswordJob;

        /// <summary>
        /// Designer container that owns the image lists, context menu and tooltip; Dispose releases
        /// it.
        /// </summary>
        private IContainer components;
        private ImageList buttonImageList;
        private ImageList buttonImageList2;
        private OpenFileDialog openFileDialog;
        private ImageList buttonImageList1;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem quickStartToolStripMenuItem;
        private ToolStripMenuItem defaultFoldersToolStripMenuItem;
        private ToolStripMenuItem scanToolStripMenuItem;
        private ToolStripMenuItem reportsToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolTip toolTip;

        public MainWelcomeForm()
        {
            // Controls must exist before branding, customisation, language and theme are applied
            // to them, so this call comes first.
            InitializeComponent();
            TitleBar.AddBranding(SharedResources.objective_redact_logo);
            CustomisationHelper.Customise(this);
            // Runs after customisation, so the localised text is applied to the customised
            // controls.
            ApplyLanguage(this);
            BackColor = Theme.Current.Layer1BGC;

            // Remove default drop shadow from context menu
            ThemeHelper.InitializeMenu(contextMenuStrip);
            // Timestamp kept for the menu button's reopen guard.
            contextMenuStrip.Closed += ContextMenuStrip_Closed;

            // The presenter is given this form and subscribed to before Load, so view changes made
            // during Load already update the sidebar highlight.
            _mainPresenter.SetOdlMainForm(this);
            _mainPresenter.ViewChangeEvent += MainPresenter_ViewChangeEvent;
        }

        /// <summary>
        /// Creates the DocumentManagerInvocation on first use with whatever notifier holds at that
        /// moment. It must therefore first be used after Load has set notifier, otherwise null is
        /// passed in.
        /// </summary>
        private DocumentManagerInvocation DocumentManager
        {
            get
            {
                if (documentManager == null)
                {
                    documentManager = new DocumentManagerInvocation(notifier);
                }

                return documentManager;
            }
        }

        /// <summary>
        /// Applies the stored locale to the form. If ChangeCulture throws, the stored code is
        /// replaced with "Default" so the failing culture is not read from settings again, and the
        /// error is logged; the form keeps its current text.
        /// </summary>
        private void ApplyLanguage(Form form)
        {
            var language = Settings.RedactLanguageLocaleCode;
            try
            {
                RuntimeLocalizer.ChangeCulture(form, language);
            }
            catch (Exception ex)
            {
                Settings.RedactLanguageLocaleCode = "Default";
                Log.Error(ex, $"Failed set language to {language}");
            }
        }

        /// <summary>
        /// Builds the hidden plugin control and registers it with the engine. Trim checks run
        /// first, then the control is added to Controls before InitialisePlugin is given the ini
        /// file name, preferences root and product name. Load calls this as its last step.
        /// </summary>
        private void CreateTrapezePlugin()
        {
            RapidRedact.RapidRedact.PerformTrimChecks(trapeze, this);

            trapezePlugin = new global::OCL_Trapeze.TrapezePlugin();
            trapezePlugin.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
                                | AnchorStyles.Left)
                               | AnchorStyles.Right;
            trapezePlugin.BackColor = SystemColors.ControlLight;
            trapezePlugin.Location = new Point(13, 269);
            trapezePlugin.Name = "trapezePlugin";
            trapezePlugin.Size = new Size(75, 23);
            trapezePlugin.TabIndex = 0;
            // The plugin is never shown; it only has to exist as a control on the form.
            trapezePlugin.Visible = false;
            Controls.Add(trapezePlugin);

            trapeze.InitialisePlugin(trapezePlugin, "WelcomePlugin.ini", Settings.TrapezePreferencesRoot,
                RapidRedact.RapidRedact.ProductName);
        }
        
        /// <summary>
        /// Opens the report browser only after two gates: an unlicensed Reporting feature shows an
        /// explanation and stops, and if saving reporting data is off the user must confirm a data
        /// location first. Cancelling that confirmation stops without opening the browser.
        /// </summary>
        private void ShowReportBrowser()
        {
            if (!Feature.Reporting.Licensed)
            {
                var f = new ReportingNotLicensedForm();
                f.ShowDialog(this);
                return;
            }

            if (!Settings.SaveReportingData)
            {
                if (!ConfirmReportingDataSettings())
                {
                    return;
                }
            }

            using (var f = new RapidRedact.Reporting.Browser.ReportBrowserForm())
            {
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// True only when the location dialog closes with OK; any other result, including closing
        /// it, counts as a refusal.
        /// </summary>
        private bool ConfirmReportingDataSettings()
        {
            using (var f = new global::RapidRedact.ReportingDataLocationForm())
            {
                return f.ShowDialog(this) == DialogResult.OK;
            }
        }

        private void ShowHelpTopics()
        {
            DocumentManager.ShowHelpTopics();
        }

        /// <summary>
        /// Any failure while showing the About dialog is logged only; nothing is shown to the user.
        /// </summary>
        private void ShowAbout()
        {
            try
            {
                using (var f = new AboutForm(trapeze))
                {
                    f.ShowDialog(this);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to handle about button click");
            }
        }

        /// <summary>
        /// Shows the settings dialog modally. Afterwards the default-folders button text and
        /// welcome content are refreshed, because the user may have changed folders or features. A
        /// theme change only takes effect on the next start, so the user is offered an immediate
        /// Application.Restart.
        /// </summary>
        private void ShowSettings()
        {
            using var f = new SettingsForm(trapeze, trapezePlugin, DocumentManager);
            f.ShowDialog(this);

            _mainPresenter.UpdateDefaultFoldersButtonText();
            _mainPresenter.WelcomeView.RefreshContent();

            if (f.ThemeChanged)
            {
                var infoMessage = $"The new Theme setting will be applied to {ProductName} windows when next started.";
                var questionMessage = "Do you want to restart the Welcome Screen now?";
                if (notifier.AskYesNo("Theme Change", questionMessage, infoMessage, MessageBoxDefaultButton.Button1) ==
                    DialogResult.Yes)
                {
                    Application.Restart();
                }
            }
        }

        /// <summary>
        /// Re-reads the logging level from settings; called on every form activation.
        /// </summary>
        private static void CheckLoggingLevel()
        {
            Log.Level = Settings.LoggingLevel;
        }
        
        /// <summary>
        /// Clears the quick start drop highlight, then passes the dropped paths on. FileDrop data
        /// is a string array of full paths. Any exception, including ones rethrown by
        /// HandleFileSystemItem, is logged here.
        /// </summary>
        private void HandleFileDrop(DragEventArgs e)
        {
            try
            {
                _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = false;
                var paths = (string[]) e.Data.GetData(DataFormats.FileDrop);
                HandleFileSystemItem(paths.ToList());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to handle drag and drop");
            }
        }

        /// <summary>
        /// Accepts exactly one path. A .redactproj file opens as a project, any other file is
        /// redacted directly and recorded as a job, and a directory becomes a project or a
        /// default-folder run depending on the RedactProjects feature. A path that is neither a
        /// file nor a directory gets an error. An empty list throws from First().
        /// </summary>
        private void HandleFileSystemItem(List<string> paths)
        {
            if (paths.Count() > 1)
            {
                notifier.ShowInfo("Not Supported", "Currently only opening one file/folder is supported.");
                return;
            }

            var path = paths.First();
            if (File.Exists(path))
            {
                // The extension is lower-cased before comparing, so "Case.RedactProj" is also
                // treated as a project file.
                if (Path.GetExtension(path).ToLower().Equals(".redactproj"))
                {
                    HandleProjectFile(path);
                    return;
                }

                try
                {
                    var job = LauncherJob.MakeFileJob(RedactFile(path, false, null), path);
                    Add(job);
                }
                catch (Exception e)
                {
                    // An expected engine error has already been shown to the user by
                    // RedactExceptionExpected; any other exception goes up to the caller's
                    // handler.
                    if (RedactExceptionExpected(e, path))
                    {
                        return;
                    }

                    throw;
                }
            }
            else if (Directory.Exists(path))
            {
                if (Feature.RedactProjects.IsEnabled(LicenseHelper.Current))
                {
                    HandleDirectoryProjectApproach(path);
                }
                else
                {
                    HandleDirectoryDefaultFolderApproach(path);
                }
            }
            else
            {
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathMsg, path);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathTitle, msg);
            }
        }

        /// <summary>
        /// Clears any queued items, then loads the project file. Only FileSystem-sourced projects
        /// are accepted; others get an error naming the project's source and title.
        /// </summary>
        private void HandleProjectFile(string filePath)
        {
            _queue.Clear();
            var p = Project.Load(filePath);

            // We can't receive from ECM, so cannot open project files
            if (p.Source != ProjectSourceType.FileSystem)
            {
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_OpenMethodError, p.SourceName, p.Title, ProductName);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle, msg);
                return;
            }

            AddProjectToProjectsView(p);
        }

        /// <summary>
        /// Builds an in-memory FileSystem project from a folder. The project name is the last path
        /// segment with any extension removed, so "D:\Cases\Smith.2" gives "Smith".
        /// Directory.GetFiles is top-level only, so files in subfolders are not included.
        /// </summary>
        private void HandleDirectoryProjectApproach(string dirPath)
        {
            _queue.Clear();

            var projectName = Path.GetFileNameWithoutExtension(dirPath);
            var project = new Project(ProjectSourceType.FileSystem, projectName, dirPath);
            foreach (var filePath in Directory.GetFiles(dirPath))
            {
                // Each item's starting status comes from its file extension, via
                // IntegrationsHelper.
                var item = new ProjectItem(project, filePath)
                {
                    Status = IntegrationsHelper.GetDefaultProjectItemStatus(Path.GetExtension(filePath))
                };
                // Items are keyed by full file path; SetProjectItemStatus later finds them again
                // by the job's FilePath.
                project.Items.Add(filePath, item);
            }

            AddProjectToProjectsView(project);
        }

        /// <summary>
        /// Replaces the stored default-folder settings with the dropped folder as input and a
        /// "Redacted Files" subfolder as output. For example "D:\In" gives output "D:\In\Redacted
        /// Files". It then starts the run through the usual checks.
        /// </summary>
        private void HandleDirectoryDefaultFolderApproach(string dirPath)
        {
            Settings.DefaultFoldersInputFolderPath = dirPath;
            Settings.DefaultFoldersRedactedOutputFolderPath = Path.Combine(dirPath, "Redacted Files");
            StartRedactingFromDefaultFolder();
        }
        
        /// <summary>
        /// Handles a drop of ECM objects. It does nothing without the EcmIntegration licence, then
        /// routes the extracted ids by whether RedactProjects is licensed. Any exception is logged
        /// and not shown.
        /// </summary>
        private async Task HandleEcmDrop(DragEventArgs e)
        {
            try
            {
                Log.Verbose("HandleEcmDrop");
                _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = false;

                if (!Feature.EcmIntegration.Licensed)
                {
                    Log.Error("HandleEcmDrop shouldn't be called unless ECM integration is enabled");
                    return;
                }

                var ecmIds = EcmDragDropHelper.GetIds(e.Data);

                if (Feature.RedactProjects.Licensed)
                {
                    await HandleEcmDropProjectsEnabled(ecmIds);
                }
                else
                {
                    await HandleEcmDropProjectsDisabled(ecmIds);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during HandleEcmDrop");
            }
        }

        /// <summary>
        /// Processes every dropped id in turn. Connection is checked for each id, and a failure
        /// shows an error and returns, so later ids are not attempted. An alias is replaced by its
        /// original's id. Folders and files become projects, and anything else is redacted as a
        /// single document. A failure on one id is logged and the loop moves on.
        /// </summary>
        private async Task HandleEcmDropProjectsEnabled(List<string> ecmIds)
        {
            Log.Count(nameof(HandleEcmDropProjectsEnabled));
            foreach (var id in ecmIds)
            {
                try
                {
                    if (!EcmHelper.EnsureConnected())
                    {
                        var title = WelcomeLauncherStrings.MainWelcomeForm_ErrorTitle;
                        notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_UnableToConnectToEcmMsg);
                        return;
                    }

                    var entryId = id;

                    if (EcmHelper.IsAlias(entryId))
                    {
                        var alias = await EcmHelper.EcmInstance.GetAlias(entryId);
                        entryId = alias.Original.Id;
                    }

                    // NOTE: this helper is for when we don't know whether the target is a folder or file
                    if (EcmHelper.IsFolder(entryId))
                    {
                        await HandleEcmFolder(entryId);
                    }
                    else if (EcmHelper.IsFile(entryId))
                    {
                        await HandleEcmFile(entryId);
                    }
                    else
                    {
                        await HandleEcmDropDocument(entryId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to start ECM document");
                }
            }
        }

        /// <summary>
        /// Without projects only a single ECM document can be handled. More than one id is refused,
        /// and a folder or file (after alias resolution) needs RedactProjects, so both get the same
        /// error.
        /// </summary>
        private async Task HandleEcmDropProjectsDisabled(List<string> ecmIds)
        {
            Log.Count(nameof(HandleEcmDropProjectsDisabled));

            if (ecmIds.Count() > 1)
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle;
                notifier.ShowInfo(title, WelcomeLauncherStrings.MainWelcomeForm_DragDropMultipleEcmObjectsMsg);
                return;
            }
            var id = ecmIds.First();

            if (!EcmHelper.EnsureConnected())
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_ErrorTitle;
                notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_UnableToConnectToEcmMsg);
                return;
            }

            if (EcmHelper.IsAlias(id))
            {
                var alias = await EcmHelper.EcmInstance.GetAlias(id);
                id = alias.Original.Id;
            }

            if (EcmHelper.IsFolder(id))
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle;
                notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_RedactProjectsRequired);
                return;
            }
            else if (EcmHelper.IsFile(id))
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle;
                notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_RedactProjectsRequired);
                return;
            }

            await HandleEcmDropDocument(id);
        }

        /// <summary>
        /// Resets the shared ECM document config to the default and saves it before redacting.
        /// RedactProjectItem writes a project's config to the same place, so without this a
        /// stand-alone drop would inherit the last project's settings.
        /// </summary>
        private async Task HandleEcmDropDocument(string id)
        {
            EcmHelper.DocumentConfig = EcmHelper.DefaultConfig;
            EcmHelper.SaveConfig(EcmHelper.DocumentConfig, EcmHelper.DocumentConfigFilePath);
            await HandleEcmDocument(id);
        }

        /// <summary>
        /// Fetches the document to a local file and, if that file exists, starts a record redaction
        /// with an ECM origin path. Returns the job id, or -1 when the file is missing or the
        /// engine reported an expected error; other errors are rethrown.
        /// </summary>
        private async Task<int> HandleEcmDocument(string id)
        {
            Log.Verbose(nameof(HandleEcmDocument));

            var filePath = await EcmHelper.MakeDocumentFile(id);
            
            if (File.Exists(filePath))
            {
                try
                {
                    var origin = EcmHelper.MakeEcmPath(id);
                    
                    return RedactRecord(origin, filePath);
                }
                catch (Exception e)
                {
                    if (RedactExceptionExpected(e, filePath))
                    {
                        return -1;
                    }

                    throw;
                }
            }
            else
            {
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathMsg, filePath);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathTitle, msg);
                return -1;
            }
        }

        /// <summary>
        /// Replaces any queued items with a new project built from one ECM file and shows it;
        /// errors are logged only.
        /// </summary>
        private async Task HandleEcmFile(string id)
        {
            try
            {
                Log.Verbose(nameof(HandleEcmFile));

                _queue.Clear();
                var project = await EcmHelper.CreateProjectFromEcmFile(id);
                AddProjectToProjectsView(project);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(HandleEcmFile)}");
            }
        }

        /// <summary>
        /// Same as HandleEcmFile but the project is built from an ECM folder's contents.
        /// </summary>
        private async Task HandleEcmFolder(string folderId)
        {
            try
            {
                Log.Verbose("HandleEcmFolderDrop");

                _queue.Clear();
                var project = await EcmHelper.CreateProjectFromEcmFolder(folderId);
                AddProjectToProjectsView(project);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during HandleEcmFolderDrop");
            }
        }

        /// <summary>
        /// Handles a drop of ContentManager objects. It requires the ContentManagerIntegration
        /// licence and at least one id. More than one id is only logged as a warning; every id is
        /// still passed on. Errors are logged.
        /// </summary>
        private int HandleContentManagerDrop(DragEventArgs e)
        {
            try
            {
                Log.Verbose(nameof(HandleContentManagerDrop));
                _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = false;

                if (!Feature.ContentManagerIntegration.Licensed)
                {
                    Log.Error(
                        "HandleContentManagerDrop shouldn't be called unless Content Manager integration is enabled");
                    return -1;
                }

                var cmIds = ContentManagerDragDropHelper.GetIds(e.Data);
                if (!cmIds.Any())
                {
                    Log.Error("No Content Manager record IDs");
                    return -1;
                }
                if (cmIds.Count > 1)
                {
                    Log.Warning($"Unexpected number of Content Manager ids '{cmIds.Count}'");
                }

                HandleCMItem(cmIds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during HandleContentManagerDrop");
            }

            return -1;
        }

        /// <summary>
        /// Connection is checked once for the whole batch. Each id is then classified in order:
        /// container, project record, or otherwise a plain document. A failure on one id is logged
        /// and shown with that id, and the loop carries on with the next.
        /// </summary>
        private void HandleCMItem(List<string> cmIds)
        {
            Log.Count("HandleCMDrop");

            if (!ContentManagerConnectedOk())
            {
                return;
            }

            foreach (var id in cmIds)
            {
                try
                {
                    if (ContentManagerHelper.IsContainer(id))
                    {
                        HandleContentManagerContainer(id);
                        continue;
                    }

                    if (ContentManagerHelper.IsProject(id))
                    {
                        HandleContentManagerProjectDocument(id);
                        continue;
                    }

                    HandleContentManagerDropDocument(id);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during HandleCMDrop");
                    notifier.ShowError("Error", $"Unable to handle Content Manager object ID '{id}'");
                }
            }
        }

        /// <summary>
        /// Resets and saves the default ContentManager document config before redacting, for the
        /// same reason as HandleEcmDropDocument.
        /// </summary>
        private int HandleContentManagerDropDocument(string id)
        {
            ContentManagerHelper.DocumentConfig = ContentManagerHelper.DefaultConfig;
            ContentManagerHelper.SaveConfig(ContentManagerHelper.DocumentConfig,
                ContentManagerHelper.DocumentConfigFilePath);
            return HandleContentManagerDocument(id);
        }
        
        /// <summary>
        /// Materialises the record as a local file and, if it exists, starts a record redaction
        /// with a ContentManager origin path. Returns the job id or -1, rethrowing anything other
        /// than an expected engine error.
        /// </summary>
        private int HandleContentManagerDocument(string id)
        {
            var filePath = ContentManagerHelper.MakeDocumentFile(id, true);

            if (File.Exists(filePath))
            {
                try
                {
                    var origin = ContentManagerHelper.MakeContentManagerPath(id);

                    return RedactRecord(origin, filePath);
                }
                catch (Exception e)
                {
                    if (RedactExceptionExpected(e, filePath))
                    {
                        return -1;
                    }

                    throw;
                }
            }
            else
            {
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathMsg, filePath);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_UnableToProcessPathTitle, msg);
                return -1;
            }
        }

        /// <summary>
        /// Builds a project from a ContentManager container and hands it to the shared project
        /// checks; failures are logged only.
        /// </summary>
        private void HandleContentManagerContainer(string id)
        {
            try
            {
                Log.Verbose(nameof(HandleContentManagerContainer));

                var project = ContentManagerHelper.CreateProjectFromContainer(id);
                HandleContentManagerProject(project);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(HandleContentManagerContainer)}");
            }
        }
        
        /// <summary>
        /// Builds a project from a ContentManager project record and hands it to the shared project
        /// checks; failures are logged only.
        /// </summary>
        private void HandleContentManagerProjectDocument(string id)
        {
            try
            {
                Log.Verbose(nameof(HandleContentManagerProjectDocument));

                var project = ContentManagerHelper.CreateProjectFromRecord(id);
                HandleContentManagerProject(project);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during HandleContentManageProjectDocument");
            }
        }

        /// <summary>
        /// Shared gate for ContentManager projects. RedactProjects must be licensed, and a project
        /// with an empty Id is refused with its ProjectDocumentId in the message. The queue is
        /// cleared only once both checks pass.
        /// </summary>
        private void HandleContentManagerProject(Project project)
        {
            if (!Feature.RedactProjects.Licensed)
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle;
                notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_RedactProjectsRequired);
                return;
            }

            if (string.IsNullOrEmpty(project.Id))
            {
                var uri = project.ContentManagerConfig.ProjectDocumentId;
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_InvalidProject, uri);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotSupportedTitle, msg);
                return;
            }

            _queue.Clear();
            AddProjectToProjectsView(project);
        }

        /// <summary>
        /// Shows the connection error itself and returns false, so callers just return.
        /// </summary>
        private bool ContentManagerConnectedOk()
        {
            if (!ContentManagerHelper.EnsureConnected())
            {
                var title = WelcomeLauncherStrings.MainWelcomeForm_ErrorTitle;
                notifier.ShowError(title, WelcomeLauncherStrings.MainWelcomeForm_UnableToConnectToContentManagerMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps the project in a ProjectView, wires its item activation to the redaction queue,
        /// adds it to the projects view and switches to that view. A minimised window is restored
        /// so the user sees the result.
        /// </summary>
        private void AddProjectToProjectsView(Project project)
        {
            var projectView = new ProjectView(project);
            projectView.ProjectItemActivated += ProjectView_ItemActivated;
            _mainPresenter.ProjectsView.Add(projectView);
            _mainPresenter.ChangeView(_mainPresenter.ProjectsView);

            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
                // A window in that state can be activated programmatically
                ProcessLauncher.TrySetForegroundWindow(this);
            }
        }
        
        /// <summary>
        /// Lets the user pick one file and starts its redaction. Cancelling the dialog does
        /// nothing. The picked path is stored before redaction starts, so it is remembered even if
        /// redaction fails. Expected engine errors were already shown; other failures are shown
        /// with the file path and logged.
        /// </summary>
        private void SelectFileAndRedact()
        {
            openFileDialog.FileName = string.Empty;
            openFileDialog.InitialDirectory = m_originalFilesFolder.Value;

            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            string msg;

            var filePath = openFileDialog.FileName;
            m_originalFilesFolder.Value = filePath;

            try
            {
                var job = LauncherJob.MakeFileJob(RedactFile(filePath, false, null), filePath);
                Add(job);
            }
            catch (RemotingException e)
            {
                msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedMsg, Environment.NewLine);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedTitle, msg);
                Log.Error(e, $"Failed to redact file {filePath}");
            }
            catch (Exception e)
            {
                if (RedactExceptionExpected(e, filePath))
                {
                    return;
                }

                msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_OpenErrorMsg, Environment.NewLine, filePath, e.Message);
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedTitle, msg);
                Log.Error(e, $"Failed to redact file {filePath}");
            }
        }

        /// <summary>
        /// Scanning is licence-gated. Otherwise a ScanningToolInvocation is created with an empty
        /// string argument and notifier. No job is recorded in CurrentJobsByID from here.
        /// </summary>
        private void ScanAndRedact()
        {
            if (!Feature.Scanning.Licensed)
            {
                var msg = WelcomeLauncherStrings.MainWelcomeForm_ScaningLicenseMsg;
                notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_ScaningLicenseTitle, msg);
                return;
            }

            Log.Info("Starting Scanning tool");
            new ScanningToolInvocation("", notifier);
        }

        /// <summary>
        /// Starts the redaction of the run's next file as a default-folders job. redactFolderJob
        /// must be non-null. An expected engine error was already shown; any other error is shown
        /// and logged.
        /// </summary>
        private void RedactNextFileFromFolder()
        {
            var filePath = redactFolderJob.NextFilePath;
            try
            {
                var job = LauncherJob.MakeDefaultFoldersJob(RedactFile(filePath, true, null), filePath);
                Add(job);
            }
            catch (Exception e)
            {
                if (RedactExceptionExpected(e, filePath))
                {
                    return;
                }

                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedTitle,
                    string.Format(WelcomeLauncherStrings.MainWelcomeForm_OpenErrorDefaultMsg, Environment.NewLine, filePath,
                        e.Message));
                Log.Error(e, $"Failed to redact file {filePath}");
            }
        }

        /// <summary>
        /// Only a TrapezeException with ErrorCode 32 counts as expected. For that case the
        /// NotRedactedAlreadyOpenMsg error is shown with just the file name, and true tells the
        /// caller to stop quietly. Every other exception returns false and is left to the caller.
        /// </summary>
        private bool RedactExceptionExpected(Exception ex, string filePath)
        {
            var shortFileName = Path.GetFileName(filePath);

            if (ex is TrapezeException te)
            {
                if (te.ErrorCode == 32)
                {
                    notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedTitle,
                        string.Format(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedAlreadyOpenMsg, Environment.NewLine,
                            shortFileName));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prompts for a document password and resends the file. Scan jobs have no file to retry,
        /// so they are only logged. Cancelling forgets the previous password job. On OK the same
        /// file is redacted again with the password and the original default-folders flag, and
        /// RemakeJob builds the new job from the old one.
        /// </summary>
        private void GetPasswordAndRetryFile(LauncherJob job)
        {
            if (job.IsScanJob)
            {
                Log.Warning($"Unexpected response: getting password for job {job}");
                return;
            }

            // True unless the previous password attempt was for this same file. For example, the
            // first prompt for a.pdf gets true; if a.pdf comes back as PasswordRequired again
            // after a password was entered, it gets false.
            var showPasswordNotIncorrect = mostRecentPasswordJob == null || job.FilePath != mostRecentPasswordJob.FilePath;
            using var dlg = new DocumentPasswordForm(job.FilePath, showPasswordNotIncorrect);
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                mostRecentPasswordJob = null;
                // Cancel
                return;
            }

            mostRecentPasswordJob = job;

            try
            {
                var retry = LauncherJob.RemakeJob(RedactFile(job.FilePath, job.IsDefaultFoldersJob, dlg.Password), job);
                Add(retry);
            }
            catch (Exception ex)
            {
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedTitle,
                    string.Format(WelcomeLauncherStrings.MainWelcomeForm_OpenPasswordErrorMsg, Environment.NewLine, job.FilePath,
                        ex.Message));
                Log.Error(ex, $"Failed to re-make job {job}");
            }
        }

        /// <summary>
        /// Starts a default-folder run after checks in order: the feature must be enabled for the
        /// licence, and the feature must be switched on in settings, otherwise the Settings dialog
        /// is opened instead. The folder must exist and contain files. Only the first file is
        /// started here; each later file is started from the previous job's completion.
        /// </summary>
        private void StartRedactingFromDefaultFolder()
        {
            if (!Feature.DefaultFolders.IsEnabled(LicenseHelper.Current))
            {
                var msg = WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersNotLicensedMsg;
                notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersErrorTitle, msg);
                return;
            }

            if (!Settings.DefaultFoldersEnabled)
            {
                // Stores "Default Folders" under the sticky key "Selected settings group" before
                // the settings dialog is opened.
                var setting = new StickyString("Selected settings group", "General");
                setting.Value = "Default Folders";
                ShowSettings();
                return;
            }

            // Confirmed in Settings form, if it's been set
            var inputFolder = Settings.DefaultFoldersInputFolderPath;

            try
            {
                var randomize = false; // Randomization not required since no exceptions yet
                redactFolderJob = new RedactFolderJob(inputFolder, randomize);
            }
            catch (Exception e)
            {
                notifier.ShowError(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersErrorTitle, e,
                    WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersErrorMsg);
                return;
            }

            // Each early exit disposes and clears redactFolderJob so no half-started run is left
            // behind.
            if (!redactFolderJob.FolderExists)
            {
                DeleteRedactFolderJob();
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersNoneErrorMsg, Environment.NewLine,
                    inputFolder);
                notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersNoneErrorTitle, msg);
                return;
            }

            if (redactFolderJob.RemainingFileCount == 0)
            {
                DeleteRedactFolderJob();
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersNoFilesErrorMsg, inputFolder);
                notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_DefaultFoldersNoneErrorTitle, msg);
                return;
            }

            RedactNextFileFromFolder();
        }

        /// <summary>
        /// Shows the wait cursor while the processing method is chosen and the job is started.
        /// finally restores the cursor even when either step throws.
        /// </summary>
        private int RedactFile(string filePath, bool useDefaultFolders, string password)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                var method = Document.GetProcessingMethod(filePath, trapeze);
                return StartFileJob(filePath, method, useDefaultFolders, password);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// File and Hybrid methods go through DocumentManager.RedactFile. Printer sends the file to
        /// the redaction printer and checks the print started. Any other method throws with
        /// ProcessingMethodError. No output folder is passed, and the returned id is what
        /// CurrentJobsByID is keyed by.
        /// </summary>
        private int StartFileJob(string filePath, ProcessingMethod method, bool useDefaultFolders, string password)
        {
            int jobID;
            const string outputFolder = null;

            Log.Verbose($"Starting job of type ({method})" + $" to redact file {filePath}");

            switch (method)
            {
                case ProcessingMethod.File:
                case ProcessingMethod.Hybrid:
                    jobID = DocumentManager.RedactFile(this, DestTypes.File, filePath, useDefaultFolders, password,
                        false, false, outputFolder);
                    Log.Info($"Started job No. {jobID} successfully");
                    break;
                case ProcessingMethod.Printer:
                    jobID = DocumentManager.RedactFileFromPrinter(this, DestTypes.File, filePath, useDefaultFolders,
                        outputFolder, false);
                    // Printer jobs are only logged as started once printing is confirmed, inside
                    // CheckPrintingStarted.
                    CheckPrintingStarted(filePath, jobID);
                    break;
                default:
                    throw new Exception(string.Format(WelcomeLauncherStrings.MainWelcomeForm_ProcessingMethodError, method));
            }

            return jobID;
        }

        /// <summary>
        /// Record counterpart of RedactFile plus StartFileJob. The method is chosen from the local
        /// copy of the file, and origin identifies the record it came from. The cursor is restored
        /// in finally.
        /// </summary>
        private int RedactRecord(string origin, string filePath)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                int documentId;
                var method = Document.GetProcessingMethod(filePath, trapeze);

                Log.Verbose($"Starting job of type ({method})" + $" to redact record {origin}");

                switch (method)
                {
                    case ProcessingMethod.File:
                    case ProcessingMethod.Hybrid:
                        documentId = DocumentManager.RedactRecord(this, DestTypes.File, origin, filePath, true);
                        Log.Info($"Started job No. {documentId} successfully");
                        break;
                    case ProcessingMethod.Printer:
                        documentId = DocumentManager.RedactRecordFromPrinter(this, DestTypes.File, origin,
                            filePath, true);
                        CheckPrintingStarted(filePath, documentId);
                        break;
                    default:
                        throw new Exception(string.Format(WelcomeLauncherStrings.MainWelcomeForm_ProcessingMethodError, method));
                }

                return documentId;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// If the file cannot be printed, the user is told, the file is opened with
        /// ProcessLauncher, and the printer job is cancelled. If the file belongs to the current
        /// default-folder run, it is recorded as skipped and the run moves on. Returns whether
        /// printing started.
        /// </summary>
        private bool CheckPrintingStarted(string filePath, int jobID)
        {
            if (!RapidRedactPrinter.TryPrint(filePath))
            {
                var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_PrintErrorMsg, Environment.NewLine, Path.GetFileName(filePath));
                notifier.ShowMessage(WelcomeLauncherStrings.MainWelcomeForm_PrintErrorTitle, msg);
                ProcessLauncher.Show(filePath);

                DocumentManager.CancelPrinterJob(jobID);

                if (redactFolderJob != null && redactFolderJob.IncludesFile(filePath))
                {
                    RedactFolderJobError(filePath);
                }

                return false;
            }

            Log.Info($"Started job No. {jobID} successfully");

            return true; // Job started
        }

        /// <summary>
        /// Records a started job under its id. If the id is already present, the old job is
        /// discarded and the new one replaces it, so the latest job wins.
        /// </summary>
        private void Add(LauncherJob newJob)
        {
            var id = newJob.ID;

            // This may be due to an application restart causing re-used IDs
            if (CurrentJobsByID.ContainsKey(id))
            {
                var oldJob = CurrentJobsByID[id];
                Log.Info($"Duplicate ID, discarding job \"{oldJob}\"; probable Document Manager re-start");
                CurrentJobsByID.Remove(id);
            }

            CurrentJobsByID.Add(id, newJob);
        }

        /// <summary>
        /// Redacts one project item. The project's search targets and template are made sticky
        /// first, so the job uses them. FileSystem items are redacted as files and marked
        /// BeingProcessed; ECM and ContentManager items first save the project's config and may be
        /// redirected to a working copy. Returns the job id, or -1 on any path that starts nothing.
        /// </summary>
        private async Task<int> RedactProjectItem(ProjectItem item)
        {
            SearchTargetsHelper.SetStickySearchTargets(item.Project.GetRedactionTargets());
            SearchTargetsHelper.SetStickyTemplate(item.Project.GetRedactionTemplate());

            switch (item.Source)
            {
                case ProjectSourceType.FileSystem:
                    try
                    {
                        var jobID = RedactFile(item.FilePath, false, null);
                        var job = LauncherJob.MakeFileJob(jobID, item.FilePath);
                        Add(job);
                        item.Status = ProjectItemStatus.BeingProcessed;
                        return jobID;
                    }
                    catch (Exception e)
                    {
                        if (RedactExceptionExpected(e, item.FilePath))
                        {
                            return -1;
                        }

                        Log.Error(e, "Failed to redact file in ProjectView_ItemActivated");
                        // An unexpected error is logged only and falls through to the -1 return;
                        // the item's status is left unchanged.
                        break; // Out of switch
                    }
                case ProjectSourceType.ECM:
                    EcmHelper.DocumentConfig = item.Project.EcmIntegrationConfig;
                    EcmHelper.SaveConfig(EcmHelper.DocumentConfig, EcmHelper.DocumentConfigFilePath);

                    var documentId = item.EcmDocument.Id;

                    // For an item not yet finished, a linked working file, if ECM has one, is
                    // redacted instead of the original document.
                    if (item.Status == ProjectItemStatus.Unprocessed || item.Status == ProjectItemStatus.BeingProcessed)
                    {
                        var workingFile = await EcmHelper.GetLinkedWorkingFile(item.EcmDocument.Id);
                        if (workingFile != null)
                        {
                            documentId = workingFile.Id;
                        }
                    }

                    return await HandleEcmDocument(documentId);
                case ProjectSourceType.ContentManager:
                    ContentManagerHelper.DocumentConfig = item.Project.ContentManagerConfig;
                    ContentManagerHelper.SaveConfig(ContentManagerHelper.DocumentConfig,
                        ContentManagerHelper.DocumentConfigFilePath);
                    
                    var recId = item.ContentManagerItem.Uri;
                    // Looks for a related record of the working record type. Convert.ToInt64
                    // throws on a non-numeric Uri. -1 means none: for example Uri "1234" with
                    // working record 5678 redacts "5678", otherwise "1234" is used.
                    var workingRecId =
                        ContentManagerHelper.GetRelatedRecord(Convert.ToInt64(recId),
                            ContentManagerHelper.WorkingRecordTypeUri);
                    if (workingRecId != -1)
                    {
                        recId = workingRecId.ToString();
                    }

                    return HandleContentManagerDocument(recId);
                default:
                    Log.Error($"Unsupported folder source '{item.Source}'");
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Starts at most one queued item. The first enumerated entry is removed before awaiting,
        /// so a re-entrant call cannot pick the same item again. An empty queue does nothing.
        /// </summary>
        private async Task RedactNextInQueue()
        {
            if (!_queue.Any())
            {
                return;
            }

            // Pull first item out of the queue and start redacting
            var pair = _queue.First();
            _queue.Remove(pair.Key);
            await RedactProjectItem(pair.Value);
        }

        /// <summary>
        /// Handles a successful default-folder file. If input files are to be deleted, a failed
        /// delete is retried once after a one-second wait on the calling thread. A second failure
        /// marks the file as not deleted. Either way the file is then counted as redacted, and the
        /// run moves to the next file or finishes with a summary.
        /// </summary>
        private void RedactFolderJobSucceeded(LauncherJob job)
        {
            // If required, delete input file
            if (Settings.DefaultFoldersDeleteInputFiles)
            {
                try
                {
                    File.Delete(job.FilePath);
                }
                catch (Exception e)
                {
                    Log.Error(e,
                        $"Failed to delete '{job.FilePath}' - waiting before trying again...");

                    System.Threading.Thread.Sleep(1000);
                    try
                    {
                        File.Delete(job.FilePath);
                    }
                    catch (Exception e2)
                    {
                        Log.Error(e2,
                            "Second attempt to delete file failed");
                        redactFolderJob.MarkFileDeleteFailed(job.FilePath);
                    }
                }
            }

            // Record input file as no longer required
            redactFolderJob.MarkFileRedacted(job.FilePath);

            // Move onto next file, or notify completion
            if (redactFolderJob.RemainingFileCount > 0)
            {
                RedactNextFileFromFolder();
            }
            else
            {
                NotifyRedactFolderComplete();
                DeleteRedactFolderJob();
            }
        }

        /// <summary>
        /// The summary includes files still remaining, then the run is disposed; no further file is
        /// started.
        /// </summary>
        private void RedactFolderJobCancelled(LauncherJob job)
        {
            // Inform of cancellation and count of the skipped and non-skipped files
            NotifyRedactFolderCancelled();
            // Job complete
            DeleteRedactFolderJob();
        }

        /// <summary>
        /// Counts the file as skipped and continues the run, or finishes it when nothing remains.
        /// Called from a failed job and from a print that could not start.
        /// </summary>
        private void RedactFolderJobError(string filePath)
        {
            // Take note of the file in the error log 
            redactFolderJob.MarkFileSkipped(filePath);

            // Move onto next file, or notify completion
            if (redactFolderJob.RemainingFileCount > 0)
            {
                RedactNextFileFromFolder();
            }
            else
            {
                NotifyRedactFolderComplete();
                DeleteRedactFolderJob();
            }
        }

        /// <summary>
        /// Passes 0 as the remaining count, since this runs only when no files remain.
        /// </summary>
        private void NotifyRedactFolderComplete()
        {
            var countsText = GetFileCountsText(redactFolderJob.RedactedFileCount, redactFolderJob.SkippedFileCount, 0,
                redactFolderJob.NotDeletedFileCount);
            notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_DefaultCompleteTitle,
                string.Format(WelcomeLauncherStrings.MainWelcomeForm_DefaultCompleteMsg, Environment.NewLine, countsText));
        }

        private void NotifyRedactFolderCancelled()
        {
            var countsText = GetFileCountsText(redactFolderJob.RedactedFileCount, redactFolderJob.SkippedFileCount,
                redactFolderJob.RemainingFileCount, redactFolderJob.NotDeletedFileCount);
            notifier.ShowInfo(WelcomeLauncherStrings.MainWelcomeForm_DefaultCancelledTitle,
                string.Format(WelcomeLauncherStrings.MainWelcomeForm_DefaultCancelledMsg, Environment.NewLine, countsText));
        }

        /// <summary>
        /// Used when the printer aborts mid-run. It is shown as a warning and includes files that
        /// were never reached.
        /// </summary>
        private void NotifyRedactFolderAborted()
        {
            var countsText = GetFileCountsText(redactFolderJob.RedactedFileCount, redactFolderJob.SkippedFileCount,
                redactFolderJob.RemainingFileCount, redactFolderJob.NotDeletedFileCount);
            notifier.ShowWarning(WelcomeLauncherStrings.MainWelcomeForm_DefaultFailedTitle,
                string.Format(WelcomeLauncherStrings.MainWelcomeForm_DefaultFailedMsg, Environment.NewLine, countsText));
        }

        /// <summary>
        /// Builds summary lines in a fixed order: redacted, not deleted, skipped, not redacted.
        /// Zero counts are omitted, 1 uses the singular string and any other value uses the plural
        /// string with the count. For example (3, 1, 0, 2) gives FileCountsMany with 3,
        /// FileNotDeletedMany with 2, then FileSkip1. All zeros give an empty string.
        /// </summary>
        private string GetFileCountsText(int redactedFileCount, int skippedFileCount, int remainingFileCount,
            int notDeletedFileCount)
        {
            var sb = new StringBuilder();
            if (redactedFileCount != 0)
            {
                if (redactedFileCount == 1)
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileCounts1, Environment.NewLine);
                }
                else
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileCountsMany, Environment.NewLine, redactedFileCount);
                }
            }

            if (notDeletedFileCount != 0)
            {
                if (notDeletedFileCount == 1)
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileNotDeleted1, Environment.NewLine);
                }
                else
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileNotDeletedMany, Environment.NewLine, notDeletedFileCount);
                }
            }

            if (skippedFileCount != 0)
            {
                if (skippedFileCount == 1)
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileSkip1, Environment.NewLine);
                }
                else
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileSkipMany, Environment.NewLine, skippedFileCount);
                }
            }

            if (remainingFileCount != 0)
            {
                if (remainingFileCount == 1)
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileNotRedacted1, Environment.NewLine);
                }
                else
                {
                    sb.AppendFormat(WelcomeLauncherStrings.MainWelcomeForm_FileNotRedactedMany, Environment.NewLine, remainingFileCount);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Disposes and nulls the run; the null is what CheckPrintingStarted and PrintAbort test to
        /// know whether a run is active.
        /// </summary>
        private void DeleteRedactFolderJob()
        {
            redactFolderJob.Dispose();
            redactFolderJob = null;
        }

        /// <summary>
        /// A default-folder job continues its run. Otherwise the next step depends on
        /// ShowOpenDialogAfterRedaction: either the open dialog appears again, or the next queued
        /// project item is started. With the dialog setting on, the queue is not advanced from
        /// here.
        /// </summary>
        private async Task JobSucceeded(LauncherJob job)
        {
            if (job.IsDefaultFoldersJob)
            {
                RedactFolderJobSucceeded(job);
                return;
            }

            if (Settings.ShowOpenDialogAfterRedaction)
            {
                SelectFileAndRedact();
            }
            else
            {
                await RedactNextInQueue();
            }
        }

        /// <summary>
        /// Only default-folder jobs need follow-up on cancel; other cancelled jobs end here.
        /// </summary>
        private void JobCancelled(LauncherJob job)
        {
            if (job.IsDefaultFoldersJob)
            {
                RedactFolderJobCancelled(job);
            }
        }

        /// <summary>
        /// Shows the job and its result in an error. For a default-folder job the file is then
        /// counted as skipped and the run continues.
        /// </summary>
        private void JobFailed(LauncherJob job, JobResult result)
        {
            var title = WelcomeLauncherStrings.MainWelcomeForm_NotRedactedDocTitle;
            var msg = string.Format(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedDocMsg, Environment.NewLine, job, result);
            notifier.ShowError(title, msg);
            if (job.IsDefaultFoldersJob)
            {
                RedactFolderJobError(job.FilePath);
            }
        }

        // Only from launcher jobs
        private async Task JobCompleted(int jobID, JobResult result)
        {
            // Completions for ids this form did not start still matter: a success advances the
            // project queue, PasswordRequired is logged as unsupported, and anything else is
            // ignored.
            if (!CurrentJobsByID.ContainsKey(jobID))
            {
                // This could be a printer job from the testing tool, or from the local Document Manager
                // Although from proxy we get Finished events, not Job Completed events
                switch (result)
                {
                    case JobResult.Success:
                        await RedactNextInQueue();
                        break;
                    case JobResult.PasswordRequired:
                        // This shouldn't happen, e.g. ever get encrypted files in printer spool files
                        Log.Error("Currently don't support password required scenario");
                        break;
                    default:
                        // Ignore
                        break;
                }

                return;
            }

            // The entry is removed before the result is handled, so it is gone even if the handler
            // throws. The project item status is updated before the follow-up step.
            var job = CurrentJobsByID[jobID];
            CurrentJobsByID.Remove(jobID);
            SetProjectItemStatus(job, result);

            switch (result)
            {
                case JobResult.Success:
                    await JobSucceeded(job);
                    break;
                case JobResult.Cancelled:
                    JobCancelled(job);
                    break;
                case JobResult.PasswordRequired:
                    GetPasswordAndRetryFile(job);
                    break;
                default:
                    // Includes errors, as result is not a valid state
                    JobFailed(job, result);
                    break;
            }
        }

        /// <summary>The project item that the job redacted (if any) is redacted, or not, as the job ended.</summary>
        private void SetProjectItemStatus(LauncherJob job, JobResult result)
        {
            // Scans have no FilePath, and a PasswordRequired file is about to be resent, so
            // neither changes any status.
            if (job.FilePath == null || result == JobResult.PasswordRequired)
            {
                return; // a scan, or the file is sent again with its password
            }

            // Every open project that holds this path is updated; only Success gives Processed,
            // while cancels and failures return the item to Unprocessed.
            foreach (var projectView in _mainPresenter.ProjectsView.ProjectViews)
            {
                if (projectView.Project.Items.TryGetValue(job.FilePath, out var item))
                {
                    item.Status = result == JobResult.Success ? ProjectItemStatus.Processed : ProjectItemStatus.Unprocessed;
                }
            }
        }

        /// <summary>
        /// During a default-folder run a printer abort ends the whole run with a summary; otherwise
        /// the user is asked to try again.
        /// </summary>
        private void PrintAbort()
        {
            if (redactFolderJob != null)
            {
                NotifyRedactFolderAborted();
                DeleteRedactFolderJob();
            }
            else
            {
                notifier.ShowWarning(WelcomeLauncherStrings.MainWelcomeForm_NotRedactedDocTitle,
                    string.Format(WelcomeLauncherStrings.MainWelcomeForm_PrinterErrorTryAgain, Environment.NewLine));
            }
        }

        /// <summary>
        /// Closing runs MainWelcomeForm_FormClosed, which stores the window position and persists
        /// projects.
        /// </summary>
        private void ShutDownHandler(bool force)
        {
            Close();
        }

        /// <summary>
        /// Entry point for DocumentManager's "redact project" request. The single sourceData value
        /// is wrapped in a one-item list and routed exactly as a drop of that source type would be.
        /// Unknown source types are logged; all errors are logged only.
        /// </summary>
        private async Task RedactProjectHandler(ProjectSourceType sourceType, string sourceData)
        {
            try
            {
                Log.Verbose($"{nameof(RedactProjectHandler)}");

                switch (sourceType)
                {
                    case ProjectSourceType.FileSystem:
                        var paths = new List<string> {sourceData};
                        HandleFileSystemItem(paths);
                        break;
                    case ProjectSourceType.ECM:
                        var ecmIds = new List<string>() {sourceData};

                        if (Feature.RedactProjects.Licensed)
                        {
                            await HandleEcmDropProjectsEnabled(ecmIds);
                        }
                        else
                        {
                            await HandleEcmDropProjectsDisabled(ecmIds);
                        }

                        break;
                    case ProjectSourceType.ContentManager:
                        var cmIds = new List<string>() {sourceData};
                        HandleCMItem(cmIds);
                        break;
                    default:
                        Log.Error($"Unsupported project source type '{sourceType}'");
                        return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(RedactProjectHandler)}");
            }
        }

        /// <summary>
        /// True while the job id is recorded as started here and not yet completed.
        /// </summary>
        private bool IsFromThisLauncher(int jobID)
        {
            return CurrentJobsByID.ContainsKey(jobID);
        }

        /// <summary>
        /// Startup sequence. The notifier comes first because later steps report through it. The
        /// window is restored, then the licence is checked before any UI is built, and a failed
        /// check closes the form. After that the sidebar and tiles are wired, proxy callbacks are
        /// registered, and the plugin is created last.
        /// </summary>
        private void MainWelcomeFormV2_Load(object sender, EventArgs e)
        {
            Log.Verbose(nameof(MainWelcomeFormV2_Load));
            notifier = new MessageBoxNotifier(this);
            Log.Verbose($"Main form width={Width}, height={Height}");
            Log.Verbose($"Main form ClientWidth={ClientRectangle.Width}, ClientHeight={ClientRectangle.Height}");

            if (Settings.RememberWindowPositions)
            {
                StickyWindow.RestoreLocation(this);
                // Maximum bounds depend on the screen the window sits on, so they are computed
                // after the location is restored and before the size is restored.
                MaximizedBounds = OdlTitleBar.RefreshMaxFormSize(this);
                StickyWindow.RestoreSize(this);
                TitleBar.RefreshMaxRestoreIcon();

                Log.Verbose($"Main form restored width={Width}, height={Height}");
                Log.Verbose($"Main form restored ClientWidth={ClientRectangle.Width}, " +
                            $"ClientHeight={ClientRectangle.Height}");
            }

            // Set whether or not positions were restored, so LocationChanged handling starts from
            // here on.
            _stickyWindowRestored = true;

            Refresh(); // Repaint now in case slow licence checks follow

            // Licence or demo period checks
            if (!LicenseHelper.LicenceChecksOutOk(this, true))
            {
                // Returning straight after Close means no buttons, proxy registration or plugin
                // are set up for an unlicensed start.
                Close();
                return;
            }

            var license = LicenseHelper.Current;

            // Only logged; nothing else here depends on this feature.
            if (Feature.PdfTronOfficeSupport.IsEnabled(LicenseHelper.Current))
            {
                Log.Verbose("PdfTronOfficeSupport feature flag is enabled");
            }

            // Images are looked up in buttonImageList by ButtonImageIndex positions, a normal and
            // a hot image for each button.
            var menuButton = new OdlSidebarButtonParams("menuButton", MenuButton_Click,
                buttonImageList.Images[(int) ButtonImageIndex.HamburgerMenu],
                buttonImageList.Images[(int) ButtonImageIndex.HamburgerMenuHot]);
            _menuButton = Sidebar.AddButtonToTop(menuButton);
            toolTip.SetToolTip(_menuButton, "Menu");

            var welcomeButton = new OdlSidebarButtonParams("welcomeButton", WelcomeButton_Click, SharedResources.home_24,
                SharedResources.home_24_hot);
            _welcomeButton = Sidebar.AddButtonToTop(welcomeButton);
            toolTip.SetToolTip(_welcomeButton, "Get Started");
            // Registering the view here lets ViewChangeEvent highlight this button when the
            // welcome view is shown.
            _buttonViewLookup.Add(_mainPresenter.WelcomeView, _welcomeButton);

            // The projects button and its lookup entry exist only when the feature is licensed.
            if (Feature.RedactProjects.IsEnabled(license))
            {
                var projectsView = new OdlSidebarButtonParams("projectsButton", ProjectsViewButton_Click,
                    buttonImageList.Images[(int) ButtonImageIndex.Projects],
                    buttonImageList.Images[(int) ButtonImageIndex.ProjectsHot]);
                _projectsViewButton = Sidebar.AddButtonToTop(projectsView);
                toolTip.SetToolTip(_projectsViewButton, "Projects");
                _buttonViewLookup.Add(_mainPresenter.ProjectsView, _projectsViewButton);
            }

            // Reports and settings open dialogs rather than views, so their buttons are not added
            // to the lookup and are never highlighted.
            var reportsButton = new OdlSidebarButtonParams("reportsButton", ReportsButton_Click,
                buttonImageList.Images[(int) ButtonImageIndex.Reports],
                buttonImageList.Images[(int) ButtonImageIndex.ReportsHot]);
            var reportsButtonObj = Sidebar.AddButtonToTop(reportsButton);
            toolTip.SetToolTip(reportsButtonObj, "Reports");

            // Reuses the menu item handlers, so the Help and About buttons behave like their menu
            // entries.
            var helpButton = new OdlSidebarButtonParams("helpButton", helpToolStripMenuItem_Click,
                SharedResources.help_16, SharedResources.help_16_hot);
            var helpButtonObj = Sidebar.AddButtonToBottom(helpButton);
            toolTip.SetToolTip(helpButtonObj, "Help");

            var aboutButton = new OdlSidebarButtonParams("aboutButton", aboutToolStripMenuItem_Click,
                SharedResources.about_16, SharedResources.about_16_hot);
            _aboutButton = Sidebar.AddButtonToBottom(aboutButton);
            toolTip.SetToolTip(_aboutButton, "About");
            _buttonViewLookup.Add(_mainPresenter.AboutView, _aboutButton);

            var settingsButton = new OdlSidebarButtonParams("settingsButton", SettingsButton_Click,
                SharedResources.settings_gear_16, SharedResources.settings_gear_16_hot);
            var settingsButtonObj = Sidebar.AddButtonToBottom(settingsButton);
            toolTip.SetToolTip(settingsButtonObj, "Settings");

            // The quick start tile's click and drag events, and the projects view's drag events,
            // share the same handlers, so drops behave the same on both.
            _mainPresenter.WelcomeView.TileQuickStart.AddClickEventHandler(redactFileButton_Click);
            _mainPresenter.WelcomeView.TileQuickStart.AllowDrop = true; // Otherwise cannot drop on control
            _mainPresenter.WelcomeView.TileQuickStart.DragEnter += TileQuickStart_DragEnter;
            _mainPresenter.WelcomeView.TileQuickStart.DragLeave += TileQuickStart_DragLeave;
            _mainPresenter.WelcomeView.TileQuickStart.DragDrop += TileQuickStart_DragDrop;

            _mainPresenter.ProjectsView.ProjectViewDragEnter += TileQuickStart_DragEnter;
            _mainPresenter.ProjectsView.ProjectViewDragLeave += TileQuickStart_DragLeave;
            _mainPresenter.ProjectsView.ProjectViewDragDrop += TileQuickStart_DragDrop;
            // Persisted projects are loaded when the projects view itself loads, not here.
            _mainPresenter.ProjectsView.Load += ProjectsView_Load;

            _mainPresenter.WelcomeView.TileDefaultFolders.AddClickEventHandler(defaultFoldersButton_Click);
            _mainPresenter.WelcomeView.TileScan.AddClickEventHandler(scanButton_Click);

            _mainPresenter.WelcomeView.TileTrial.AddClickEventHandler(trialTile_Click);

            // The welcome view is shown first; with the lookup already filled, its button is
            // highlighted.
            _mainPresenter.ChangeView(_mainPresenter.WelcomeView);
            _mainPresenter.WelcomeView.RefreshContent();

            Refresh(); // Cause screen to repaint, since above calls take them out of view

            new OncePerRapidRedactInstall().CheckForFirstRun(this);

            // From here DocumentManager callbacks can arrive. The handlers they call marshal to
            // the UI thread and depend on the fields set above.
            LauncherProxy.RegisterServer(DocumentManager_JobComplete, DocumentManager_PrintAbort,
                DocumentManager_ShutDown, DocumentManager_RedactProject);

            if (license.IsExpired)
            {
                notifier.ShowWarning(WelcomeLauncherStrings.MainWelcomeForm_LicenseExpiredTitle,
                    string.Format(WelcomeLauncherStrings.MainWelcomeForm_LicenseExpiredMsg, Environment.NewLine));
            }

            // The plugin is set up after the UI is ready and shared with the presenter for use by
            // the views.
            CreateTrapezePlugin();
            _mainPresenter.TrapezePlugin = trapezePlugin;
            _mainPresenter.Trapeze = trapeze;
        }

        /// <summary>
        /// Loads every file in the persisted projects folder into the projects view. A licence gate
        /// and a missing folder each just return. A file that fails to load is logged and skipped,
        /// so one bad project does not hide the rest.
        /// </summary>
        private void ProjectsView_Load(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose(nameof(ProjectsView_Load));

                if (!Feature.RedactProjects.IsEnabled(LicenseHelper.Current))
                {
                    Log.Error("Redact projects not licensed");
                    return;
                }

                if (!Directory.Exists(Project.PersistedProjectsDir))
                {
                    Log.Verbose($"Projects directory '{Project.PersistedProjectsDir}' doesn't exist");
                    return;
                }

                foreach (var filePath in Directory.GetFiles(Project.PersistedProjectsDir))
                {
                    try
                    {
                        var projectView = new ProjectView(Project.Load(filePath));
                        projectView.ProjectItemActivated += ProjectView_ItemActivated;
                        _mainPresenter.ProjectsView.Add(projectView);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to load/display persisted project");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(ProjectsView_Load)}");
            }
        }

        /// <summary>
        /// Queues every activated item that is not already Processed, without duplicates, then
        /// starts only the first queued item. The remaining items are started one at a time as each
        /// job succeeds, through JobSucceeded and RedactNextInQueue. async void, so every exception
        /// is caught and logged here.
        /// </summary>
        private async void ProjectView_ItemActivated(object sender, Events.ProjectItemActivatedEventArgs e)
        {
            try
            {
                Log.Verbose($"{nameof(ProjectView_ItemActivated)}");

                foreach (var item in e.Items) // Typically just 1 item
                {
                    if (item.Status == ProjectItemStatus.Processed)
                    {
                        continue;
                    }

                    var id = item.GetId();

                    if (!_queue.ContainsKey(id))
                    {
                        _queue.Add(id, item);
                    }

                    // Queue will be reset during HandleXXX methods for single file/folder scenarios
                }

                await RedactNextInQueue();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(ProjectView_ItemActivated)}");
            }
        }

        private void MainWelcomeForm_Activated(object sender, EventArgs e)
        {
            Log.Verbose(nameof(MainWelcomeForm_Activated));
            CheckLoggingLevel();
        }

        /// <summary>
        /// Disables engine logging, stores the window position and persists projects. All three
        /// steps share one try block, so a failure in an earlier step skips the later ones and is
        /// only logged.
        /// </summary>
        private void MainWelcomeForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                Log.Verbose(nameof(MainWelcomeForm_FormClosed));

                trapeze.DisableLogging();

                StickyWindow.Store(this);

                _mainPresenter.PersistProjects();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(MainWelcomeForm_FormClosed)}");
            }
        }

        /// <summary>
        /// Accepts the drag as Copy for file drops and for ECM or ContentManager formats whose
        /// integration is licensed, and highlights both drop targets.
        /// </summary>
        private void TileQuickStart_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) ||
                (Feature.EcmIntegration.Licensed && EcmDragDropHelper.IsValidDragDropFormat(e.Data)) ||
                (Feature.ContentManagerIntegration.Licensed && ContentManagerDragDropHelper.IsValidDragDropFormat(e.Data)))
            {
                e.Effect = DragDropEffects.Copy;
                _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = true;
                _mainPresenter.ProjectsView.DragDropIndication = true;
            }
        }

        private void TileQuickStart_DragLeave(object sender, EventArgs e)
        {
            _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = false;
            _mainPresenter.ProjectsView.DragDropIndication = false;
        }

        /// <summary>
        /// Tries the formats in a fixed order: ECM, then ContentManager, then plain files. The
        /// handlers themselves check the integration licences. async void, so all errors are caught
        /// and logged here.
        /// </summary>
        private async void TileQuickStart_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                _mainPresenter.WelcomeView.TileQuickStartDragDropIndication = false;
                _mainPresenter.ProjectsView.DragDropIndication = false;

                if (EcmDragDropHelper.IsValidDragDropFormat(e.Data))
                {
                    await HandleEcmDrop(e);
                }
                else if (ContentManagerDragDropHelper.IsValidDragDropFormat(e.Data))
                {
                    HandleContentManagerDrop(e);
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    HandleFileDrop(e);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(TileQuickStart_DragDrop)}");
            }
        }

        /// <summary>
        /// Proxy callbacks can arrive off the UI thread. Invoke re-runs this handler on the UI
        /// thread and the first call returns, so only the UI-thread call does the work.
        /// </summary>
        private async void DocumentManager_JobComplete(object sender, JobCompleteEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new JobCompleteHandler(DocumentManager_JobComplete), sender, e);
                return;
            }

            try
            {
                await JobCompleted(e.JobID, e.Result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to handle \"Job complete\" from Document Manager");
            }
        }

        /// <summary>
        /// Same marshal-then-handle pattern as DocumentManager_JobComplete, for printer aborts.
        /// </summary>
        private void DocumentManager_PrintAbort(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new PrintAbortHandler(DocumentManager_PrintAbort), sender, e);
                return;
            }

            try
            {
                PrintAbort();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to handle \"Print abort\" from Document Manager");
            }
        }

        /// <summary>
        /// Same marshal-then-handle pattern; e.Force is passed through to ShutDownHandler.
        /// </summary>
        private void DocumentManager_ShutDown(object sender, ShutDownEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new RapidRedact.ShutDownHandler(DocumentManager_ShutDown), sender, e);
                return;
            }

            try
            {
                ShutDownHandler(e.Force);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to handle \"Shut down\" from Document manager");
            }
        }

        private void ContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            _contextMenuLastClosedWhen = DateTime.Now;
        }

        /// <summary>
        /// Moves the selection highlight to the button of the newly shown view. Views without a
        /// button and re-selecting the same button are ignored, and the previous button is cleared
        /// before the new one is set.
        /// </summary>
        private void MainPresenter_ViewChangeEvent(object sender, ViewChangeEventArgs e)
        {
            try
            {
                Log.Verbose($"{nameof(MainPresenter_ViewChangeEvent)}");
                if (!_buttonViewLookup.ContainsKey(e.View))
                {
                    return;
                }

                var button = _buttonViewLookup[e.View];
                if (_currentlySelectedButton == button)
                {
                    return;
                }

                if (_currentlySelectedButton != null)
                {
                    _currentlySelectedButton.IsSelected = false;
                }

                button.IsSelected = true;
                _currentlySelectedButton = button;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(MainPresenter_ViewChangeEvent)}");
            }
        }

        /// <summary>
        /// Same marshal-then-handle pattern, for project redaction requests from DocumentManager.
        /// </summary>
        private async void DocumentManager_RedactProject(object sender, RedactProjectEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new RapidRedact.RedactProjectHandler(DocumentManager_RedactProject), sender, e);
                return;
            }

            try
            {
                await RedactProjectHandler(e.SourceType, e.SourceData);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to handle \"Redact project\" from Document manager");
            }
        }

        private void redactFileButton_Click(object sender, EventArgs e)
        {
            SelectFileAndRedact();
        }

        /// <summary>
        /// Opens the purchase page through ProcessLauncher; failures are logged only.
        /// </summary>
        private void trialTile_Click(object sender, EventArgs e)
        {
            try
            {
                ProcessLauncher.Browse(LicenseHelper.PurchasePageUrl, this);
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Failed to handle {nameof(trialTile_Click)}");
            }
        }

        private void defaultFoldersButton_Click(object sender, EventArgs e)
        {
            StartRedactingFromDefaultFolder();
        }

        private void scanButton_Click(object sender, EventArgs e)
        {
            ScanAndRedact();
        }

        private void ReportsButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(ReportsButton_Click));
                ShowReportBrowser();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(ReportsButton_Click)}");
            }
        }

        /// <summary>
        /// Opens the hamburger menu beside its button. If the menu closed less than 500 ms ago, the
        /// click is ignored. For example, a close at 10:00:00.200 followed by this click at
        /// 10:00:00.450 returns without reopening.
        /// </summary>
        private void MenuButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(MenuButton_Click));

                // Close catches close button clicking too and causes context menu to open again as a result.
                if (DateTime.Now < _contextMenuLastClosedWhen.AddMilliseconds(500))
                {
                    return;
                }

                // ContextMenuStrip.Show(Control, Point) takes coordinates relative to the control,
                // so the menu opens 46 pixels right of the button's left edge, level with its top.
                var screenPoint = new Point(46, 0);
                contextMenuStrip.Show(_menuButton, screenPoint);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(MenuButton_Click)}");
            }
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(SettingsButton_Click));

                ShowSettings();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(SettingsButton_Click)}");
            }
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(HelpButton_Click));

                ShowHelpTopics();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(HelpButton_Click)}");
            }
        }

        /// <summary>
        /// Shows the About view inside the main window and highlights the about button through
        /// ViewChangeEvent.
        /// </summary>
        private void AboutButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(AboutButton_Click));
                _mainPresenter.ChangeView(_mainPresenter.AboutView);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(AboutButton_Click)}");
            }
        }

        private void WelcomeButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(WelcomeButton_Click));

                _mainPresenter.ChangeView(_mainPresenter.WelcomeView);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(WelcomeButton_Click)}");
            }
        }

        private void ProjectsViewButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(ProjectsViewButton_Click));

                _mainPresenter.ChangeView(_mainPresenter.ProjectsView);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(ProjectsViewButton_Click)}");
            }
        }

        private void quickStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectFileAndRedact();
        }

        private void defaultFoldersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartRedactingFromDefaultFolder();
        }

        private void scanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ScanAndRedact();
        }

        private void ReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Count(nameof(ReportsToolStripMenuItem_Click));
                ShowReportBrowser();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during {nameof(ReportsToolStripMenuItem_Click)}");
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Log.Count(nameof(settingsToolStripMenuItem_Click));
            ShowSettings();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowHelpTopics();
        }

        /// <summary>
        /// The menu entry and the sidebar button share the same behaviour.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutButton_Click(sender, e);
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Recomputes the maximised bounds for the screen the window now sits on, but only after
        /// Load has finished restoring the window.
        /// </summary>
        private void MainWelcomeFormV2_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // We need to check the maximized state after location changes
                // because it is possible for the window to have been
                // moved onto a different screen that has different dimensions.
                if (_stickyWindowRestored)
                {
                    MaximizedBounds = OdlTitleBar.RefreshMaxFormSize(this);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to handle location changed event");
            }
        }

        /// <summary>
        /// Releases the designer-created components before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. It loads the three image lists from resources, builds the hamburger menu
        /// items and wires their Click handlers. It fixes the form size at 1024x768 client, with
        /// limits of 800x600 and 1920x1040. It also hooks the Activated, FormClosed, Load and
        /// LocationChanged handlers that drive the form's lifecycle.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(MainWelcomeForm));
            buttonImageList = new ImageList(components);
            buttonImageList2 = new ImageList(components);
            openFileDialog = new OpenFileDialog();
            buttonImageList1 = new ImageList(components);
            contextMenuStrip = new ContextMenuStrip(components);
            quickStartToolStripMenuItem = new ToolStripMenuItem();
            defaultFoldersToolStripMenuItem = new ToolStripMenuItem();
            scanToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            reportsToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            settingsToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            closeToolStripMenuItem = new ToolStripMenuItem();
            toolTip = new ToolTip(components);
            contextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // buttonImageList
            // 
            buttonImageList.ImageStream = (ImageListStreamer) resources.GetObject("buttonImageList.ImageStream");
            buttonImageList.TransparentColor = Color.Transparent;
            buttonImageList.Images.SetKeyName(0, "menu-hamburger-24.png");
            buttonImageList.Images.SetKeyName(1, "menu-hamburger-24.png");
            buttonImageList.Images.SetKeyName(2, "page-with-lines-24.png");
            buttonImageList.Images.SetKeyName(3, "page-with-lines-24.png");
            buttonImageList.Images.SetKeyName(4, "task-icon-24.png");
            buttonImageList.Images.SetKeyName(5, "task-icon-24.png");
            // 
            // buttonImageList2
            // 
            buttonImageList2.ImageStream = (ImageListStreamer) resources.GetObject("buttonImageList2.ImageStream");
            buttonImageList2.TransparentColor = Color.Transparent;
            buttonImageList2.Images.SetKeyName(0, "close-16.png");
            buttonImageList2.Images.SetKeyName(1, "maximize-16.png");
            buttonImageList2.Images.SetKeyName(2, "restore-16.png");
            buttonImageList2.Images.SetKeyName(3, "minimize-16.png");
            // 
            // openFileDialog
            // 
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = "Select a File for Redaction";
            // 
            // buttonImageList1
            // 
            buttonImageList1.ImageStream = (ImageListStreamer) resources.GetObject("buttonImageList1.ImageStream");
            buttonImageList1.TransparentColor = Color.Transparent;
            buttonImageList1.Images.SetKeyName(0, "settings-gear-16.png");
            buttonImageList1.Images.SetKeyName(1, "settings-gear-16.png");
            buttonImageList1.Images.SetKeyName(2, "help-16.png");
            buttonImageList1.Images.SetKeyName(3, "help-16-hot.png");
            buttonImageList1.Images.SetKeyName(4, "about-16.png");
            buttonImageList1.Images.SetKeyName(5, "about-16-hot.png");
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                quickStartToolStripMenuItem,
                defaultFoldersToolStripMenuItem,
                scanToolStripMenuItem,
                toolStripSeparator2,
                reportsToolStripMenuItem,
                toolStripSeparator3,
                settingsToolStripMenuItem,
                helpToolStripMenuItem,
                aboutToolStripMenuItem,
                toolStripSeparator1,
                closeToolStripMenuItem
            });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new Size(154, 198);
            // 
            // quickStartToolStripMenuItem
            // 
            quickStartToolStripMenuItem.Name = "quickStartToolStripMenuItem";
            quickStartToolStripMenuItem.Size = new Size(153, 22);
            quickStartToolStripMenuItem.Text = "&Quick Start";
            quickStartToolStripMenuItem.Click += quickStartToolStripMenuItem_Click;
            // 
            // defaultFoldersToolStripMenuItem
            // 
            defaultFoldersToolStripMenuItem.Name = "defaultFoldersToolStripMenuItem";
            defaultFoldersToolStripMenuItem.Size = new Size(153, 22);
            defaultFoldersToolStripMenuItem.Text = "&Default Folders";
            defaultFoldersToolStripMenuItem.Click += defaultFoldersToolStripMenuItem_Click;
            // 
            // scanToolStripMenuItem
            // 
            scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            scanToolStripMenuItem.Size = new Size(153, 22);
            scanToolStripMenuItem.Text = "&Scan";
            scanToolStripMenuItem.Click += scanToolStripMenuItem_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(150, 6);
            // 
            // reportsToolStripMenuItem
            // 
            reportsToolStripMenuItem.Name = "reportsToolStripMenuItem";
            reportsToolStripMenuItem.Size = new Size(153, 22);
            reportsToolStripMenuItem.Text = "&Reports";
            reportsToolStripMenuItem.Click += ReportsToolStripMenuItem_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(150, 6);
            // 
            // settingsToolStripMenuItem
            // 
            settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            settingsToolStripMenuItem.Size = new Size(153, 22);
            settingsToolStripMenuItem.Text = "S&ettings";
            settingsToolStripMenuItem.Click += settingsToolStripMenuItem_Click;
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new Size(153, 22);
            helpToolStripMenuItem.Text = "&Help";
            helpToolStripMenuItem.Click += helpToolStripMenuItem_Click;
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(153, 22);
            aboutToolStripMenuItem.Text = "&About";
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(150, 6);
            // 
            // closeToolStripMenuItem
            // 
            closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            closeToolStripMenuItem.Size = new Size(153, 22);
            closeToolStripMenuItem.Text = "&Close";
            closeToolStripMenuItem.Click += closeToolStripMenuItem_Click;
            // 
            // MainWelcomeForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(1024, 768);
            Icon = (Icon) resources.GetObject("$this.Icon");
            MaximumSize = new Size(1920, 1040);
            MinimumSize = new Size(800, 600);
            Name = "MainWelcomeFormV2";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Welcome to Objective Redact";
            Activated += MainWelcomeForm_Activated;
            FormClosed += MainWelcomeForm_FormClosed;
            Load += MainWelcomeFormV2_Load;
            LocationChanged += MainWelcomeFormV2_LocationChanged;
            contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}

/*
 * Shows one project's items as rows of a details list inside a titled panel. A menu filters the
 * rows by item status, and a button hands the chosen items to whatever handles
 * ProjectItemActivated. Each row is a ListViewItem tagged with its ProjectItem and kept in one of
 * two id-keyed maps, visible or hidden, so filter changes move rows rather than rebuild them. For
 * ECM and ContentManager projects a five-second timer, started on Load, reloads the project when
 * its stored version number moves on, then updates, adds and drops rows to match. Editing
 * redaction targets for an ECM project with a save location opens a new document version first,
 * and reverts it unless the save goes through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCL_ECM;
using OCL_Logging;
using OCL_Persist;
using OCL_UI;
using OCL_Trapeze;
using RapidRedact;
using RapidRedactSharedUI;
using WelcomeLauncher.Events;
using WelcomeLauncher.Presenters;

namespace WelcomeLauncher
{
    public class ProjectView : UserControl, IOdlView
    {
        /// <summary>
        /// Filter flags, all on by default. Each one seeds the Checked state of its menu item and
        /// is written back when that item is clicked. Row filtering reads the menu items, not these
        /// flags.
        /// </summary>
        readonly StickyBool _showUnredacted = new StickyBool("Show Unredacted", true);
        readonly StickyBool _showBeingRedacted = new StickyBool("Show Being Redacted", true);
        readonly StickyBool _showRedacted = new StickyBool("Show Redacted", true);
        readonly StickyBool _showUnsupported = new StickyBool("Show Unsupported", true);

        /// <summary>
        /// Every row created for an item id lives in exactly one of these two maps. Visible rows
        /// are also in _listView.Items; hidden rows are held only here, ready to be added back
        /// without being rebuilt.
        /// </summary>
        readonly Dictionary<string, ListViewItem> _visibleProjectItems = new Dictionary<string, ListViewItem>();
        readonly Dictionary<string, ListViewItem> _hiddenProjectItems = new Dictionary<string, ListViewItem>();

        Panel _titlePanel;
        OdlButton _threeDotButton;
        OdlButton _redactButton;
        OdlLabel _title;
        OdlListView _listView;
        ContextMenuStrip _threeDotMenu;
        ToolStripMenuItem _showUnredactedMenuItem;
        ToolStripMenuItem _showBeingRedactedMenuItem;
        ToolStripMenuItem _showRedactedMenuItem;
        ToolStripMenuItem _showUnsupportedMenuItem;

        /// <summary>
        /// Shared by the redaction-targets dialog and its DocumentManagerInvocation, and built with
        /// this control as its owner.
        /// </summary>
        readonly MessageBoxNotifier _notifier;
        readonly Timer _timer;
        /// <summary>
        /// Set while a tick's refresh is awaited. The Windows Forms timer keeps firing on the UI
        /// thread during that await, so later ticks return at once instead of starting a second
        /// refresh.
        /// </summary>
        bool _timerTickStillRunning;

        /// <summary>
        /// Version number of the stored project last loaded; -1 means none yet. Starting from -1,
        /// the first ECM refresh reloads for any version of zero or more, while the first
        /// ContentManager refresh only records the number.
        /// </summary>
        int _localVersion = -1;

        /// <summary>
        /// Margin in pixels used around and between the controls laid out in RefreshView.
        /// </summary>
        readonly int _offset = 10;

        const string _redactAllButtonText = "&Redact All";
        const string _redactSelectedButtonText = "&Redact Selected";

        /// <summary>
        /// Project must be set before InitThreeDotMenu, which reads its source. The menu must exist
        /// before InitView, because placing each row reads the menu's check marks. The timer is
        /// only created here; ProjectView_Load starts it.
        /// </summary>
        public ProjectView(Project project)
        {
            InitializeComponent();

            Project = project;
            InitThreeDotMenu();
            InitView();

            _notifier = new MessageBoxNotifier(this);

            _timer = new Timer { Interval = 5000 };
            _timer.Tick += Timer_Tick;
        }

        public Project Project { get; private set; }

        public event ProjectItemActivatedHandler ProjectItemActivated;

        /// <summary>
        /// Lays out the controls for the current size, keeping the control hidden meanwhile and
        /// showing a wait cursor on the parent. Example with a width of 800: the panel and list are
        /// 780 wide at x 10, the three-dot button sits at x 746 in the panel, the redact button at
        /// 616, and the title spans 10 to 606. Any layout error is logged, and the control is still
        /// shown again.
        /// </summary>
        public void RefreshView()
        {
            try
            {
                Log.Verbose("ProjectView-RefreshView");

                if (this.Parent != null) this.Parent.Cursor = Cursors.WaitCursor;

                this.Hide();

                // Inside a ScrollableControl parent, the width leaves room for the parent's
                // vertical scroll bar when it is shown, and the height matches the parent.
                if (this.Parent != null && this.Parent is ScrollableControl)
                {
                    if ((this.Parent as ScrollableControl).VerticalScroll.Visible)
                        this.Width = this.Parent.Width - SystemInformation.VerticalScrollBarWidth;
                    else
                        this.Width = this.Parent.Width;

                    this.Height = this.Parent.Height;
                }

                int controlWidth = this.Width - (_offset * 2);
                int titlePanelHeight = 50;

                // TitlePanel
                _titlePanel.Location = new Point(_offset, _offset);
                _titlePanel.Size = new Size(controlWidth, titlePanelHeight);

                // ThreeDotButton
                var buttonWidth = 24;
                var buttonHeight = 24;
                var buttonX = _titlePanel.Width - _offset - buttonWidth;
                // Centred vertically in the 50-pixel panel: 25 - 12 gives y 13, and both buttons
                // share this y.
                var buttonY = _titlePanel.Height / 2 - buttonHeight / 2;

                _threeDotButton.Location = new Point(buttonX, buttonY);
                _threeDotButton.Size = new Size(buttonWidth, buttonHeight);

                // RedactButton
                buttonWidth = 120;
                // Sits left of the three-dot button, with one margin between them.
                buttonX = _threeDotButton.Location.X - _offset - buttonWidth;

                _redactButton.Location = new Point(buttonX, buttonY);
                _redactButton.Size = new Size(buttonWidth, buttonHeight);

                var titleHeight = 20;
                var titleY = _titlePanel.Height / 2 - titleHeight / 2;

                _title.Location = new Point(_offset, titleY);
                // The width runs from the title's x of 10 to one margin short of the redact
                // button.
                _title.Size = new Size(_redactButton.Location.X - (_offset * 2), titleHeight);

                // ListView
                var listViewY = _titlePanel.Location.Y + _titlePanel.Height;
                _listView.Location = new Point(_offset, listViewY);
                // Fills the height below the panel and leaves one margin at the bottom. With a
                // height of 600 the list starts at 60 and is 530 tall.
                _listView.Size = new Size(controlWidth, this.Height - _offset - listViewY);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during RefreshView");
            }
            finally
            {
                // Runs even after a failure, so the control is not left hidden and the parent's
                // cursor is reset.
                this.Show();

                if (this.Parent != null) this.Parent.Cursor = Cursors.Default;
            }
        }

        #region Methods

        /// <summary>
        /// Builds the title panel with its two buttons and label, then the list, then fills the
        /// list from Project.Items. The ECM completion monitor is created here if it does not exist
        /// yet.
        /// </summary>
        void InitView()
        {
            Log.Verbose("ProjectView-InitView");

            // http://stackoverflow.com/questions/3755259/winforms-usercontrol-resizing-flickers-distorts
            this.Margin = new Padding(0);

            //_titlePanel
            _titlePanel = new Panel()
            {
                BackColor = Theme.Current.FieldBGC
            };
            this.Controls.Add(_titlePanel);

            var imageList = new ImageList()
            {
                ColorDepth = ColorDepth.Depth32Bit,
                ImageSize = new Size(16, 16)
            };
            // Both image slots get the same picture, chosen by theme; the button shows slot 0.
            if (Settings.LightTheme == true)
            {
                imageList.Images.Add(RapidRedactSharedUI.SharedResources.three_dots_16_2, Color.Transparent);
                imageList.Images.Add(RapidRedactSharedUI.SharedResources.three_dots_16_2, Color.Transparent);
            }
            else
            {
                imageList.Images.Add(RapidRedactSharedUI.SharedResources.three_dots_16, Color.Transparent);
                imageList.Images.Add(RapidRedactSharedUI.SharedResources.three_dots_16, Color.Transparent);
            }

            _threeDotButton = new OdlButton()
            {
                OdlButtonGroup = OdlButtonGroup.ProjectView_ThreeDotButton,
                ImageList = imageList,
                ImageIndex = 0,
                Name = "threeDotButton"
            };
            _threeDotButton.Click += ThreeDotButton_Click;
            _titlePanel.Controls.Add(_threeDotButton);

            // Starts disabled, labelled Redact All. It is enabled once any row becomes visible.
            _redactButton = new OdlButton()
            {
                OdlButtonGroup = OdlButtonGroup.ProjectView_RedactButton,
                Name = "redactButton",
                Text = _redactAllButtonText,
                Enabled = false
            };
            _redactButton.Click += RedactButton_Click;
            _titlePanel.Controls.Add(_redactButton);

            _title = new OdlLabel()
            {
                Text = Project.Title
            };
            _titlePanel.Controls.Add(_title);

            // A non-null save location counts as having a project file, which selects the wider
            // ECM column set.
            CreateListView(Project.Source, Project.Tag, Project.SaveLocation != null);

            AddOrUpdateProjectItems(Project);

            // Only ECM projects get a monitor. While it is null,
            // CheckForProjectItemStatusNotifications returns false without doing anything.
            if (Project.Source == ProjectSourceType.ECM && _projectMonitor == null)
            {
                _projectMonitor = new CompletionMonitor();
            }
        }

        /// <summary>
        /// Builds the three-dot menu: redaction targets, four status filters checked from the
        /// sticky flags, and, for ECM projects, a manual refresh. Failures are logged, not thrown.
        /// </summary>
        void InitThreeDotMenu()
        {
            try
            {
                Log.Verbose("InitThreeDotMenu");

                //_threeDotMenu
                _threeDotMenu = new ContextMenuStrip();
                _threeDotMenu.Items.Add("Redaction Targets").Click += RedactionTargetsMenuItem_Click;
                _threeDotMenu.Items.Add(new ToolStripSeparator());
                _showUnredactedMenuItem = _threeDotMenu.Items.Add("Show Unredacted") as ToolStripMenuItem;
                _showUnredactedMenuItem.Checked = _showUnredacted.Value;
                _showUnredactedMenuItem.Click += ShowUnredactedMenuItem_Click;
                _showBeingRedactedMenuItem = _threeDotMenu.Items.Add("Show Being Redacted") as ToolStripMenuItem;
                _showBeingRedactedMenuItem.Checked = _showBeingRedacted.Value;
                _showBeingRedactedMenuItem.Click += ShowBeingRedactedMenuItem_Click;
                _showRedactedMenuItem = _threeDotMenu.Items.Add("Show Redacted") as ToolStripMenuItem;
                _showRedactedMenuItem.Checked = _showRedacted.Value;
                _showRedactedMenuItem.Click += ShowRedactedMenuItem_Click;
                _showUnsupportedMenuItem = _threeDotMenu.Items.Add("Show Unsupported") as ToolStripMenuItem;
                _showUnsupportedMenuItem.Checked = _showUnsupported.Value;
                _showUnsupportedMenuItem.Click += ShowUnsupportedMenuItem_Click;

                // Manual refresh is offered only for ECM. ContentManager projects are refreshed by
                // the timer and before target editing.
                if (Project.Source == ProjectSourceType.ECM)
                {
                    _threeDotMenu.Items.Add(new ToolStripSeparator());
                    _threeDotMenu.Items.Add("Refresh Project").Click += RefreshProjectMenuItem_Click;
                }

                ThemeHelper.InitializeMenu(_threeDotMenu);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during InitThreeDotMenu");
            }
        }

        void AddHeader(
            OdlListView list, 
            string text, 
            int width)
        {
            // Each column is named "header" followed by its text. A width of -1 goes straight to
            // the WinForms column header.
            var newHeader = new ColumnHeader()
            {
                Name = string.Format("header{0}", text),
                Text = text,
                Width = width
            };
            list.Columns.Add(newHeader);
        }

        /// <summary>
        /// Rewrites a row from scratch. The first value becomes the item text and the rest fill the
        /// following columns in order; for example, "12", "report.pdf" fills ID and then Name. It
        /// throws with no values, which GetRowValues never returns.
        /// </summary>
        void UpdateItem(
            ListViewItem item, 
            params string[] itemParams)
        {
            if (itemParams.Length == 0) throw new ArgumentException("At least one item parameters must be specified");

            // Clearing first stops a shorter set of values from leaving stale cells behind from an
            // earlier, longer one.
            item.SubItems.Clear();
            item.Text = itemParams[0];

            for (var i = 1; i < itemParams.Length; i++)
            {
                item.SubItems.Add(itemParams[i]);
            }
        }
                
        /// <summary>
        /// Creates the details list with columns that depend on the project source, hooks its size,
        /// activation and selection events, and adds it to this control. An unknown source throws,
        /// and the exception propagates out of the constructor.
        /// </summary>
        void CreateListView(
            ProjectSourceType source, 
            object projectTag, 
            bool hasProjectFile)
        {
            _listView = new OdlListView()
            {
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                View = View.Details
            };
            _listView.SizeChanged += List_SizeChanged;
            _listView.ItemActivate += List_ItemActivate;
            _listView.ItemSelectionChanged += List_ItemSelectionChanged;

            switch (source)
            {
                case ProjectSourceType.FileSystem:
                    // File-system rows carry an empty ID, so this column gets zero width.
                    AddHeader(_listView, "ID", 0);
                    AddHeader(_listView, "Name", 400);
                    break;
                case ProjectSourceType.ECM:
                    AddHeader(_listView, "ID", 80);
                    AddHeader(_listView, "Name", 400);
                    // Both branches include Status; only projects with a save location also get
                    // the page and redaction count columns.
                    if (!hasProjectFile)
                    {
                        AddHeader(_listView, "Status", 200);
                    }
                    else
                    {
                        AddHeader(_listView, "Status", 200);
                        AddHeader(_listView, "Total Pages", 100);
                        AddHeader(_listView, "Pages With Redactions", 160);
                        AddHeader(_listView, "Total Redactions", -1); // This is the last column so make it fill the remaining space
                    }
                    break;
                case ProjectSourceType.ContentManager:
                    AddHeader(_listView, "Record Number", 120);
                    AddHeader(_listView, "Title", 400);
                    AddHeader(_listView, "Status", 200);
                    AddHeader(_listView, "Total Pages", 100);
                    AddHeader(_listView, "Pages With Redactions", 160);
                    // ContentManager always shows the four common columns after Record Number and
                    // Title.
                    AddHeader(_listView, "Total Redactions", -1);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Unsupported folder source '{0}'", source));
            }

            // Provisional bounds; RefreshView later moves and resizes the list below the title
            // panel.
            _listView.Location = new Point(_offset, _offset);
            _listView.Size = new Size(
                this.Width - (_offset * 2),
                this.Height - (_offset * 2));

            this.Controls.Add(_listView);
        }

        /// <summary>
        /// Adds or refreshes a row for each project item, then enables the redact button if any row
        /// ended up in the list. A null item map adds nothing and leaves the button as it was.
        /// Errors are logged, not thrown.
        /// </summary>
        void AddOrUpdateProjectItems(Project project)
        {
            try
            {
                Log.Verbose("AddProjectItems");

                if (project.Items == null) return;

                foreach (var item in project.Items.Values) AddOrUpdateProjectItem(item);

                // This also covers rows that already existed; only newly created visible rows and
                // rows shown again enable the button themselves.
                if (_listView.Items.Count > 0)
                {
                    _redactButton.Enabled = true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error during AddProjectItems");
            }
        }

        /// <summary>
        /// Finds the row for the item's id in either map or makes a new one, points it at this
        /// ProjectItem object, rewrites its cells, and then shows or hides it by the item's current
        /// status. A new row is placed by status straight away, so the final visibility step only
        /// matters for an existing row whose status changed.
        /// </summary>
        void AddOrUpdateProjectItem(ProjectItem item)
        {
            var id = item.GetId();
            var visibleStatuses = GetVisibleStatuses();

            ListViewItem foundListViewItem = null;
            if (_visibleProjectItems.ContainsKey(id))
            {
                foundListViewItem = _visibleProjectItems[id];
            }
            if (_hiddenProjectItems.ContainsKey(id))
            {
                foundListViewItem = _hiddenProjectItems[id];
            }

            if (foundListViewItem == null)
            {
                foundListViewItem = new ListViewItem()
                {
                    Tag = item
                };
                // Each row listens to its item, so later property changes redraw it through
                // ProjectItem_PropertyChanged.
                item.PropertyChanged += ProjectItem_PropertyChanged;

                if (visibleStatuses.Contains(item.Status))
                {
                    _listView.Items.Add(foundListViewItem);
                    _visibleProjectItems.Add(id, foundListViewItem);
                    _redactButton.Enabled = true;
                }
                else
                {
                    _hiddenProjectItems.Add(id, foundListViewItem);
                }
            }
            else
            {
                // A refresh may bring a new object for the item: its changes are followed instead of the old one's
                ((ProjectItem)foundListViewItem.Tag).PropertyChanged -= ProjectItem_PropertyChanged;
                foundListViewItem.Tag = item;
                item.PropertyChanged += ProjectItem_PropertyChanged;
            }

            UpdateItem(foundListViewItem, GetRowValues(item));

            UpdateVisibleProjectItem(item, visibleStatuses);
        }

        /// <summary>
        /// Returns the four values for the status and count columns, in column order: status text,
        /// total pages, pages with redactions, total redactions. Counts without a value become
        /// empty cells, not 0.
        /// </summary>
        List<string> GetCommonRowValues(ProjectItem item)
        {
            var list = new List<string>
            {
                item.Status.GetDisplayText()
            };

            string totalPages = item.TotalPages.HasValue ? item.TotalPages.Value.ToString() : "";
            list.Add(totalPages);

            string pagesWithRedactions = item.PagesWithRedactions.HasValue ? item.PagesWithRedactions.Value.ToString() : "";
            list.Add(pagesWithRedactions);

            string totalRedactions = item.TotalRedactions.HasValue ? item.TotalRedactions.Value.ToString() : "";
            list.Add(totalRedactions);

            return list;
        }

        /// <summary>
        /// Builds a row's cells according to the item's source: an empty ID and the file name for
        /// file-system items, the ECM id and name with extension, or the record number and title.
        /// The count columns are always appended for ContentManager, and for ECM only under the
        /// condition below.
        /// </summary>
        string[] GetRowValues(ProjectItem item)
        {
            var rowValues = new List<string>();

            switch (item.Source)
            {
                case ProjectSourceType.FileSystem:
                    rowValues.Add("");
                    rowValues.Add(Path.GetFileName(item.FilePath));
                    break;
                case ProjectSourceType.ECM:
                    rowValues.Add(item.EcmDocument.Id);
                    // A name of "report" with extension "pdf" gives "report.pdf".
                    rowValues.Add(string.Format("{0}.{1}", item.EcmDocument.Name, item.EcmDocument.Extension));
                    // ECM rows get status and counts when the project's tag passes
                    // EcmHelper.IsFile or the project has no save location. Otherwise only ID and
                    // Name are filled.
                    if (EcmHelper.IsFile(item.Project.Tag) || item.Project.SaveLocation == null)
                    {
                        rowValues.AddRange(GetCommonRowValues(item));
                    }
                    break;
                case ProjectSourceType.ContentManager:
                    rowValues.Add(item.ContentManagerItem.RecordNumber);
                    rowValues.Add(item.ContentManagerItem.Title);
                    rowValues.AddRange(GetCommonRowValues(item));
                    break;
                default:
                    // An unknown source still yields a one-cell row holding the message, so
                    // UpdateItem does not throw.
                    Log.Error(string.Format("Unsupported project source type '{0}'", item.Source));
                    rowValues.Add(string.Format("Unsupported project source type '{0}'", item.Source));
                    break;
            }

            return rowValues.ToArray();
        }

        /// <summary>
        /// Maps each checked filter item to its status: Being Redacted to BeingProcessed, Redacted
        /// to Processed, Unredacted to Unprocessed, and Unsupported to Unsupported. It reads the
        /// menu items, so InitThreeDotMenu must have run first. With all four unchecked, every row
        /// is treated as hidden.
        /// </summary>
        List<ProjectItemStatus> GetVisibleStatuses()
        {
            var statuses = new List<ProjectItemStatus>();
            if (_showBeingRedactedMenuItem.Checked) statuses.Add(ProjectItemStatus.BeingProcessed);
            if (_showRedactedMenuItem.Checked) statuses.Add(ProjectItemStatus.Processed);
            if (_showUnredactedMenuItem.Checked) statuses.Add(ProjectItemStatus.Unprocessed);
            if (_showUnsupportedMenuItem.Checked) statuses.Add(ProjectItemStatus.Unsupported);
            return statuses;
        }

        /// <summary>
        /// Picks the refresh that matches the project source and returns its result. ECM with a
        /// save location compares stored versions. ECM without one only applies monitor
        /// notifications and item statuses. ContentManager compares versions. Other sources log a
        /// warning and return false. checkForNewItems is passed on only to the version-based
        /// refreshes.
        /// </summary>
        async Task<bool> RefreshProject(bool checkForNewItems = false)
        {
            using (new LogTimer("RefreshProject"))
            {
                switch (Project.Source)
                {
                    case ProjectSourceType.ECM:
                        if (!string.IsNullOrEmpty(Project.SaveLocation))
                        {
                            // This is to check for project changes and status changes of project items
                            return await RefreshEcmProject(checkForNewItems);
                        }
                        else
                        {
                            // This is only to check for project item status changes
                            return RefreshFileProject();
                        }
                    case ProjectSourceType.ContentManager:
                        return RefreshContentManagerProject(checkForNewItems);
                    case ProjectSourceType.FileSystem:
                    default:
                        Log.Warning("Refreshing currently only applies to projects from ECM or CM");
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Drains pending notifications from the ECM completion monitor. Each project item whose id
        /// matches an "ECM:" notification is set to Processed and its row is updated. Returns false
        /// when there is no monitor or it is inactive; otherwise returns whether any item was set.
        /// </summary>
        bool CheckForProjectItemStatusNotifications()
        {
            if (_projectMonitor == null || _projectMonitor.MonitorActive == false)
            {
                return false;
            }

            bool updatesMade = false;
            var notification = _projectMonitor.GetNotification();
            while (!string.IsNullOrEmpty(notification))
            {
                if (notification.StartsWith("ECM:"))
                {
                    // Strips the four-character "ECM:" prefix, so "ECM:ab12" leaves "ab12".
                    // Notifications without the prefix are read and dropped.
                    notification = notification.Substring(4);
                    foreach (ProjectItem projectItem in Project.Items.Values)
                    {
                        var pid = projectItem.GetId();
                        // Ids are compared ignoring case, so "AB12" matches "ab12".
                        if (string.Compare(pid, notification, true) == 0)
                        {
                            Log.Verbose("Project Item " + pid + " status set to redacted");
                            projectItem.Status = ProjectItemStatus.Processed;
                            updatesMade = true;
                            AddOrUpdateProjectItem(projectItem);
                        }
                    }
                }
                // Fetched again at the end of each pass, so the loop stops at the first null or
                // empty notification.
                notification = _projectMonitor.GetNotification();
            }

            return updatesMade;
        }

        /// <summary>
        /// Refresh for ECM projects with no save location. It applies monitor notifications, then
        /// runs AddOrUpdateProjectItem again for every item so each row picks up current values and
        /// visibility. Returns true for ECM even when nothing changed; other sources get a warning
        /// and false.
        /// </summary>
        bool RefreshFileProject()
        {
            using (new LogTimer("RefreshProject"))
            {
                switch (Project.Source)
                {
                    case ProjectSourceType.ECM:
                        CheckForProjectItemStatusNotifications();

                        foreach (ProjectItem projectItem in Project.Items.Values)
                        {
                            AddOrUpdateProjectItem(projectItem);
                        }
                        return true;

                    default:
                        Log.Warning("Refreshing File projects currently only applies to ECM");
                        return false;
                }
            }
        }

        /// <summary>
        /// Fetches the stored project document, through RefreshProjectDocument when new items are
        /// requested or through GetDocument otherwise. It reloads only when that document's version
        /// is newer than _localVersion. A reload replaces Project, records the version, updates or
        /// adds a row for each item, and removes rows for ids no longer present. Returns true only
        /// after a reload.
        /// </summary>
        async Task<bool> RefreshEcmProject(bool checkForNewItems = false)
        {
            if (string.IsNullOrEmpty(Project.SaveLocation))
            {
                return false;
            }

            var ecmDoc = checkForNewItems ?
                await EcmHelper.RefreshProjectDocument(Project.SaveLocation) :
                await EcmHelper.EcmInstance.GetDocument(Project.SaveLocation);

            // Versions must only move forward. With a local version of 4, stored 3 logs an error,
            // stored 4 means nothing changed, and stored 5 reloads.
            if (ecmDoc.CurrentVersionNumber < _localVersion)
            {
                Log.Error("Something has gone wrong, version in ECM should never be less that local version");
                return false;
            }
            else if (ecmDoc.CurrentVersionNumber == _localVersion)
            {
                return false;
            }

            // Project becomes a new object; AddOrUpdateProjectItem below moves each existing row's
            // listener onto the new item objects.
            Project = await EcmHelper.CreateProjectFromEcmDocument(ecmDoc);
            _localVersion = ecmDoc.CurrentVersionNumber;

            foreach(ProjectItem projectItem in Project.Items.Values)
            {
                AddOrUpdateProjectItem(projectItem);
            }
            // Runs after the adds, so only rows for items missing from the reloaded project are
            // removed.
            RemoveProjectItemsNotInProject();

            return true;
        }

        /// <summary>
        /// Uses the same version check as the ECM path, through ContentManagerHelper. The
        /// difference is the first call with _localVersion at -1: it only records the stored
        /// version as the baseline and returns false without reloading.
        /// </summary>
        bool RefreshContentManagerProject(bool checkForNewItems = false)
        {
            if (string.IsNullOrEmpty(Project.SaveLocation)) return false;

            var cmv8project = checkForNewItems ?
                ContentManagerHelper.RefreshProject(Project.SaveLocation) :
                ContentManagerHelper.GetContentManagerItem(Project.SaveLocation);


            if (_localVersion == -1)
            {
                _localVersion = cmv8project.CurrentVersionNumber;
                return false;
            }
            else if (cmv8project.CurrentVersionNumber < _localVersion)
            {
                Log.Error("Something has gone wrong, version in ECM should never be less that local version");
                return false;
            }
            else if (cmv8project.CurrentVersionNumber == _localVersion)
            {
                return false;
            }

            // Rebuilt from the save location, not from the record just fetched.
            Project = ContentManagerHelper.CreateProjectFromRecord(Project.SaveLocation);
            _localVersion = cmv8project.CurrentVersionNumber;

            foreach (ProjectItem projectItem in Project.Items.Values)
            {
                AddOrUpdateProjectItem(projectItem);
            }
            RemoveProjectItemsNotInProject();

            return true;
        }

        // The rows of items that a refreshed project no longer holds go
        void RemoveProjectItemsNotInProject()
        {
            // Scans both maps. The ids are copied to a list first because entries are removed from
            // the map being walked. Each removed row also stops listening to its item.
            foreach (var rows in new[] { _visibleProjectItems, _hiddenProjectItems })
            {
                foreach (var id in rows.Keys.Where(id => !Project.Items.ContainsKey(id)).ToList())
                {
                    ((ProjectItem)rows[id].Tag).PropertyChanged -= ProjectItem_PropertyChanged;
                    rows[id].Remove();
                    rows.Remove(id);
                }
            }
        }

        /// <summary>
        /// Applies the current filter again to every item in Project; the filter menu handlers call
        /// this after each toggle.
        /// </summary>
        void UpdateVisibleProjectItems()
        {
            using (new LogTimer("ProjectView-UpdateVisibleProjectItems"))
            {
                var visibleStatuses = GetVisibleStatuses();

                foreach (var item in Project.Items.Values)
                {
                    UpdateVisibleProjectItem(item, visibleStatuses);
                }
            }
        }

        /// <summary>
        /// Moves one item's row between the maps when its status no longer matches where the row
        /// is. A visible row whose status is now filtered out leaves the list and goes to the
        /// hidden map. A hidden row whose status is now shown is added back and enables the redact
        /// button. An id found in neither map is left alone.
        /// </summary>
        void UpdateVisibleProjectItem(ProjectItem item, List<ProjectItemStatus> visibleStatuses)
        {
            var itemVisible = visibleStatuses.Contains(item.Status);
            var id = item.GetId();

            if (_visibleProjectItems.ContainsKey(id) && itemVisible) return; // already in the list

            if (_hiddenProjectItems.ContainsKey(id) && !itemVisible) return; // already not in the list

            if (_visibleProjectItems.ContainsKey(id) && !itemVisible)
            {
                // remove it from view
                var listViewItem = _visibleProjectItems[id];
                listViewItem.Remove();
                _visibleProjectItems.Remove(id);
                _hiddenProjectItems.Add(id, listViewItem);
            }
            else if (_hiddenProjectItems.ContainsKey(id) && itemVisible)
            {
                // add or show it
                var listViewItem = _hiddenProjectItems[id];
                _listView.Items.Add(listViewItem);
                _hiddenProjectItems.Remove(id);
                _visibleProjectItems.Add(id, listViewItem);
                _redactButton.Enabled = true;
            }
        }

        /// <summary>
        /// Prepares the project before its targets are edited. For ECM with a save location, it
        /// opens a new document version, refreshes, and returns the version id so the caller can
        /// save into that version or revert it; if the refresh fails, it reverts the version itself
        /// and rethrows. Other ECM projects and ContentManager projects are refreshed and get null.
        /// File-system projects, and non-ECM projects without a save location, get null with no
        /// refresh.
        /// </summary>
        async Task<string> RefreshProjectIfNecessary()
        {
            if (string.IsNullOrEmpty(Project.SaveLocation) &&
                Project.Source != ProjectSourceType.ECM)
            {
                return null;
            }

            switch (Project.Source)
            {
                case ProjectSourceType.FileSystem:
                    break;
                case ProjectSourceType.ECM:
                    if (!string.IsNullOrEmpty(Project.SaveLocation))
                    {
                        var versionNotes = "Updating Redaction Targets from Contoso Redaction";
                        var versionId = EcmHelper.EcmInstance.CreateDocumentVersion(Project.SaveLocation, versionNotes);
                        try
                        {
                            await RefreshProject();
                        }
                        catch (Exception)
                        {
                            // The caller never gets the version to release
                            EcmHelper.EcmInstance.RevertDocumentVersion(Project.SaveLocation);
                            throw;
                        }
                        return versionId;
                    }
                    await RefreshProject();
                    break;
                case ProjectSourceType.ContentManager:
                    await RefreshProject();
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Writes the edited project back: into version id for ECM, or to ContentManager.
        /// File-system projects are not saved. It always returns null, and the caller stores that
        /// over the version id so the later release step no longer reverts the version.
        /// </summary>
        async Task<string> SaveProject(string id)
        {
            switch (Project.Source)
            {
                case ProjectSourceType.FileSystem:
                    break;
                case ProjectSourceType.ECM:
                    await EcmHelper.SaveProjectToEcmFile(Project, id);
                    break;
                case ProjectSourceType.ContentManager:
                    ContentManagerHelper.SaveProjectToContentManager(Project);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Reverts the ECM document version opened by RefreshProjectIfNecessary when id is
        /// non-null. A null id or a non-ECM source leaves the stored document alone.
        /// </summary>
        void ReleaseIfNecessary(string id)
        {
            switch (Project.Source)
            {
                case ProjectSourceType.FileSystem:
                case ProjectSourceType.ContentManager:
                    break;
                case ProjectSourceType.ECM:
                    if (id != null)
                    {
                        EcmHelper.EcmInstance.RevertDocumentVersion(Project.SaveLocation);
                        break;
                    }
                    break;
                default:
                    Log.Warning(string.Format("Unsupported project source '{0}'. ReleaseIfNecessary doing nothing.", Project.Source));
                    break;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Applies theme colours and the title font, lays the control out, and starts the refresh
        /// timer for ECM and ContentManager projects. File-system projects are never polled.
        /// </summary>
        void ProjectView_Load(object sender, EventArgs e)
        {
            try
            {
                Log.Count("ProjectView_Load");

                // Theme management
                this.BackColor = Theme.Current.Layer1BGC;
                _title.Font = new Font(Theme.Current.FontName, 11f, FontStyle.Bold);

                RefreshView();

                if (Project.Source == ProjectSourceType.ECM || Project.Source == ProjectSourceType.ContentManager)
                {
                    _timer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ProjectView_Load");
            }
        }

        /// <summary>
        /// Fires on every resize, including the ones RefreshView makes. Errors are logged, so a
        /// layout pass is not interrupted.
        /// </summary>
        void List_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                Utilities.AutoSizeLastColumn(sender as OdlListView);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during List_SizeChanged");
            }
        }

        /// <summary>
        /// Raises ProjectItemActivated with the ProjectItem of every selected row. With no
        /// subscriber it only logs a warning.
        /// </summary>
        void List_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("List_ItemActivate");

                if (this.ProjectItemActivated == null)
                {
                    Log.Warning("Nothing is listening for ProjectItemActivated");
                    return;
                }

                var projectItems = new List<ProjectItem>();
                foreach (ListViewItem listViewItem in (sender as OdlListView).SelectedItems)
                {
                    projectItems.Add(listViewItem.Tag as ProjectItem);
                }
                var args = new ProjectItemActivatedEventArgs(projectItems);
                this.ProjectItemActivated(this, args);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during List_ItemActivate");
            }
        }

        /// <summary>
        /// Keeps the redact button in step with the list: disabled and labelled Redact All when the
        /// list is empty, Redact All when nothing is selected, and Redact Selected when rows are
        /// selected.
        /// </summary>
        void List_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            try
            {
                Log.Verbose("List_ItemSelectionChanged");

                if (_listView.Items.Count == 0)
                {
                    _redactButton.Text = _redactAllButtonText;
                    _redactButton.Enabled = false;
                }
                else if (_listView.SelectedItems.Count == 0)
                {
                    _redactButton.Text = _redactAllButtonText;
                    _redactButton.Enabled = true;
                }
                else
                {
                    _redactButton.Text = _redactSelectedButtonText;
                    _redactButton.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during List_ItemSelectionChanged");
            }
        }

        /// <summary>
        /// Opens the menu below the button, aligned to its left edge, when it fits on the screen
        /// under the mouse. Otherwise it opens the menu leftwards so that its right edge meets the
        /// screen edge.
        /// </summary>
        void ThreeDotButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ThreeDotButton_Click");

                var button = sender as OdlButton;

                var currentScreen = Screen.FromPoint(Control.MousePosition);
                var menuRightEdge = button.PointToScreen(new Point(0, 0)).X + _threeDotMenu.Width;
                if (menuRightEdge < currentScreen.Bounds.Right)
                {
                    _threeDotMenu.Show(button, new Point(0, button.Height));
                }
                else
                {
                    // Example: the button's left edge is at screen x 1850, the menu is 150 wide
                    // and the screen ends at 1920. The menu's right edge would be at 2000, an
                    // overflow of 80, so it opens leftwards from x 70 in the button and ends at
                    // 1920.
                    int extraWidthBeyondScreenEdge = menuRightEdge - currentScreen.Bounds.Right;
                    var location = new Point(_threeDotMenu.Width - extraWidthBeyondScreenEdge, button.Height);
                    _threeDotMenu.Show(button, location, ToolStripDropDownDirection.BelowLeft);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ThreeDotButton_Click");
            }
        }

        /// <summary>
        /// Edits the project's redaction targets and template in AutomaticRedactionsForm. The
        /// project is refreshed first; for ECM with a save location, a new document version is
        /// opened and its id is kept in id. Only an OK result saves. Saving sets id to null, so the
        /// finally block reverts the version after a cancel or a failure, but not after a
        /// successful save.
        /// </summary>
        async void RedactionTargetsMenuItem_Click(object sender, EventArgs e)
        {
            Log.Verbose("RedactionTargetsMenuItem_Click");

            string id = null;

            try
            {
                id = await RefreshProjectIfNecessary();

                RapidRedact.SearchTargets.SearchTargetsHelper.SetStickySearchTargets(this.Project.GetRedactionTargets());
                RapidRedact.SearchTargets.SearchTargetsHelper.SetStickyTemplate(this.Project.GetRedactionTemplate());

                TrapezePlugin trapezePlugin = AllPresenters.MainWelcomePresenter.TrapezePlugin;

                var helper = new RapidRedactTempFileHelper(Project.Title);
                Trapeze trapeze = AllPresenters.MainWelcomePresenter.Trapeze;
                var invocation = new DocumentManagerInvocation(_notifier);

                using var targetsForm = new AutomaticRedactionsForm(
                    trapezePlugin,
                    _notifier,
                    trapeze,
                    invocation);

                if (targetsForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                this.Project.SetRedactionTargets(targetsForm.SearchTargets);
                this.Project.SetRedactionTemplate(targetsForm.Template);

                id = await SaveProject(id);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during RedactionTargetsMenuItem_Click");
            }
            finally
            {
                ReleaseIfNecessary(id);
            }
        }

        /// <summary>
        /// Manual refresh that also asks for new items. The timer is stopped meanwhile so no new
        /// tick starts during it, and it is restarted in finally, even after a failure.
        /// </summary>
        async void RefreshProjectMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                _timer.Stop();

                await RefreshProject(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during RefreshButton_Click");
            }
            finally
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Each filter handler flips its own check mark, stores the new state in the sticky flag,
        /// and filters every row again. The other three filter handlers work the same way.
        /// </summary>
        void ShowUnsupportedMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ShowUnsupportedMenuItem_Click");

                var senderMenuItem = sender as ToolStripMenuItem;
                senderMenuItem.Checked = !senderMenuItem.Checked;
                _showUnsupported.Value = senderMenuItem.Checked;
                this.UpdateVisibleProjectItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ShowUnsupportedMenuItem_Click");
            }
        }

        void ShowRedactedMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ShowRedactedMenuItem_Click");

                var senderMenuItem = sender as ToolStripMenuItem;
                senderMenuItem.Checked = !senderMenuItem.Checked;
                _showRedacted.Value = senderMenuItem.Checked;
                this.UpdateVisibleProjectItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ShowRedactedMenuItem_Click");
            }
        }

        void ShowBeingRedactedMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ShowBeingRedactedMenuItem_Click");

                var senderMenuItem = sender as ToolStripMenuItem;
                senderMenuItem.Checked = !senderMenuItem.Checked;
                _showBeingRedacted.Value = senderMenuItem.Checked;
                this.UpdateVisibleProjectItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ShowBeingRedactedMenuItem_Click");
            }
        }

        void ShowUnredactedMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ShowUnredactedMenuItem_Click");

                var senderMenuItem = sender as ToolStripMenuItem;
                senderMenuItem.Checked = !senderMenuItem.Checked;
                _showUnredacted.Value = senderMenuItem.Checked;
                this.UpdateVisibleProjectItems();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ShowUnredactedMenuItem_Click");
            }
        }

        /// <summary>
        /// Redraws the row of the item that raised the change, then applies the filter to it again,
        /// because a status change can move the row between shown and hidden.
        /// </summary>
        void ProjectItem_PropertyChanged(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ProjectItem_PropertyChanged");

                // Update the list item, shown or hidden
                foreach (ListViewItem item in _listView.Items.Cast<ListViewItem>().Concat(_hiddenProjectItems.Values))
                {
                    // Rows are matched by object reference, so only the item object currently
                    // tagged on a row updates it.
                    if (item.Tag == sender)
                    {
                        this.UpdateItem(item, this.GetRowValues(sender as ProjectItem));
                        break;
                    }
                }
                // Runs even if no row matched; UpdateVisibleProjectItem leaves an id that is in
                // neither map untouched.
                this.UpdateVisibleProjectItem(sender as ProjectItem, this.GetVisibleStatuses());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ProjectItem_PropertyChanged");
            }
        }

        /// <summary>
        /// Timer refresh, one at a time: a tick that arrives while another is still awaiting
        /// returns at once. Failures are logged and the flag is cleared in finally, so later ticks
        /// keep refreshing.
        /// </summary>
        async void Timer_Tick(object sender, EventArgs e)
        {
            if (_timerTickStillRunning)
                return;

            try
            {
                _timerTickStillRunning = true;

                await RefreshProject();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during ProjectView-Timer_Tick");
            }
            finally
            {
                _timerTickStillRunning = false;
            }
        }

        /// <summary>
        /// Sends the selected rows' items to ProjectItemActivated, or the item of every visible row
        /// when nothing is selected; hidden rows are never sent. Does nothing with an empty list or
        /// no subscriber.
        /// </summary>
        void RedactButton_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("RedactButton_Click");

                if (this._listView.Items.Count == 0)
                    return;

                if (this.ProjectItemActivated == null)
                {
                    Log.Warning("Nothing is listening for ProjectItemActivated");
                    return;
                }

                var projectItems = new List<ProjectItem>();
                if (_listView.SelectedItems.Count == 0)
                {
                    foreach (var key in _visibleProjectItems.Keys)
                    {
                        // Looks the item up in the current Project by row id. This needs
                        // Project.Items to be keyed by the same id that GetId returns, as
                        // RemoveProjectItemsNotInProject also assumes.
                        projectItems.Add(this.Project.Items[key]);
                    }
                }
                else
                {
                    foreach (ListViewItem listViewItem in _listView.SelectedItems)
                    {
                        projectItems.Add(listViewItem.Tag as ProjectItem);
                    }
                }

                var args = new ProjectItemActivatedEventArgs(projectItems);
                this.ProjectItemActivated(this, args);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during RedactButton_Click");
            }
        }

        #endregion

        /// <summary>
        /// Created only for ECM projects, in InitView, and disposed with the control. While it is
        /// null, notification checks return false.
        /// </summary>
        private CompletionMonitor _projectMonitor;

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The timer is stopped explicitly because it is not in components; the monitor is
            // disposed if one was created.
            if (disposing)
            {
                _timer.Stop();
                if (components != null)
                {
                    components.Dispose();
                }
                if (_projectMonitor != null)
                {
                    _projectMonitor.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ProjectsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ProjectsView";
            this.Load += new System.EventHandler(this.ProjectView_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}

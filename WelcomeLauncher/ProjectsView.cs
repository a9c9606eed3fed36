/*
 * Hosts project views in a theme-coloured FlowLayoutPanel that fills this control, and relays
 * drag-and-drop events from that panel to this control's own public events. Add replaces whatever
 * was shown, so the ProjectViews list and the panel hold at most the one view added last. When the
 * panel's client area changes size, each tracked view is told to refresh. Each handler logs its
 * entry verbosely, then catches and logs any exception, including ones thrown by subscribers,
 * instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OCL_UI;
using RapidRedactShared;
using OCL_Logging;

namespace WelcomeLauncher
{
    public class ProjectsView : System.Windows.Forms.UserControl, IOdlView
    {

        /// <summary>
        /// Kept in step with _projectsPanel.Controls by Add; ClientSizeChanged walks this list
        /// rather than the panel's controls.
        /// </summary>
        public List<ProjectView> ProjectViews { get; } = new List<ProjectView>();

        private System.ComponentModel.IContainer components = null;

        public ProjectsView()
        {
            InitializeComponent();
            this.InitializeView();
        }
        /// <summary>
        /// Raised from the panel's handlers with the panel as sender and the same event args, so a
        /// subscriber that sets e.Effect or reads e.Data acts on the panel's drag operation
        /// directly.
        /// </summary>
        public event DragEventHandler ProjectViewDragDrop;
        public event DragEventHandler ProjectViewDragEnter;
        public event EventHandler ProjectViewDragLeave;

        private System.Windows.Forms.FlowLayoutPanel _projectsPanel;

        private bool _dragDropIndication;
        /// <summary>
        /// Write-only; assigning the value it already holds returns at once without a refresh.
        /// </summary>
        public bool DragDropIndication
        {
            set
            {
                if (value == this._dragDropIndication)
                    return;

                this._dragDropIndication = value;
                this.RefreshProjectsPanel();
            }
        }


        /// <summary>
        /// Existing views are disposed before the list and panel are cleared, so a ProjectView
        /// added earlier must not be reused; adding A and then B leaves only B, with A disposed.
        /// </summary>
        public void Add(ProjectView projectView)
        {
            foreach(var o in this.ProjectViews)
            {
                o.Dispose();
            }
            this.ProjectViews.Clear();
            this._projectsPanel.Controls.Clear();

            this.ProjectViews.Add(projectView);
            this._projectsPanel.Controls.Add(projectView);
        }

        private void InitializeView()
        {
            // AllowDrop must be true for the panel to raise the DragEnter, DragDrop and DragLeave
            // events wired below.
            this._projectsPanel = new System.Windows.Forms.FlowLayoutPanel()
            {
                Name = "projectsFlowLayoutPanel",
                BackColor = Theme.Current.Layer1BGC,
                Dock = DockStyle.Fill,
                AllowDrop = true
            };
            this._projectsPanel.HorizontalScroll.Visible = false;
            this._projectsPanel.ClientSizeChanged += this.ProjectsPanel_ClientSizeChanged;
            this._projectsPanel.DragDrop += this.ProjectsPanel_DragDrop;
            this._projectsPanel.DragEnter += this.ProjectsPanel_DragEnter;
            this._projectsPanel.DragLeave += this.ProjectsPanel_DragLeave;
            this.Controls.Add(this._projectsPanel);
        }

        private void RefreshProjectsPanel()
        {
        }
        private void ProjectsPanel_DragLeave(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ProjectsPanel_DragLeave", 1);
                this.ProjectViewDragLeave?.Invoke(sender, e);
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Error during ProjectsPanel_DragLeave");
            }
        }
        /// <summary>
        /// A failure inside a ProjectViewDragDrop subscriber is logged here and not rethrown, so
        /// the drop ends normally for the panel.
        /// </summary>
        private void ProjectsPanel_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                Log.Verbose("ProjectsPanel_DragDrop", 1);
                this.ProjectViewDragDrop?.Invoke(sender, e);
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Error during ProjectsPanel_DragDrop");
            }
        }

        private void ProjectsPanel_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                Log.Verbose("ProjectsPanel_DragEnter", 1);
                this.ProjectViewDragEnter?.Invoke(sender, e);
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Error during ProjectsPanel_DragEnter");
            }
        }
        private void ProjectsPanel_ClientSizeChanged(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ProjectsPanel_ClientSizeChanged", 1);
                // Since Add keeps only one entry, this loop makes at most one RefreshView call.
                foreach (ProjectView view in this.ProjectViews)
                {
                    view.RefreshView();
                }
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Error during ProjectsPanel_ClientSizeChanged");
            }
        }

        private void ProjectsView_Load(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("ProjectsView_Load", 1);
                this.BackColor = Theme.Current.Layer1BGC;
            }
            catch (Exception e1)
            {
                Log.Error(e1, "Error during ProjectsView_Load");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Load is hooked here so that ProjectsView_Load applies the theme background colour when
        /// the control first loads.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ProjectsView";
            this.Load += new System.EventHandler(this.ProjectsView_Load);
            this.ResumeLayout(false);
        }

    }
}

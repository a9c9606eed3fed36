/*
 * Coordinates the welcome UI. It builds the about, welcome and projects views once, shows a chosen
 * view in a host form, and announces each switch through ViewChangeEvent. The host form must be
 * given to SetOdlMainForm, which accepts it only once, before ChangeView does anything. It also
 * refreshes the default-folders tile header from settings and persists the projects.
 */
using System;
using OCL_Logging;
using OCL_Trapeze;
using OCL_UI;
using OCL_UI.Events;

namespace WelcomeLauncher.Presenters
{
    public class MainWelcomePresenter
    {
        private OdlMainForm _OdlMainForm;

        public MainWelcomePresenter()
        {
            AboutView = new AboutView();
            WelcomeView = new WelcomeView();
            ProjectsView = new ProjectsView();
        }

        public event ViewChangeHandler ViewChangeEvent;

        public WelcomeView WelcomeView { get; }

        public AboutView AboutView { get; }

        public ProjectsView ProjectsView { get; }

        public Trapeze Trapeze { get; set; }

        public TrapezePlugin TrapezePlugin { get; set; }

        public void SetOdlMainForm(OdlMainForm OdlMainForm)
        {
            // A second call is logged as an error and ignored, so the first form stays in use.
            if (_OdlMainForm != null)
            {
                Log.Error("MainPresenter already has OdlMainForm set", 1);
                return;
            }

            _OdlMainForm = OdlMainForm;
        }

        public void ChangeView(IOdlView view)
        {
            // Until the form is set, no view is shown and no event is raised.
            if (_OdlMainForm == null)
            {
                Log.Error("OdlMainForm hasn't been set", 1);
                return;
            }

            // The view is shown before listeners are told, so they see it already displayed; with
            // no subscribers only a warning is logged.
            _OdlMainForm.ViewsArea.Show(view);

            if (ViewChangeEvent == null)
            {
                Log.Warning("Nothing is listening for MainPresenter ViewChangeEvent", 1);
                return;
            }

            ViewChangeEventArgs args = new ViewChangeEventArgs(view);
            ViewChangeEvent(this, args);
        }

        public void UpdateDefaultFoldersButtonText()
        {
            string headerText = RapidRedact.Settings.DefaultFoldersEnabled
                ? WelcomeLauncherStrings.MainWelcomeForm_TileHeaderDefaultFolders
                : WelcomeLauncherStrings.MainWelcomeForm_TileHeaderConfigureDefaultFolders;

            // Assigns only when the text differs, so an unchanged setting leaves the tile
            // untouched.
            if (WelcomeView.TileDefaultFolders.HeaderText != headerText)
            {
                WelcomeView.TileDefaultFolders.HeaderText = headerText;
            }
        }

        public void PersistProjects()
        {
            // The try wraps the whole loop, so one failing Persist stops the remaining projects,
            // and the error is logged rather than rethrown.
            try
            {
                Log.Verbose("PersistProjects", 1);
                foreach (ProjectView projectView in ProjectsView.ProjectViews)
                {
                    projectView.Project.Persist();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during PersistProjects");
            }
        }
    }
}

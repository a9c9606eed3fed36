/*
 * Wraps a TrapezePlugin and its preferences, tunes them for this application and connects host
 * event handlers to the plugin's about, help and toolbar-menu commands. The constructor stores the
 * plugin, fetches its preferences and registers CustomCommand6 as the toolbar-menu command,
 * recording its status text in a static dictionary that all instances share.
 * ConfigureForRapidRedact applies the behaviour and display settings in one pass. Each
 * Set…EventHandler method subscribes a non-null handler. Disposal turns off plugin logging once,
 * and only on the explicit Dispose path.
 */
using OCL_Trapeze;
using RapidRedact;
using System;
using System.Collections.Generic;

namespace ScanningTool
{
    public class ScanningPlugin : IDisposable
    {
        private const string _floatingToolbarName = "Scanning";

        private bool disposed;
        private TrapezePlugin trapezePlugin;
        private TrapezePreferences trapezePreferences;
        private Notifier notifier;

        #region Custom Messages

        /// <summary>
        /// status text selection for the custom commands
        /// </summary>
         private static readonly Dictionary<int, string> CustomStatusTextByCommandCode = new Dictionary<int, string>();

        /// <summary>
        /// Assigned once in the constructor; the private setter keeps callers from swapping it.
        /// </summary>
        public CustomCommand ToolbarMenuCommand { get; private set; }
        #endregion Custom Messages

        public ScanningPlugin(TrapezePlugin plugin, Notifier notifier)
        {
            trapezePlugin = plugin;
            trapezePreferences = plugin.GetPreferences();
            this.notifier = notifier;

            // CustomCommand6 is the command whose event SetToolbarMenuEventHandler subscribes to,
            // so the two must stay on the same command number.
            ToolbarMenuCommand = MakeCustomCommand(Command.CustomCommand6, "redactToolbarMenu", "Display menu");
        }

        public void ConfigureForRapidRedact()
        {
            trapezePlugin.Synchronous = true;
            trapezePlugin.MouseWheelZooms = Settings.MouseWheelZooms;
            trapezePlugin.PromptToSaveThumbChanges = false;
            trapezePlugin.GenerateThumbnails = true;
            trapezePlugin.SaveThumbnailChanges = false;
            trapezePlugin.OverrideUpdateThumbnails = true;
            // Inverted setting: when the settings ask for thumbnails in the output, TIFF thumbnail
            // removal is switched off, and the reverse.
            trapezePlugin.RemoveTiffThumbnails = !Settings.ThumbnailsInOutput;
            trapezePlugin.NotificationsEnabled = true;
            trapezePlugin.AutoProcessAccelerators = true;
            trapezePlugin.UserAnnotationsAreRedactions = true;
            trapezePlugin.AnnotationTimesEnabled = true;
            trapezePlugin.DefaultPrintRange = TrapezePlugin.PrintRange.AllPages;
            trapezePlugin.CanOpenWorkingFile = false;


            // preferences 

            trapezePreferences.TextAnnoDoubleClickShowsProperties = true;
            trapezePreferences.ShowBookmarksIn1PageDocs = false;
            trapezePreferences.ShowBookmarksInMultiPageDocs = false;
            trapezePreferences.ShowLossyWarningForInsertedFilePages = TrapezePreferences.CompressionWarningLevels.Never;

            trapezePlugin.ToolbarVisible = true;

            // Reads the theme at call time, so OCL_UI.Theme.Initialize must already have run;
            // Program does this before the form starts.
            trapezePlugin.PageBackgroundColour = new TrapezeColour(OCL_UI.Theme.Current.Layer1BGC);
        }

        public void RefreshToolPopupLocation()
        {
        }

        private bool FloatingToolbarTop()
        {
            switch (Settings.FloatingToolbarLocation.ToLower())
            {
                case "top":
                    return true;
                case "bottom":
                default:
                    return false;
            }
        }

        public void SetAboutBoxEventHandler(EventHandler aboutBoxEventHandler)
        {
            // A null handler is rejected before any subscription, so the plugin is never left with
            // the command routed but no listener.
            if (aboutBoxEventHandler == null)
            {
                throw new ArgumentNullException(nameof(aboutBoxEventHandler));
            }

            trapezePlugin.AboutBoxEvent += aboutBoxEventHandler;
            trapezePlugin.SetNotifyOnly(Command.ShowAboutBox);
        }

        public void SetHelpTopicsEventHandler(EventHandler helpTopicsEventHandler)
        {
            if (helpTopicsEventHandler == null)
            {
                throw new ArgumentNullException(nameof(helpTopicsEventHandler));
            }

            trapezePlugin.HelpTopicsEvent += helpTopicsEventHandler;
            trapezePlugin.SetNotifyOnly(Command.ShowHelpTopics);
        }

        public void SetToolbarMenuEventHandler(EventHandler toolbarMenuHandler)
        {
            if(toolbarMenuHandler == null)
            {
                throw new ArgumentNullException(nameof(toolbarMenuHandler));
            }

            trapezePlugin.CustomCommand6Event += toolbarMenuHandler;
        }

        #region IDisposable
        public void Dispose()
        {
            // Passing true lets Dispose(bool) release the plugin's logging, which the finalizer
            // path skips.
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        ~ScanningPlugin()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. When called from the finalizer
        /// (disposing false), trapezePlugin is not touched, because that managed object may already
        /// have been finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                trapezePlugin.DisableLogging();
            }

            // Set on both paths, so a finalizer that runs after an explicit Dispose does nothing.
            disposed = true;
        }


        #endregion

        #region CustomCommand
        /// <summary>
        /// Changes the passed command in place and returns the same object, so the caller's
        /// reference carries the custom name.
        /// </summary>
        private static CustomCommand MakeCustomCommand(CustomCommand command, string customName, string statusText)
        {
            command.CustomName = customName;
            SetStatusText(command, statusText);
            return command;
        }

        private static void SetStatusText(Command command, string statusText)
        {
            // Keyed by command code; the indexer overwrites, so registering the same code twice
            // keeps the last status text instead of throwing.
            CustomStatusTextByCommandCode[command.Code] = statusText;
        }
        #endregion
    }
}

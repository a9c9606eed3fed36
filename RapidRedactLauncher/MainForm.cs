/*
 * Main window of the launcher, kept hidden while it turns the command line into a list of launcher
 * actions and runs them in order. Load creates the notifier and Trapeze object and checks the
 * licence, and the first Activated event then starts Go. Go parses the arguments, sets up the
 * hidden plugin control, and builds and executes the actions, reporting any errors. The label
 * lists each action's Description and is refreshed after every action. Unless debug mode was
 * requested the form closes once Go finishes; in debug mode it reappears so the results can be
 * read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCL_CommandLine;
using OCL_Logging;
using OCL_Trapeze;
using RapidRedact;
using CommandLineLauncher.Actions;

namespace CommandLineLauncher
{
    public partial class MainForm : Form
    {
        private readonly string[] _commandLineArgs;
        private Notifier _notifier;
        private Trapeze _trapeze;
        private TrapezePlugin _trapezePlugin;

        /// <summary>
        /// Guards Go so it starts on the first activation only; later activations, such as the
        /// window regaining focus, do nothing.
        /// </summary>
        private bool _firstActivation = true;

        public MainForm(string[] commandLineArgs)
        {
            this.InitializeComponent();

            CustomisationHelper.Customise(this);

            this._commandLineArgs = commandLineArgs;
        }

        /// <summary>
        /// Relies on _notifier and _trapeze already being set by MainForm_Load. Command-line errors
        /// open the usage dialog with the message, and any other exception goes to the notifier; in
        /// both cases the form still closes or reappears below.
        /// </summary>
        private async Task Go()
        {
            this.Hide();
            bool showActionResults = false;

            try
            {
                LauncherCommandLine commandLine = new LauncherCommandLine(this._commandLineArgs);
                if (commandLine.DebugMode)
                {
                    Log.Level = LogLevels.Debug;
                    showActionResults = true;
                }

                // Must come before MakeActions, because RedactRecordAction receives the plugin
                // instance created here.
                this.CreateTrapezePlugin();

                List<ILauncherAction> actions = this.MakeActions(commandLine);
                await this.PerformActions(actions);
            }
            catch (CommandLineException clEx)
            {
                this.ReportCommandLineError(clEx.Message);
            }
            catch (Exception ex)
            {
                this._notifier.ShowError("Rapid Redact", ex, "An unexpected error occurred in the launcher.");
            }

            if (showActionResults)
                this.Show();
            else
                this.Close();
        }

        private async Task PerformActions(List<ILauncherAction> actions)
        {
            try
            {
                this.Show(actions);

                await this.Execute(actions);

                // change button so it looks like we're finished
                this.closeButton.Text = "Close";
            }
            catch (WindowsLaunchedException winLaunchEx)
            {
                // Only catches this exception when it escapes an action; other exceptions
                // propagate to Go's handlers.
                this._notifier.ShowError("Rapid Redact", winLaunchEx, "Failed to redact document.");
            }
        }

        private void ReportCommandLineError(string errorMessage)
        {
            using (UsageForm form = new UsageForm(errorMessage))
                form.ShowDialog(this);
        }

        /// <summary>
        /// Actions are queued as help, then file redaction, then record redaction, so /? with a
        /// file name yields a help action followed by a file action. When nothing was requested, a
        /// help action is added so the user still sees the usage.
        /// </summary>
        private List<ILauncherAction> MakeActions(LauncherCommandLine cmd)
        {
            List<ILauncherAction> actions = new List<ILauncherAction>();

            if (cmd.ShowUsage)
                actions.Add(new HelpAction());

            if (cmd.HasSourceFile)
                actions.Add(new RedactFileAction(cmd, this._trapeze));

            if (cmd.HasOrigin)
                actions.Add(new RedactRecordAction(cmd, this._trapeze, this._trapezePlugin));

            Log.Verbose($"{actions.Count} actions found on command line", LogOutput.Console);
            if (actions.Count == 0)
            {
                Log.Verbose("  so showing usage.", LogOutput.Console);
                actions.Add(new HelpAction());
            }

            return actions;
        }

        private void Show(List<ILauncherAction> actions)
        {
            StringBuilder text = new StringBuilder();

            if (actions != null)
            {
                foreach (ILauncherAction action in actions)
                    text.AppendLine(action.Description);
            }

            this.descriptionLabel.Text = text.ToString();
        }

        /// <summary>
        /// Awaits each action before starting the next, so they run strictly in sequence, and
        /// redraws the label after each one so a finished action shows its done or failed suffix.
        /// </summary>
        private async Task Execute(List<ILauncherAction> actions)
        {
            foreach (ILauncherAction action in actions)
            {
                await action.ExecuteAsync(this, this._notifier);
                this.Show(actions);                                                         // update description
            }
        }

        private void CreateTrapezePlugin()
        {
            RapidRedact.RapidRedact.PerformTrimChecks(this._trapeze, this);

            this._trapezePlugin = new TrapezePlugin
            {
                Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = SystemColors.ControlLight,
                Location = new Point(13, 269),
                Name = "trapezePlugin",
                Size = new Size(75, 23),
                TabIndex = 0,
                Visible = false,
            };

            // The control is added to this form, where it stays invisible, before InitialisePlugin
            // hands it to the Trapeze object.
            this.Controls.Add(this._trapezePlugin);

            this._trapeze.InitialisePlugin(this._trapezePlugin, null, Settings.TrapezePreferencesRoot, RapidRedact.RapidRedact.ProductName);
        }

        #region Other Events Handlers

        private void MainForm_Load(object sender, EventArgs e)
        {
            this._notifier = new MessageBoxNotifier(this);
            this._trapeze = new RapidRedactTrapeze();

            // first check if the licence's OK
            if (!LicenseHelper.LicenceChecksOutOk(this, false))
            {
                this.Close();
                return;
            }
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (!this._firstActivation)
                return;

            this._firstActivation = false;
            // Not awaited: the handler returns at once while Go continues asynchronously on the UI
            // thread, relying on its own exception handling.
            this.Go();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this._trapeze.DisableLogging();
        }

        #endregion
    }
}

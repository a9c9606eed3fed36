/*
 * Launcher action that shows the command-line usage dialog modally over the owner form. It records
 * whether it ran and whether it succeeded, so Description can report the outcome. Any exception
 * from the dialog is reported through the notifier rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using RapidRedact;

namespace CommandLineLauncher
{
    class HelpAction : ILauncherAction
    {
        private bool executed, successful;

        public string Description
        {
            get
            {
                string text = "Display help window";

                if (!this.executed)
                    return text;

                return text + (this.successful ? " - done" : " - failed");
            }
        }

        public void Execute(Form owner, Notifier notifier)
        {
            this.executed = true;
            try
            {
                using (UsageForm form = new UsageForm())
                    form.ShowDialog(owner);

                this.successful = true;
            }
            catch (Exception excep)
            {
                this.successful = false;
                notifier.ShowError("Display Help", excep, "A problem occurred displaying the list of command-line options.");
            }
        }

        /// <summary>
        /// Has no await, so it runs Execute synchronously and returns an already completed task.
        /// </summary>
        public async Task ExecuteAsync(Form owner, Notifier notifier)
        {
            Execute(owner, notifier);
        }
    }
}

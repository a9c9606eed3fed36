/*
 * Collects a subscription id and an email in a small modal form. OK closes it only when both
 * fields, after trimming, are non-empty; Cancel closes it straight away. Callers can prefill the
 * fields and read back the values through the two properties.
 */
using System;
using System.Windows.Forms;

namespace RapidRedact.Licence_dialogs
{
    /// <summary>
    /// Asks for the subscription id and email that the License Server checks.
    /// </summary>
    public class FormEnterSubscription : OCL_UI.OdlForm
    {
        private readonly Notifier _notifier;
        private readonly TextBox subscriptionIdTextBox = new TextBox { Left = 120, Top = 40, Width = 260 };
        private readonly TextBox emailTextBox = new TextBox { Left = 120, Top = 70, Width = 260 };

        public FormEnterSubscription(string title, Notifier notifier)
        {
            _notifier = notifier;
            Text = title;
            ClientSize = new System.Drawing.Size(400, 150);
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            var okButton = new OCL_UI.OdlButton { Text = "&OK", Left = 220, Top = 110, OdlButtonGroup = OCL_UI.OdlButtonGroup.Primary };
            var cancelButton = new OCL_UI.OdlButton { Text = "&Cancel", Left = 305, Top = 110, DialogResult = DialogResult.Cancel };
            okButton.Click += okButton_Click;
            Controls.Add(new Label { Text = "Subscription ID:", Left = 12, Top = 43, AutoSize = true });
            Controls.Add(new Label { Text = "Email:", Left = 12, Top = 73, AutoSize = true });
            Controls.AddRange(new Control[] { subscriptionIdTextBox, emailTextBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The getter returns the trimmed text, so surrounding spaces never reach the caller;
        /// setting null clears the field.
        /// </summary>
        public string SubscriptionId
        {
            get => subscriptionIdTextBox.Text.Trim();
            set => subscriptionIdTextBox.Text = value ?? "";
        }

        /// <summary>
        /// Same as SubscriptionId: the getter trims, and setting null gives an empty field.
        /// </summary>
        public string Email
        {
            get => emailTextBox.Text.Trim();
            set => emailTextBox.Text = value ?? "";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Because the properties trim, a field holding only spaces counts as empty here, and
            // the user is told to fill in both.
            if (SubscriptionId.Length == 0 || Email.Length == 0)
            {
                _notifier.ShowError(Text, "Please enter your subscription ID and email.");
                return;
            }
            // Closes the modal form with OK; the caller then reads SubscriptionId and Email.
            DialogResult = DialogResult.OK;
        }
    }
}

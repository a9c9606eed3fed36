/*
 * Lets the user supply an offline licence, either typed as customer, location and key or read from
 * a licence file. Either way, SetLicense makes the licence current. The form closes with OK only
 * when that succeeds; otherwise the error is shown and the form stays open. Cancel closes it
 * without any checking.
 */
using System;
using System.Windows.Forms;

namespace RapidRedact.Licence_dialogs
{
    /// <summary>
    /// Takes an offline licence, typed in (customer, location, key) or from a licence file,
    /// and makes it the current licence.
    /// </summary>
    public class FormEnterLicense : OCL_UI.OdlForm
    {
        private readonly Notifier _notifier;
        private readonly TextBox customerTextBox = new TextBox { Left = 120, Top = 100, Width = 340 };
        private readonly TextBox locationTextBox = new TextBox { Left = 120, Top = 130, Width = 340 };
        private readonly TextBox keyTextBox = new TextBox { Left = 120, Top = 160, Width = 340 };

        /// <summary>
        /// Link start and length of 0 make an empty link area, so no part of the text acts as a
        /// link.
        /// </summary>
        public FormEnterLicense(string title, string text, Notifier notifier)
            : this(title, text, notifier, 0, 0)
        {
        }

        /// <summary>
        /// linkStart and linkLength mark the characters of text that open the contact URL when
        /// clicked.
        /// </summary>
        public FormEnterLicense(string title, string text, Notifier notifier, int linkStart, int linkLength)
        {
            _notifier = notifier;
            Text = title;
            ClientSize = new System.Drawing.Size(480, 230);
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            var textLinkLabel = new LinkLabel { Text = text, Left = 12, Top = 12, Size = new System.Drawing.Size(456, 80), LinkArea = new LinkArea(linkStart, linkLength) };
            textLinkLabel.LinkClicked += (sender, e) => Processes.ProcessLauncher.Browse(RapidRedact.ContactUrl, this);
            var fileButton = new OCL_UI.OdlButton { Text = "I have a license &file", Left = 12, Top = 195, Width = 150 };
            // OK has no DialogResult of its own, so clicking it does not close the form; only a
            // successful SetLicense does.
            var okButton = new OCL_UI.OdlButton { Text = "&OK", Left = 300, Top = 195, OdlButtonGroup = OCL_UI.OdlButtonGroup.Primary };
            // Cancel closes through its DialogResult alone, without any validation.
            var cancelButton = new OCL_UI.OdlButton { Text = "&Cancel", Left = 385, Top = 195, DialogResult = DialogResult.Cancel };
            fileButton.Click += fileButton_Click;
            okButton.Click += okButton_Click;
            Controls.Add(new Label { Text = "Customer:", Left = 12, Top = 103, AutoSize = true });
            Controls.Add(new Label { Text = "Location:", Left = 12, Top = 133, AutoSize = true });
            Controls.Add(new Label { Text = "License key:", Left = 12, Top = 163, AutoSize = true });
            Controls.AddRange(new Control[] { textLinkLabel, customerTextBox, locationTextBox, keyTextBox, fileButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The three fields are trimmed before the licence is built from them.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            SetLicense(() => new OfflineLicense(customerTextBox.Text.Trim(), locationTextBox.Text.Trim(), keyTextBox.Text.Trim()));
        }

        private void fileButton_Click(object sender, EventArgs e)
        {
            // The using disposes the file dialog after the licence has been built, so the lambda
            // below still reads a live dialog.
            using (var dialog = new OpenFileDialog { Filter = "License files (*.rrl)|*.rrl" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SetLicense(() => new OfflineLicense(dialog.FileName));
            }
        }

        /// <summary>
        /// The licence is built inside the try, so a failure in the OfflineLicense constructor (bad
        /// key, unreadable file) is reported the same way as a failure to set it.
        /// </summary>
        private void SetLicense(Func<OfflineLicense> makeLicense)
        {
            try
            {
                LicenseHelper.SetCurrentOfflineLicense(makeLicense());
                // Setting DialogResult closes the modal form; it is reached only when the licence
                // has been set.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown, and the form stays open so the user can
                // correct the entry.
                _notifier.ShowError("License Error", ex.Message);
            }
        }
    }
}

/*
 * A dialog that chooses the folder for reporting data. The text box starts with the current
 * setting and can also be filled from a folder browser. OK trims the path and creates the folder.
 * Only when that succeeds does it save the path and turn on SaveReportingData, then close with OK.
 * Cancel closes without changing either setting.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_Logging;
using OCL_UI;

namespace RapidRedact
{
    /// <summary>
    /// Chooses the folder where the reporting data is kept; OK keeps reporting data there from now on
    /// (<see cref="Settings.ReportingDataFolderPath"/>, <see cref="Settings.SaveReportingData"/>).
    /// </summary>
    public class ReportingDataLocationForm : OdlForm
    {
        private readonly TextBox _folderTextBox;

        public ReportingDataLocationForm()
        {
            Text = "Reporting Data Location";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var prompt = new OdlLabel
            {
                AutoSize = false,
                Size = new Size(456, 40),
                Location = new Point(12, 12),
                Text = "Reporting data is kept for every document finalised. Choose the folder to keep it in:"
            };
            Controls.Add(prompt);

            _folderTextBox = new TextBox
            {
                Name = "folderTextBox",
                Text = Settings.ReportingDataFolderPath,
                Size = new Size(370, 23),
                Location = new Point(12, prompt.Bottom + 8)
            };
            Controls.Add(_folderTextBox);

            // Placed 2 pixels above the text box so that the 28-pixel button lines up with the box
            // beside it.
            var browse = AddButton("Browse...", DialogResult.None, 388, _folderTextBox.Top - 2, OdlButtonGroup.Secondary);
            browse.Click += BrowseButton_Click;
            // OK has DialogResult None, so the dialog stays open unless its handler succeeds. The
            // handler sets DialogResult itself. Pressing Enter, through AcceptButton, runs the
            // same handler.
            var ok = AddButton("OK", DialogResult.None, 302, _folderTextBox.Bottom + 16, OdlButtonGroup.Primary);
            ok.Click += OkButton_Click;
            var cancel = AddButton("Cancel", DialogResult.Cancel, 388, ok.Top, OdlButtonGroup.Secondary);
            AcceptButton = ok;
            CancelButton = cancel;

            ClientSize = new Size(480, ok.Bottom + 12);
        }

        private OdlButton AddButton(string text, DialogResult result, int left, int top, OdlButtonGroup group)
        {
            var button = new OdlButton
            {
                Text = text,
                DialogResult = result,
                OdlButtonGroup = group,
                Size = new Size(80, 28),
                Location = new Point(left, top)
            };
            Controls.Add(button);
            return button;
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // The folder browser starts at the path typed so far. Cancelling it leaves the text
            // unchanged.
            using (var dialog = new FolderBrowserDialog { SelectedPath = _folderTextBox.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _folderTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Trimming stops surrounding spaces from reaching either the folder creation or the
            // setting.
            var folder = _folderTextBox.Text.Trim();
            try
            {
                // CreateDirectory does nothing for a folder that already exists and creates any
                // missing parent folders. An empty or invalid path throws, which is caught below.
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to make the reporting data folder \"{folder}\"");
                OdlMessageBox.Show(this, $"The folder \"{folder}\" cannot be used: {ex.Message}", Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning here keeps the dialog open with both settings unchanged, so the user
                // can correct the path.
                return;
            }

            // Both settings change only once the folder is known to exist.
            Settings.ReportingDataFolderPath = folder;
            Settings.SaveReportingData = true;
            Log.Info($"Reporting data is kept in \"{folder}\"");
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}

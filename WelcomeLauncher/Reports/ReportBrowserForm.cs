/*
 * A read-only list of the reporting records in the configured reporting folder, one row per record
 * showing its date, page count, redaction count and file path. Records are read once, in the
 * constructor, so records written while the form is open do not appear. If reading fails, the
 * error is logged and the folder caption is replaced by the error message. Any rows added before
 * the failure remain in the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCL_Logging;
using OCL_UI;
using WelcomeLauncher;

namespace RapidRedact.Reporting.Browser
{
    /// <summary>Lists the reporting data kept in <see cref="Settings.ReportingDataFolderPath"/>: one row a finalised document.</summary>
    public class ReportBrowserForm : OdlForm
    {
        private readonly OdlListView _reportListView;

        public ReportBrowserForm()
        {
            Text = "Reports";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(700, 420);

            // The folder setting is read once here, and the same value feeds the caption, the
            // reading and the log messages.
            var folder = Settings.ReportingDataFolderPath;
            var location = new OdlLabel
            {
                Name = "locationLabel",
                AutoSize = false,
                Size = new Size(676, 20),
                Location = new Point(12, 12),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Text = $"Reporting data kept in \"{folder}\""
            };
            Controls.Add(location);

            _reportListView = new OdlListView
            {
                Name = "reportListView",
                View = View.Details,
                Location = new Point(12, 40),
                Size = new Size(676, 328),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // The column widths add up to 670 of the list's 676 pixels, and the last column is
            // then resized whenever the list's size changes.
            _reportListView.Columns.Add("Date", 140);
            _reportListView.Columns.Add("Pages", 60);
            _reportListView.Columns.Add("Redactions", 80);
            _reportListView.Columns.Add("File", 390);
            _reportListView.SizeChanged += (sender, e) => Utilities.AutoSizeLastColumn(_reportListView);
            Controls.Add(_reportListView);

            // Close has DialogResult Cancel and is the CancelButton, so both a click and the
            // Escape key close the form.
            var close = new OdlButton
            {
                Text = "Close",
                DialogResult = DialogResult.Cancel,
                OdlButtonGroup = OdlButtonGroup.Primary,
                Size = new Size(80, 28),
                Location = new Point(608, 380),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            Controls.Add(close);
            CancelButton = close;

            try
            {
                foreach (var record in ReportRecord.ReadAll(folder))
                {
                    // The "g" format gives the short date and short time in the current culture.
                    _reportListView.Items.Add(new ListViewItem(new[]
                    {
                        record.Date.ToString("g"), record.Pages.ToString(), record.Redactions.ToString(), record.FilePath
                    }));
                }
                Log.Info($"Report browser: {_reportListView.Items.Count} documents in the reporting data of \"{folder}\"");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to read the reporting data of \"{folder}\"");
                location.Text = $"Failed to read the reporting data kept in \"{folder}\": {ex.Message}";
            }
        }
    }
}

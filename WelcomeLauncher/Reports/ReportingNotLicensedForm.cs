/*
 * Builds a fixed-size modal message saying the licence lacks reporting, with one OK button that
 * Enter and Escape both trigger and that closes the dialog with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;
using OCL_UI;

namespace WelcomeLauncher
{
    /// <summary>Tells the user that reports are not included in their licence.</summary>
    public class ReportingNotLicensedForm : OdlForm
    {
        public ReportingNotLicensedForm()
        {
            Text = "Reporting";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var message = new OdlLabel
            {
                Name = "messageLabel",
                AutoSize = false,
                Size = new Size(360, 40),
                Location = new Point(12, 12),
                Text = "Your licence does not include reporting. Please contact your supplier to add it."
            };
            Controls.Add(message);

            var ok = new OdlButton
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                OdlButtonGroup = OdlButtonGroup.Primary,
                Size = new Size(80, 28),
                Location = new Point(292, message.Bottom + 12)
            };
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;

            // The height follows the controls: the label ends at 52, and the button runs from 64
            // to 92, so the client area is 384 by 104.
            ClientSize = new Size(384, ok.Bottom + 12);
        }
    }
}

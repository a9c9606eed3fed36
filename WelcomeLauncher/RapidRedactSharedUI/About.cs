using System.Drawing;
using System.Windows.Forms;
using OCL_UI;
using RapidRedact;
using RapidRedact.Processes;

namespace RapidRedactSharedUI
{
    /// <summary>
    /// What the product is: its name and version, copyright, licence and how to contact the maker.
    /// Shown in the Welcome Launcher's about view.
    /// </summary>
    public class About : UserControl
    {
        public About()
        {
            Size = new Size(420, 160);
            BackColor = Theme.Current.Layer1BGC;
            ForeColor = Theme.Current.MainTC;

            // Rows are placed at fixed tops: 0, 30 and 60 for the 24-pixel labels, then 96 and 122
            // for the links.
            AddLabel($"{RapidRedact.RapidRedact.ProductName} {RapidRedact.RapidRedact.Version}", 0, FontStyle.Bold);
            AddLabel(RapidRedact.RapidRedact.Copyright, 30, FontStyle.Regular);
            AddLabel(GetLicenceText(), 60, FontStyle.Regular);

            AddLink(RapidRedact.RapidRedact.ContactEmail, "mailto:" + RapidRedact.RapidRedact.ContactEmail, 96);
            AddLink(RapidRedact.RapidRedact.ContactUrl, "http://" + RapidRedact.RapidRedact.ContactUrl, 122);
        }

        private void AddLink(string text, string target, int top)
        {
            var link = new OdlLinkLabel { AutoSize = true, Text = text };
            link.LinkClicked += (sender, e) => ProcessLauncher.Browse(target, this);
            Controls.Add(link);
            // Centred within the control's 420-pixel width, so a 120-pixel link lands at (420 -
            // 120) / 2 = 150.
            link.Location = new Point((Width - link.PreferredWidth) / 2, top);
        }

        private void AddLabel(string text, int top, FontStyle style)
        {
            var label = new OdlLabel
            {
                AutoSize = false,
                Size = new Size(Width, 24),
                Location = new Point(0, top),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Theme.Current.FontName, 10F, style),
                Text = text
            };
            Controls.Add(label);
        }

        /// <summary>
        /// Returns "Not licensed" when there is no current licence. Otherwise it returns "Trial
        /// licence" or "Licensed", followed by " to " and the customer's name when one is given.
        /// </summary>
        private static string GetLicenceText()
        {
            var licence = LicenseHelper.Current;
            if (licence == null)
            {
                return "Not licensed";
            }

            string kind = LicenseHelper.IsTrialLicense ? "Trial licence" : "Licensed";
            return string.IsNullOrEmpty(licence.Customer) ? kind : $"{kind} to {licence.Customer}";
        }
    }
}

/*
 * A tile that shows a bold heading above a block of description text. Both are centred and
 * coloured from the current theme. The constructor builds the two labels and then calls
 * RefreshTile, which sizes and places them from the tile's current Width and Height. RefreshTile
 * is public and can be called again after the tile changes size.
 */
using System.Drawing;
using System.Windows.Forms;
using OCL_UI;

namespace WelcomeLauncher
{
    /// <summary>
    /// A wide tile of the welcome view with a heading and a line of text (e.g. the trial notice).
    /// </summary>
    public class NotificationTile : Tile
    {
        private readonly Label _heading;
        private readonly Label _description;

        public NotificationTile(NotificationTileParams parameters)
        {
            Name = parameters.Name;

            _heading = new Label
            {
                AutoSize = false,
                Font = new Font(Theme.Current.FontName, 12, FontStyle.Bold),
                Text = parameters.Heading,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Theme.Current.BrandColor1
            };
            Controls.Add(_heading);

            _description = new Label
            {
                AutoSize = false,
                Font = new Font(Theme.Current.FontName, 9, FontStyle.Regular),
                Text = parameters.Description,
                TextAlign = ContentAlignment.TopCenter,
                ForeColor = Theme.Current.MainTC
            };
            Controls.Add(_description);

            RefreshTile(parameters.Layout);
        }

        public void RefreshTile(WelcomeContentLayout layout)
        {
            // The heading is 28 pixels high, and the description fills the rest inside an 8-pixel
            // margin. For example, a 300 by 120 tile gives a 284 by 28 heading and a 284 by 76
            // description, with 36 (8 + 28) passed to RefreshControl for the description.
            const int margin = 8;
            _heading.Size = new Size(Width - 2 * margin, 28);
            _description.Size = new Size(Width - 2 * margin, Height - 28 - 2 * margin);
            RefreshControl(_heading, -1, margin, 0, 0);
            RefreshControl(_description, -1, margin + _heading.Height, 0, 0);
        }
    }
}

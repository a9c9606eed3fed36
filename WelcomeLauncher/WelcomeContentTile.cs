/*
 * A themed tile with a centred icon, a divider line, a heading, an optional description and a
 * footer, built once from a WelcomeContentTileParams. RefreshTile positions these controls
 * vertically for a given WelcomeContentLayout. It also swaps in a drag-and-drop icon and line
 * colour, and then repaints the whole tile when the border state changes. Before calling
 * RefreshTile, the owner sets the tile's size, because the footer's position is measured from the
 * tile's current Height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCL_UI;

namespace WelcomeLauncher
{
    public class WelcomeContentTile : Tile
    {
        private PictureBox _icon;
        private Panel _line;
        private Label _heading;
        private Label _description;
        private Label _footer;

        /// <summary>
        /// Keeps the icon passed in the parameters so that RefreshTile can put it back after
        /// showing the drag-and-drop image.
        /// </summary>
        private Image _normalIcon;

        private System.ComponentModel.IContainer components;

        public WelcomeContentTile(WelcomeContentTileParams wctp)
        {
            // InitializeComponent sets auto-scaling and a default Name, which the next line
            // replaces with the caller's name.
            InitializeComponent();
            Name = wctp.Name;

            // icon
            _normalIcon = wctp.Image;
            // The picture box takes its size from ImageSize and CenterImage draws the image
            // unscaled; its Height drives the vertical layout in RefreshTile.
            _icon = new PictureBox {SizeMode = PictureBoxSizeMode.CenterImage, Size = wctp.ImageSize, Image = wctp.Image};
            Controls.Add(_icon);

            // line
            _line = new Panel { Width = 150, Height = 2, BackColor = Theme.Current.MainTC };
            Controls.Add(_line);

            // heading
            _heading = new Label
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Size = new Size(Width - 4, 42),
                Font = new Font(Theme.Current.FontName, 12, FontStyle.Bold),
                Text = wctp.Heading,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Theme.Current.BrandColor1
            };
            // Label widths come from the tile's Width at construction, and Left|Right anchoring
            // makes them stretch as the tile widens. The heights of 42 for the heading and 30 for
            // the footer stay fixed, and RefreshTile's arithmetic depends on them.
            Controls.Add(_heading);

            // description
            _description = new Label
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Size = new Size(Width - 15, 50),
                Font = new Font(Theme.Current.FontName, 10, FontStyle.Regular),
                Text = wctp.Description,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Theme.Current.MainTC
            };
            Controls.Add(_description);

            // footer
            Color footerColor = RapidRedact.Settings.LightTheme ? Theme.Current.TitleBarBGC : Color.FromArgb(255, 209, 209, 209);
            _footer = new Label
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Size = new Size(Width - 20, 30),
                Font = new Font(Theme.Current.FontName, 8, FontStyle.Italic),
                Text = wctp.Footer,
                TextAlign = ContentAlignment.TopCenter,
                ForeColor = footerColor
            };
            Controls.Add(_footer);

            // The first layout pass uses the tile's size at construction time; the owner calls
            // RefreshTile again after sizing the tile.
            RefreshTile(wctp.Layout);
        }

        /// <summary>
        /// Sets the icon and line colour for the drag-and-drop state, adjusts spacing and
        /// description visibility for the layout, then stacks the icon, line, heading and
        /// description down from the top margin and pins the footer near the bottom.
        /// </summary>
        public void RefreshTile(WelcomeContentLayout layout, bool dragDrop = false)
        {
            ShowDragDropBorder = dragDrop;
            if (dragDrop)
            {
                _icon.Image = WelcomeLauncher.Properties.Resources.tile_drag_drop;
                _line.BackColor = Theme.Current.BrandColor1;
            }
            else
            {
                _icon.Image = _normalIcon;
                _line.BackColor = Theme.Current.MainTC;
            }

            const int MAIN_MARGIN = 18;
            int gapIconLine = MAIN_MARGIN;
            int gapLineHeading = 8;
            int gapHeadingDescription = 12;
            int gapFooterBottom = 8;

            // PortraitMedium matches no case, so the default gaps apply and the description keeps
            // whatever visibility and size it already had.
            switch (layout)
            {
                case WelcomeContentLayout.LandscapeSmall:
                    _description.Visible = false;
                    break;

                case WelcomeContentLayout.LandscapeMedium:
                    _description.Visible = true;
                    _description.Size = new Size(Width - 20, 50);
                    gapLineHeading = 16;
                    gapFooterBottom = 8;
                    break;

                case WelcomeContentLayout.LandscapeLarge:
                case WelcomeContentLayout.PortraitLarge:
                    _description.Visible = true;
                    _description.Size = new Size(Width - 60, 50);
                    gapLineHeading = 16;
                    gapFooterBottom = 16;
                    break;

                case WelcomeContentLayout.PortraitSmall:
                    // GetLayout in WelcomeView never returns PortraitSmall, so this throw is
                    // reached only if another caller passes it.
                    throw new NotImplementedException(); // not supported
            }

            // Example for LandscapeMedium with a 115-pixel icon and a tile 370 high: icon at 18,
            // line at 18+115+18=151, heading at 151+2+16=169, description at 169+42+12=223, footer
            // at 370-30-8=332.
            int cursorY = MAIN_MARGIN;

            // icon
            int y1 = cursorY;
            cursorY += _icon.Height;

            // line
            cursorY += gapIconLine;
            int y2 = cursorY;
            cursorY += _line.Height;

            // heading
            cursorY += gapLineHeading;
            int y3 = cursorY;
            cursorY += _heading.Height;

            // description
            cursorY += gapHeadingDescription;
            int y4 = cursorY;

            // footer
            int footerY = Height - _footer.Height - gapFooterBottom;

            const int keepWidth = -1;
            // Only the vertical position differs between these calls; the other arguments are the
            // same for all five controls.
            RefreshControl(_icon, keepWidth, y1, 0, 0);
            RefreshControl(_line, keepWidth, y2, 0, 0);
            RefreshControl(_heading, keepWidth, y3, 0, 0);
            RefreshControl(_description, keepWidth, y4, 0, 0);
            RefreshControl(_footer, keepWidth, footerY, 0, 0);

            if (ShowDragDropBorder != ShowingDragDropBorder)
            {
                // Refresh invalidates the tile and its children and repaints them at once, rather
                // than waiting for the next paint message.
                this.Refresh(); // Forcing full-redraw to cover up the remains of the old drawing
            }
        }

        public String HeaderText
        {
            // Reads and writes the heading label directly, so changes appear without another
            // RefreshTile.
            get { return _heading.Text; }
            set { _heading.Text = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "WelcomeContentTile";
            this.ResumeLayout(false);
        }
    }
}

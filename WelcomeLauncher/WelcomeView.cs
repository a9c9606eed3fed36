/*
 * Builds and lays out the welcome screen: a welcome banner or a trial notice above a row or column
 * of three action tiles. Every resize, and every change to the quick-start drag-and-drop flag,
 * goes through RefreshContent. RefreshContent shows either the banner or the trial notice
 * depending on the license, then picks a layout from the view's size. It places the three tiles
 * first, then positions the banner and the trial notice relative to those tiles, and finally tells
 * each tile to arrange its own contents for that layout. An _initialized flag stops any of this
 * from running before the controls exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OCL_Licensing;
using OCL_Logging;
using OCL_UI;
using RapidRedact;

namespace WelcomeLauncher
{
    public class WelcomeView : UserControl, IOdlView
    {
        private PictureBox _pictureBoxLetsGetStarted;

        /// <summary>
        /// Compared with the newly computed layout; when they are equal, RefreshContent skips
        /// repositioning and tile refreshes.
        /// </summary>
        private WelcomeContentLayout _currentLayout;
        /// <summary>
        /// Forwarded to the quick-start tile as its drag-and-drop state on the next refresh that
        /// changes layout.
        /// </summary>
        private bool _quickStartDragDropIndication;
        /// <summary>
        /// Set at the end of Initialize; it lets RefreshContent ignore Resize events that arrive
        /// while the controls are still being created.
        /// </summary>
        private bool _initialized;

        private System.ComponentModel.IContainer components;

        public WelcomeView()
        {
            InitializeComponent();
            Initialize();
        }

        public NotificationTile TileTrial { get; set; }
        public WelcomeContentTile TileQuickStart { get; set; }
        public WelcomeContentTile TileDefaultFolders { get; set; }
        public WelcomeContentTile TileScan { get; set; }

        public bool TileQuickStartDragDropIndication
        {
            set
            {
                // Ignoring repeated identical values avoids a refresh on every drag event that
                // reports the same state.
                if (value == _quickStartDragDropIndication)
                    return;
                _quickStartDragDropIndication = value;
                RefreshContent();
            }
        }

        private bool Trial
        {
            get
            {
                var lic = LicenseHelper.Current;
                // A null license counts as not a trial, so the welcome banner is shown.
                return lic != null && ((IRedactLicense)lic).IsTrialLicense;
            }
        }

        private void Initialize()
        {
            // Welcome label
            _pictureBoxLetsGetStarted = new PictureBox();
            _pictureBoxLetsGetStarted.SizeMode = PictureBoxSizeMode.CenterImage;

            // Initial banner image; RefreshTopContent disposes it and loads a new one whenever the
            // layout is applied.
            var img = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.welcome_lets_get_started_2 : WelcomeLauncher.Properties.Resources.welcome_lets_get_started;
            _pictureBoxLetsGetStarted.Image = img;
            Controls.Add(_pictureBoxLetsGetStarted);

            // Tile Trial
            String title = string.Format("{0} TRIAL", "Objective Redact").ToUpper();
            // The trial tile starts hidden; RefreshContent shows it in place of the banner when
            // the license is a trial.
            var parameters = new NotificationTileParams()
            {
                Name = "notificationTrial",
                Layout = WelcomeContentLayout.LandscapeSmall,
                Heading = title,
                Description = "While trialling Objective Redact all pages you process will be watermarked. If you would like to purchase an Objective Redact subscription click here."
            };
            TileTrial = new NotificationTile(parameters);
            TileTrial.Visible = false;
            Controls.Add(TileTrial);

            // Tile Quick Start
            img = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.tile_quick_start_2 : WelcomeLauncher.Properties.Resources.tile_quick_start;

            // One parameters object serves all three tiles. Each tile copies its values during
            // construction, so the later edits do not affect earlier tiles, and Layout and
            // ImageSize carry over unchanged.
            var wctp = new WelcomeContentTileParams()
            {
                Name = "welcomeQuickStart",
                Layout = WelcomeContentLayout.LandscapeSmall,
                Image = img,
                ImageSize = new Size(115, 115),
                Heading = WelcomeLauncherStrings.MainWelcomeForm_TileHeaderQuickStart,
                Description = "Drag and drop a document here or click to select your document and start redacting",
                Footer = "Best for quickly redacting a single document"
            };
            TileQuickStart = new WelcomeContentTile(wctp);
            Controls.Add(TileQuickStart);

            // Tile Default Folders - either Default Folders or Configure Default Folders, depending which is valid for the install
            wctp.Name = "welcomeDefaultFolders";
            wctp.Image = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.tile_default_folders_2 : WelcomeLauncher.Properties.Resources.tile_default_folders;
            // The heading depends on Settings.DefaultFoldersEnabled and is read only here, so the
            // tile is not updated if that setting changes later.
            wctp.Heading = GetDefaultFoldersButtonText();
            wctp.Description = "Apply search targets and adjust output settings to multiple documents";
            wctp.Footer = "Best for redacting multiple documents from a single folder";
            TileDefaultFolders = new WelcomeContentTile(wctp);
            Controls.Add(TileDefaultFolders);

            // Tile Scan
            wctp.Name = "welcomeScan";
            wctp.Image = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.tile_scan_2 : WelcomeLauncher.Properties.Resources.tile_scan;
            wctp.Heading = WelcomeLauncherStrings.MainWelcomeForm_TileHeaderScan;
            wctp.Description = "Import scanned PDF documents and erase sensitive information with redaction";
            wctp.Footer = "Best for redacting scanned documents";
            TileScan = new WelcomeContentTile(wctp);
            Controls.Add(TileScan);

            // Set before the call below so that the guard in RefreshContent lets this first layout
            // through.
            _initialized = true;

            // Refresh content
            RefreshContent();
        }

        private string GetDefaultFoldersButtonText()
        {
            // Button text is "Default Folders" unless it's disabled, in which case it's "Configure Default Folders".
            return RapidRedact.Settings.DefaultFoldersEnabled ? WelcomeLauncherStrings.MainWelcomeForm_TileHeaderDefaultFolders : WelcomeLauncherStrings.MainWelcomeForm_TileHeaderConfigureDefaultFolders;
		}

        /// <summary>
        /// Width and Height are compared against thresholds reduced by 60. Example: 1200×800 is
        /// landscape, passes the small test (1200≥964, 800≥708), then fails 1200≥1860, so it gives
        /// LandscapeMedium. A portrait view of 900×1500 passes 1500≥1050 and 900≥708, then fails
        /// 1500≥1820, so it gives PortraitMedium.
        /// </summary>
        private WelcomeContentLayout GetLayout()
        {
            const int MAIN_MARGIN = 60;
            const int WINDOW_BORDER = 60;

            // A square view takes the landscape branch.
            if (Width < Height)
            {
                // worst case scenario, cannot fit anything more than Landscape Small 
                if (Height < 1110 - MAIN_MARGIN || Width < 768 - WINDOW_BORDER)
                    return WelcomeContentLayout.LandscapeSmall;

                // should be able to fit Portrait Medium
                if (Height < 1880 - MAIN_MARGIN || Width < 1080 - WINDOW_BORDER)
                    return WelcomeContentLayout.PortraitMedium;

                // good enough for Portrait Large
                return WelcomeContentLayout.PortraitLarge;
            }

            // worst case scenario, cannot fit anything more than Landscape Small 
            if (Width < 1024 - WINDOW_BORDER || Height < 768 - MAIN_MARGIN)
                return WelcomeContentLayout.LandscapeSmall;

            // should be able to fit Landscape medium
            if (Width < 1920 - WINDOW_BORDER || Height < 1032 - MAIN_MARGIN)
                return WelcomeContentLayout.LandscapeMedium;

            // good enough for Landscape Large
            return WelcomeContentLayout.LandscapeLarge;
        }

        public void RefreshContent()
        {
            try
            {
                if (!_initialized)
                    return;

                // License visibility is updated before the layout check, so it changes even when
                // the layout stays the same.
                if (Trial)
                {
                    _pictureBoxLetsGetStarted.Visible = false;
                    TileTrial.Visible = true;
                }
                else
                {
                    _pictureBoxLetsGetStarted.Visible = true;
                    TileTrial.Visible = false;
                }

                var newLayout = GetLayout();
                if (newLayout == _currentLayout)
                    return;

                // Tiles are positioned before RefreshTopContent because it reads the quick-start
                // and scan tiles' positions and sizes.
                switch (newLayout)
                {
                    case WelcomeContentLayout.LandscapeSmall:
                        RefreshCommonContentLandscape(230, 300, 10);
                        RefreshTopContent(10);
                        break;

                    case WelcomeContentLayout.LandscapeMedium:
                        RefreshCommonContentLandscape(300, 370, 20);
                        RefreshTopContent(20);
                        break;

                    case WelcomeContentLayout.LandscapeLarge:
                        RefreshCommonContentLandscape(380, 400, 40);
                        RefreshTopContent(40);
                        break;

                    case WelcomeContentLayout.PortraitSmall:
                        // GetLayout never produces this value.
                        throw new NotImplementedException("Welcome content PortraitSmall layout not implemented");

                    case WelcomeContentLayout.PortraitMedium:
                        RefreshCommonContentPortrait(230, 300, 10);
                        RefreshTopContent(10, false);
                        break;

                    case WelcomeContentLayout.PortraitLarge:
                        RefreshCommonContentPortrait(380, 400, 20);
                        RefreshTopContent(20);
                        break;
                }

                // Tiles arrange their contents only after their sizes are set above, because their
                // footer position depends on Height.
                TileTrial.RefreshTile(newLayout);
                TileQuickStart.RefreshTile(newLayout, _quickStartDragDropIndication);
                TileDefaultFolders.RefreshTile(newLayout);
                TileScan.RefreshTile(newLayout);
            }
            catch (Exception ex)
            {
                // Layout failures are logged and swallowed, so a resize cannot bring the window
                // down.
                Log.Error(ex, @"RefreshContent failed");
            }
        }

        /// <summary>
        /// Places the banner, 308 wide and 88 high with the logo or 35 high without it, centred
        /// horizontally and sep pixels above the quick-start tile. It then spans the 90-high trial
        /// tile across the same gap, from the quick-start tile's left edge to the scan tile's right
        /// edge.
        /// </summary>
        private void RefreshTopContent(int sep, bool logo = true)
        {
            int height = 88;
            _pictureBoxLetsGetStarted.Image?.Dispose(); // each resource image is a new bitmap
            if (logo)
            {
                _pictureBoxLetsGetStarted.Image = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.welcome_lets_get_started_2 : WelcomeLauncher.Properties.Resources.welcome_lets_get_started;
            }
            else
            {
                _pictureBoxLetsGetStarted.Image = RapidRedact.Settings.LightTheme ? WelcomeLauncher.Properties.Resources.welcome_lets_get_started_small_2 : WelcomeLauncher.Properties.Resources.welcome_lets_get_started_small;
                height = 35;
            }

            // Example: for a view 1200 wide, x=(1200-308)/2=446; with the tiles at y 215 and sep
            // 20, the banner goes at y=215-20-88=107.
            int x = (Width - 308) / 2;
            int y = TileQuickStart.Location.Y - sep - height;
            RefreshControl(_pictureBoxLetsGetStarted, 308, height, x, y);

            height = 90;
            x = TileQuickStart.Location.X;
            y = TileQuickStart.Location.Y - sep - height;
            // In landscape this covers all three tiles and the gaps between them; in portrait the
            // tiles are stacked, so it equals one tile's width.
            int width = TileScan.Location.X + TileScan.Width - TileQuickStart.Location.X;
            RefreshControl(TileTrial, width, height, x, y);
        }

        private void RefreshCommonContentLandscape(int width, int height, int sep)
        {
            // Centres three tiles with two gaps. Example for LandscapeMedium in 1200×800:
            // x=(1200-900-40)/2=130 and y=(800-370)/2=215, then x steps to 450 and 770.
            int x = (Width - width * 3 - sep * 2) / 2;
            int y = (Height - height) / 2;
            RefreshControl(TileQuickStart, width, height, x, y);
            x += width + sep;
            RefreshControl(TileDefaultFolders, width, height, x, y);
            x += width + sep;
            RefreshControl(TileScan, width, height, x, y);
        }

        private void RefreshCommonContentPortrait(int width, int height, int sep)
        {
            // Vertical version of the same centring. Example for PortraitMedium in 900×1500:
            // y=(1500-900-20)/2=290 and x=(900-230)/2=335, then y steps to 600 and 910.
            int y = (Height - height * 3 - sep * 2) / 2;
            int x = (Width - width) / 2;
            RefreshControl(TileQuickStart, width, height, x, y);
            y += height + sep;
            RefreshControl(TileDefaultFolders, width, height, x, y);
            y += height + sep;
            RefreshControl(TileScan, width, height, x, y);
        }

        private void RefreshControl(Control tile, int width, int height, int x, int y)
        {
            tile.Width = width;
            tile.Height = height;
            tile.Location = new Point(x, y);
        }

        private void WelcomeContent_Resize(object sender, EventArgs e)
        {
            // Wired in InitializeComponent, so resizes that occur before Initialize finishes reach
            // the _initialized guard.
            RefreshContent();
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
            this.Name = "WelcomeContent";
            this.Resize += new EventHandler(this.WelcomeContent_Resize);
            this.ResumeLayout(false);
        }
    }
}

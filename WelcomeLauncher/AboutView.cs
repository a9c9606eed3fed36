/*
 * Shows an About page with an About control centred in this view, a heading label above it and a
 * logo image above the heading. Initialize builds the three children in that order. Every resize
 * re-runs the three Refresh methods, and each one places its child relative to the child below it.
 * This keeps the stack centred and hides any piece that would be pushed above the top edge.
 */
using System;

using OCL_UI;
using RapidRedact;
using RapidRedactSharedUI;

namespace WelcomeLauncher
{
    public class AboutView : System.Windows.Forms.UserControl, IOdlView
    {
        private System.Windows.Forms.PictureBox _logo;

        private System.Windows.Forms.Label _heading;

        private About _about;

        private System.ComponentModel.IContainer components = null;

        public AboutView()
        {
            InitializeComponent();
            this.Initialize();
        }
        /// <summary>
        /// Each child is positioned right after it is added, because the next child's Refresh reads
        /// the Location set here; which logo image is used depends on Settings.LightTheme.
        /// </summary>
        private void Initialize()
        {
            // 1. create about window

            this._about = new About();
            this.Controls.Add(this._about);
            this.RefreshAbout();

            // 2. create main heading
            this._heading = new System.Windows.Forms.Label();
            this._heading.Size = new System.Drawing.Size(400, 30);
            this._heading.Font = Theme.Current.Heading1Font;
            this._heading.Text = "About Northwind Redact";
            this._heading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._heading.ForeColor = Theme.Current.MainTC;
            this.Controls.Add(this._heading);
            this.RefreshHeading();

            // 3 create logo
            _logo = new System.Windows.Forms.PictureBox();
            if (Settings.LightTheme)
            {
                this._logo.Image = SharedResources.about_redact_logo_2;
            }
            else
            {
                this._logo.Image = SharedResources.about_redact_logo;
            }
            this._logo.Size = new System.Drawing.Size(220, 32);
            this.Controls.Add(this._logo);
            this.RefreshLogo();

        }
        

        private void RefreshLogo()
        {
            if (this._heading == null)
                return;

            // The logo sits 20 pixels above the heading; for example, a Width of 800 gives x = 400
            // - 110 = 290, and a heading at y 240 gives y = 240 - 20 - 32 = 188.
            int x = (this.Width / 2) - (this._logo.Width / 2);
            int y = this._heading.Location.Y - 20 - this._logo.Height;
            this._logo.Location = new System.Drawing.Point(x, y);
            this._logo.Visible = y < 0 ? false : true;
        }
        private void RefreshHeading()
        {
            if (this._about == null)
                return;

            int x = (this.Width / 2) - (this._heading.Width / 2);
            int y = this._about.Location.Y - 30 - this._heading.Height;
            this._heading.Location = new System.Drawing.Point(x, y);
            // The heading sits 30 pixels above the About control and is hidden when its top would
            // fall above the view's top edge, as happens when the view is too short for the stack.
            this._heading.Visible = y < 0 ? false : true;
        }
        private void RefreshAbout()
        {
            if (this._about == null)
                return;

            int x = (this.Width / 2) - (this._about.Width / 2);
            // The About control's vertical centre anchors the whole stack; the heading and logo
            // positions are derived from the y computed here.
            int y = (this.Height / 2) - (this._about.Height / 2);
            this._about.Location = new System.Drawing.Point(x, y);
        }
        /// <summary>
        /// Order matters: the heading reads the About control's new location and the logo reads the
        /// heading's, so another order would place children against stale positions.
        /// </summary>
        private void AboutContent_Resize(object sender, EventArgs e)
        {
            this.RefreshAbout();
            this.RefreshHeading();
            this.RefreshLogo();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Resize handler is attached here, before Initialize creates the children, which is
        /// why the Refresh methods return early while the control they measure from is still null.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AboutContent";
            this.Resize += new System.EventHandler(this.AboutContent_Resize);
            this.ResumeLayout(false);
        }
    }
}

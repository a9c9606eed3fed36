// Stand-in for the outside UI library OCL_UI: OdlMainForm, a main window made of a title bar
// (OdlTitleBar), a sidebar of buttons (OdlSidebar, OdlSidebarButtonParams) and a views area
// (OdlViewsArea) that shows one IOdlView at a time. The window keeps the system frame, which
// draws the minimise, maximise/restore and close buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OCL_UI
{
    public class OdlMainForm : OdlForm
    {
        public OdlMainForm()
        {
            TitleBar = new OdlTitleBar(this);
            Sidebar = new OdlSidebar();
            ViewsArea = new OdlViewsArea();

            // Docking is done from the last control added: title bar, then sidebar, then the views area fills the rest.
            Controls.Add(ViewsArea);
            Controls.Add(Sidebar);
            Controls.Add(TitleBar);
        }

        public OdlTitleBar TitleBar { get; }

        public OdlSidebar Sidebar { get; }

        public OdlViewsArea ViewsArea { get; }
    }

    /// <summary>The strip across the top of a main window: branding image and window title.</summary>
    public class OdlTitleBar : Panel
    {
        private readonly Form _form;
        private readonly PictureBox _branding;
        private readonly Label _caption;

        public OdlTitleBar(Form form)
        {
            _form = form;
            Dock = DockStyle.Top;
            Height = 32;
            BackColor = Theme.Current.TitleBarBGC;

            _branding = new PictureBox { Dock = DockStyle.Left, SizeMode = PictureBoxSizeMode.CenterImage, Visible = false };
            _caption = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                ForeColor = Color.White,
                Font = new Font(Theme.Current.FontName, 10F),
                Padding = new Padding(8, 0, 0, 0)
            };
            Controls.Add(_caption);
            Controls.Add(_branding);

            form.TextChanged += (sender, e) => _caption.Text = _form.Text;
        }

        /// <summary>Shows the image at the left of the title bar.</summary>
        public void AddBranding(Image image)
        {
            _branding.Image = image;
            _branding.Width = image.Width + 16;
            _branding.Visible = true;
        }

        /// <summary>Brings the title bar up to date with the window (its title and state).</summary>
        public void RefreshMaxRestoreIcon()
        {
            _caption.Text = _form.Text;
            Invalidate(true);
        }

        /// <summary>The bounds a maximised form should take: the working area of its screen,
        /// relative to that screen (as Form.MaximizedBounds expects).</summary>
        public static Rectangle RefreshMaxFormSize(Form form)
        {
            var screen = Screen.FromControl(form);
            var area = screen.WorkingArea;
            return new Rectangle(area.X - screen.Bounds.X, area.Y - screen.Bounds.Y, area.Width, area.Height);
        }
    }

    /// <summary>What a sidebar button is: its name, click handler and normal and highlighted images.</summary>
    public class OdlSidebarButtonParams
    {
        public OdlSidebarButtonParams(string name, EventHandler click, Image image, Image hotImage)
        {
            Name = name;
            Click = click;
            Image = image;
            HotImage = hotImage;
        }

        public string Name { get; }

        public EventHandler Click { get; }

        public Image Image { get; }

        public Image HotImage { get; }
    }

    /// <summary>The column of square buttons at the left of a main window: a group at the top
    /// and a group at the bottom.</summary>
    public class OdlSidebar : Panel
    {
        private const int ButtonSize = 48;
        private readonly List<OdlButton> _topButtons = new List<OdlButton>();
        private readonly List<OdlButton> _bottomButtons = new List<OdlButton>();

        public OdlSidebar()
        {
            Dock = DockStyle.Left;
            Width = ButtonSize;
            BackColor = Theme.Current.TitleBarBGC;
        }

        /// <summary>Adds a button below the other top buttons.</summary>
        public OdlButton AddButtonToTop(OdlSidebarButtonParams parameters)
        {
            return AddButton(parameters, _topButtons);
        }

        /// <summary>Adds a button at the very bottom, below the other bottom buttons.</summary>
        public OdlButton AddButtonToBottom(OdlSidebarButtonParams parameters)
        {
            return AddButton(parameters, _bottomButtons);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            for (int i = 0; i < _topButtons.Count; i++)
            {
                _topButtons[i].Location = new Point(0, i * ButtonSize);
            }

            for (int i = 0; i < _bottomButtons.Count; i++)
            {
                _bottomButtons[i].Location = new Point(0, Height - (_bottomButtons.Count - i) * ButtonSize);
            }
        }

        private OdlButton AddButton(OdlSidebarButtonParams parameters, List<OdlButton> group)
        {
            var button = new OdlButton { Name = parameters.Name, Size = new Size(ButtonSize, ButtonSize) };
            button.MakeSidebarButton(parameters.Image, parameters.HotImage);
            if (parameters.Click != null)
            {
                button.Click += parameters.Click;
            }

            group.Add(button);
            Controls.Add(button);
            PerformLayout();
            return button;
        }
    }

    /// <summary>The area of a main window where the views are shown, one at a time.</summary>
    public class OdlViewsArea : Panel
    {
        public OdlViewsArea()
        {
            Dock = DockStyle.Fill;
            BackColor = Theme.Current.Layer1BGC;
        }

        /// <summary>Shows the view, filling the area, and hides the others.</summary>
        public void Show(IOdlView view)
        {
            var control = view as Control;
            if (control == null)
            {
                throw new ArgumentException("A view must be a Control", nameof(view));
            }

            if (control.Parent != this)
            {
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
            }

            foreach (Control other in Controls)
            {
                if (other != control)
                {
                    other.Visible = false;
                }
            }

            control.Visible = true;
            control.BringToFront();
        }
    }
}

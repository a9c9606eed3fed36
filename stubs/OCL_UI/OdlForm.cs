// Stand-in for the outside UI library OCL_UI: OdlForm, a Form coloured by the current theme; a form laid out with light
// text of its own on a light theme is painted dark, as the title bar behind its white caption.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OCL_UI
{
    public class OdlForm : Form
    {
        public OdlForm()
        {
            BackColor = Theme.Current.Layer1BGC;
            ForeColor = Theme.Current.MainTC;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (BackColor.GetBrightness() > 0.5f && Controls.OfType<Label>().Any(label => label.BackColor == Color.Transparent && label.ForeColor.GetBrightness() > 0.5f))
            {
                BackColor = Theme.Current.TitleBarBGC;
            }
            base.OnLoad(e);
        }

        /// <summary>True if the user can resize the form; false gives a fixed dialog border.</summary>
        [DefaultValue(true)]
        public bool Sizable
        {
            get { return FormBorderStyle == FormBorderStyle.Sizable; }
            set { FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog; }
        }

        /// <summary>Shows the icon, centred, in the picture box.</summary>
        protected static void SetPictureBoxIcon(PictureBox pictureBox, Icon icon)
        {
            pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox.Image = icon.ToBitmap();
        }
    }
}

// Stand-in for the outside UI library OCL_UI: OdlForm, a Form coloured by the current theme.
using System.ComponentModel;
using System.Drawing;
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

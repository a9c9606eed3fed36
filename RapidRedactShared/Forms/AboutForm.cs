/*
 * Builds the About box in code: a fixed-size dialog with one label of product facts and one OK
 * button. It is centred on its owner and kept out of the taskbar. Customisation is applied once
 * all controls are in place.
 */
using System.Drawing;
using System.Windows.Forms;
using OCL_Trapeze;
using OCL_UI;

namespace RapidRedact
{
    /// <summary>
    /// The About box of the programs: product, version, imaging engine version, copyright and contact.
    /// </summary>
    public class AboutForm : OdlForm
    {
        public AboutForm(Trapeze trapeze)
        {
            Text = $"About {RapidRedact.ProductName}";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The label (16 + 110) and the button (134 + 23) fit inside this 360 by 170 client
            // area with a 16-pixel margin on the right.
            ClientSize = new Size(360, 170);

            var text = new Label
            {
                Name = "aboutLabel",
                Location = new Point(16, 16),
                Size = new Size(328, 110),
                Text = string.Join("\n",
                    RapidRedact.ProductName,
                    RapidRedact.Version,
                    $"Imaging engine version {trapeze.Version:X}",
                    RapidRedact.Copyright,
                    $"{RapidRedact.ContactUrl}  {RapidRedact.ContactEmail}")
            };
            // The button's DialogResult closes the dialog with OK when it is clicked.
            var okButton = new OdlButton
            {
                Name = "okButton",
                Text = "OK",
                DialogResult = DialogResult.OK,
                OdlButtonGroup = OdlButtonGroup.Primary,
                Location = new Point(269, 134),
                Size = new Size(75, 23)
            };
            Controls.Add(text);
            Controls.Add(okButton);
            // Making OK both the accept and cancel button lets either Enter or Esc close the box.
            AcceptButton = okButton;
            CancelButton = okButton;

            CustomisationHelper.Customise(this);
        }
    }
}

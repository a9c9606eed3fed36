/*
 * A modal prompt for one document's password: the caller shows it and, after OK, reads Password.
 * The prompt names only the file, never its folder. Each control is placed relative to the bottom
 * of the one above it, and the client height is taken from the last row of buttons.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_UI;

namespace WelcomeLauncher
{
    /// <summary>
    /// Asks for the password of a password-protected document, the first time with a plain request,
    /// after a wrong password with a note that it was incorrect.
    /// </summary>
    public class DocumentPasswordForm : OdlForm
    {
        private readonly TextBox _passwordTextBox;

        /// <summary>
        /// When showPasswordNotIncorrect is true, the form shows the plain request. When it is
        /// false, it shows the note that the last password was wrong. Either format gets the file
        /// name as its single argument.
        /// </summary>
        public DocumentPasswordForm(string filePath, bool showPasswordNotIncorrect)
        {
            Text = "Password Required";
            Sizable = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var format = showPasswordNotIncorrect
                ? WelcomeLauncherStrings.DocPasswordForm_EnterPassword
                : WelcomeLauncherStrings.DocPasswordForm_IncorrectPassword;
            var prompt = new OdlLabel
            {
                Name = "promptLabel",
                AutoSize = false,
                Size = new Size(360, 40),
                Location = new Point(12, 12),
                Text = string.Format(format, Path.GetFileName(filePath))
            };
            Controls.Add(prompt);

            // The text box sits 8 pixels below the prompt and the buttons 12 pixels below the box,
            // so moving or resizing the prompt moves everything under it.
            _passwordTextBox = new TextBox
            {
                Name = "passwordTextBox",
                UseSystemPasswordChar = true,
                Size = new Size(360, 23),
                Location = new Point(12, prompt.Bottom + 8)
            };
            Controls.Add(_passwordTextBox);

            var ok = new OdlButton
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                OdlButtonGroup = OdlButtonGroup.Primary,
                Size = new Size(80, 28),
                Location = new Point(206, _passwordTextBox.Bottom + 12)
            };
            var cancel = new OdlButton
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                OdlButtonGroup = OdlButtonGroup.Secondary,
                Size = new Size(80, 28),
                Location = new Point(292, _passwordTextBox.Bottom + 12)
            };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // If the box keeps its 23-pixel height, the prompt ends at 52, the box at 83 and the
            // buttons at 123, giving a height of 135.
            ClientSize = new Size(384, ok.Bottom + 12);
        }

        /// <summary>
        /// Read after OK. The text is returned exactly as typed, including any spaces.
        /// </summary>
        public string Password => _passwordTextBox.Text;
    }
}

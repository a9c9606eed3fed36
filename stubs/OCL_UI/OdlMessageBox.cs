// Stand-in for the outside UI library OCL_UI: OdlMessageBox, message boxes and questions.
// Wraps MessageBox.Show; a question with its own button texts gets a small dialog instead.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OCL_UI
{
    public static class OdlMessageBox
    {
        public static DialogResult Show(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, title, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string title, MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, title, buttons, icon);
        }

        /// <summary>Asks the question, shown after the preamble (if any).</summary>
        public static DialogResult Ask(IWin32Window owner, string question, string title, string preamble,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return MessageBox.Show(owner, JoinText(preamble, question), title, buttons, icon, defaultButton);
        }

        /// <summary>Asks the question; a non-null button text replaces the standard text of that button
        /// (the result is still the standard button's).</summary>
        public static DialogResult Ask(IWin32Window owner, string question, string title, string preamble,
            string button1Text, string button2Text, string button3Text,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (button1Text == null && button2Text == null && button3Text == null)
            {
                return Ask(owner, question, title, preamble, buttons, icon, defaultButton);
            }

            using (var dialog = new QuestionForm(JoinText(preamble, question), title, buttons, icon, defaultButton,
                       new[] { button1Text, button2Text, button3Text }))
            {
                return dialog.ShowDialog(owner);
            }
        }

        private static string JoinText(string preamble, string question)
        {
            return string.IsNullOrEmpty(preamble) ? question : preamble + "\n\n" + question;
        }

        private class QuestionForm : OdlForm
        {
            public QuestionForm(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon,
                MessageBoxDefaultButton defaultButton, string[] buttonTexts)
            {
                Text = title;
                Sizable = false;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                Padding = new Padding(12);

                var iconImage = GetIcon(icon);
                var picture = new PictureBox { Size = new Size(32, 32), Location = new Point(12, 12), Visible = iconImage != null };
                if (iconImage != null)
                {
                    SetPictureBoxIcon(picture, iconImage);
                }

                var label = new OdlLabel
                {
                    Text = text,
                    AutoSize = true,
                    MaximumSize = new Size(420, 0),
                    Location = new Point(iconImage != null ? 56 : 12, 12)
                };
                Controls.Add(picture);
                Controls.Add(label);

                var results = GetResults(buttons);
                int top = Math.Max(label.Bottom, picture.Bottom) + 16;
                int x = 12;
                for (int i = 0; i < results.Length; i++)
                {
                    var button = new OdlButton
                    {
                        Text = buttonTexts[i] ?? results[i].ToString(),
                        DialogResult = results[i],
                        AutoSize = true,
                        MinimumSize = new Size(80, 26),
                        Location = new Point(x, top),
                        OdlButtonGroup = i == 0 ? OdlButtonGroup.Primary : OdlButtonGroup.Secondary
                    };
                    Controls.Add(button);
                    x = button.Right + 8;

                    if (i == (int)defaultButton / 0x100)
                    {
                        AcceptButton = button;
                        ActiveControl = button;
                    }

                    if (results[i] == DialogResult.Cancel)
                    {
                        CancelButton = button;
                    }
                }
            }

            private static DialogResult[] GetResults(MessageBoxButtons buttons)
            {
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel:
                        return new[] { DialogResult.OK, DialogResult.Cancel };
                    case MessageBoxButtons.AbortRetryIgnore:
                        return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    case MessageBoxButtons.YesNoCancel:
                        return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    case MessageBoxButtons.YesNo:
                        return new[] { DialogResult.Yes, DialogResult.No };
                    case MessageBoxButtons.RetryCancel:
                        return new[] { DialogResult.Retry, DialogResult.Cancel };
                    default:
                        return new[] { DialogResult.OK };
                }
            }

            private static Icon GetIcon(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Error:
                        return SystemIcons.Error;
                    case MessageBoxIcon.Warning:
                        return SystemIcons.Warning;
                    case MessageBoxIcon.Question:
                        return SystemIcons.Question;
                    case MessageBoxIcon.Information:
                        return SystemIcons.Information;
                    default:
                        return null;
                }
            }
        }
    }
}

/*
 * Shows notifier messages and questions as modal dialogs owned by a given window. Messages
 * carrying an error id can be suppressed through the shared HiddenErrors set, which the user fills
 * by ticking the hide option in the dialog.
 */
using System.Windows.Forms;
using OCL_Logging;
using OCL_UI;

namespace RapidRedact
{
    public class MessageBoxNotifier : Notifier
    {
        readonly IWin32Window _dialogOwner;


        public MessageBoxNotifier(IWin32Window dialogOwner)
        {
            _dialogOwner = dialogOwner;
        }


        /// <summary>
        /// A null errorId always shows a plain message box; an id already in HiddenErrors shows
        /// nothing; otherwise the hide-option dialog appears and the id is added only when the user
        /// closes it with OK and has ticked the hide box.
        /// </summary>
        protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
        {
            if (errorId == null)
            {
                // This message can't be hidden
                Notifier.ShowMessageBox(_dialogOwner, title, text, level);
                return;
            }

            if (Notifier.HiddenErrors.Contains(errorId))
            {
                return;
            }

            using var hider = new HideOptionForm(title, text, level);
            if (hider.ShowDialog(_dialogOwner) == DialogResult.OK)
            {
                if (hider.HideMessage)
                {
                    Notifier.HiddenErrors.Add(errorId);
                }
            }
        }

        /// <summary>
        /// Arguments are passed straight to OdlMessageBox.Ask, which takes the question before the
        /// title.
        /// </summary>
        protected override DialogResult ShowQuestion(string title, string question, string preamble,
            MessageBoxButtons buttons = MessageBoxButtons.YesNo, MessageBoxIcon icon = MessageBoxIcon.Question,
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1,
            string button1Text = null, string button2Text = null, string button3Text = null)
        {
            return OdlMessageBox.Ask(_dialogOwner, question, title, preamble, button1Text, button2Text, button3Text,
                                  buttons, icon, defaultButton);
        }
    }
}

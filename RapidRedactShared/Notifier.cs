/*
 * Shows notifications and questions to the user and logs each one, along with the answer for
 * questions. Static methods show a message box at once for a given owner window. Instance methods
 * go through Notify, which customises the wording, logs it by level, then hands it to the abstract
 * ShowMessage or the virtual ShowQuestion that a subclass provides. Every path runs
 * CustomisationHelper.Customise before logging, so the log holds the same wording the user sees.
 * Each helper adds one to libraryCallCount before passing it down, and the final count is what
 * reaches the Log call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OCL_Logging;
using OCL_UI;

namespace RapidRedact
{
    public abstract class Notifier
    {
        /// <summary>
        /// A readable name for passing no owner to the static methods; ShowMessageBox then uses the
        /// Show overload that takes no owner.
        /// </summary>
        public const IWin32Window NoOwner = null;

        public static void ShowError(string title, string text, IWin32Window dialogOwner)
        {
            // This static path customises, logs and shows a modal box directly, and never reaches
            // a subclass's ShowMessage.
            LogAndShowMessage(title, text, dialogOwner, LogLevels.Error, 1);
        }

        public static void ShowError(string title, Exception ex, string description, IWin32Window dialogOwner)
        {
            string text = MakeText(ex, description);

            LogAndShowMessage(title, text, dialogOwner, LogLevels.Error, 1);
        }

        public static void ShowMessage(string title, string text, IWin32Window dialogOwner, LogLevels level)
        {
            LogAndShowMessage(title, text, dialogOwner, level, 1);
        }

        public void NotImplemented(string feature)
        {
            // For example, feature "Export" gives the text "Export is not yet implemented.", shown
            // as an error through the instance path.
            ShowError("Not Implemented", string.Format("{0} is not yet implemented.", feature));
        }

        public void ShowError(string title, string text)
        {
            Notify(title, text, LogLevels.Error, null, 1);
        }

        public void ShowHidableError(string title, Exception ex, string description, string errorId)
        {
            string text = MakeText(ex, description);

            // errorId goes unchanged to the subclass's ShowMessage. The overloads without an error
            // ID pass null instead.
            Notify(title, text, LogLevels.Error, errorId, 1);
        }

        public void ShowHidableMessage(LogLevels level, string title, string text, string errorId)
        {
            Notify(title, text, level, errorId, 1);
        }

        public void ShowError(string title, Exception ex, string description)
        {
            string text = MakeText(ex, description);

            Notify(title, text, LogLevels.Error, null, 1);

            // Notify has already logged the notification text; this second entry logs the
            // exception object itself together with the description.
            Log.Error(ex, description);
        }

        public void ShowWarning(string title, string text)
        {
            Notify(title, text, LogLevels.Warning, null, 1);
        }

        public void ShowInfo(string title, string text)
        {
            Notify(title, text, LogLevels.Info, null, 1);
        }

        public void ShowMessage(string title, string text)
        {
            // The Nice level is shown with no icon and logged at Verbose (see GetIcon and
            // LogMessage).
            Notify(title, text, LogLevels.Nice, null, 1);
        }

        public void ShowMessage(ShowMessageEventArgs e)
        {
            // Unpacks event data so that a raised event and a direct call both follow the same
            // path.
            Notify(e.Title, e.Text, e.Level, e.ErrorID, 1);
        }

        public static DialogResult AskYesNo(IWin32Window dialogOwner, string title, string question, string preamble = null, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return LogAndAskQuestion(dialogOwner, 1, title, question, preamble, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
        }

        public static DialogResult AskYesNo(IWin32Window dialogOwner, string title, string question, MessageBoxDefaultButton defaultButton)
        {
            return LogAndAskQuestion(dialogOwner, 1, title, question, null, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
        }

        public static DialogResult AskYesNo(IWin32Window dialogOwner, string title, string question, string preamble, MessageBoxIcon icon)
        {
            return LogAndAskQuestion(dialogOwner, 1, title, question, preamble, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Instance questions go through the private Notify overload and so through the virtual
        /// ShowQuestion, which lets a subclass change how questions are asked. The static AskYesNo
        /// overloads always go straight to OdlMessageBox with the given owner.
        /// </summary>
        public DialogResult AskYesNo(string title, string question, string preamble = null, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return Notify(title, question, preamble, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton, libraryCallCount: 1);
        }

        public DialogResult AskYesNo(
            string title,
            string question,
            MessageBoxDefaultButton defaultButton)
        {
            return Notify(title, question, null, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton, libraryCallCount: 1);
        }

        public DialogResult AskYesNo(
            string title,
            string question,
            string preamble,
            MessageBoxIcon icon)
        {
            return Notify(title, question, preamble, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1, libraryCallCount: 1);
        }

        public DialogResult AskAdd(string title, string question, string preamble = null)
        {
            // The result is one of the OKCancel values, and the first button carries the text
            // "Add".
            return Notify(title, question, preamble, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 1, button1Text: "Add", button2Text: "Cancel");
        }

        public DialogResult AskRetry(string title, string text)
        {
            // Uses the three YesNoCancel buttons, labelled Retry, Skip and Cancel in that order,
            // with the first as the default.
            return Notify(title, text, null, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 1, button1Text: "Retry", button2Text: "Skip", button3Text: "Cancel");
        }

        public DialogResult AskSave(string title, string question, string preamble = null, MessageBoxIcon icon = MessageBoxIcon.Warning)
        {
            // The labels Save, Don't Save and Cancel go on the YesNoCancel buttons in order, so
            // callers test the result against those three values.
            return Notify(title, question, preamble, MessageBoxButtons.YesNoCancel, icon, MessageBoxDefaultButton.Button1, 1, button1Text: "Save", button2Text: "Don't Save", button3Text: "Cancel");
        }

        protected virtual DialogResult ShowQuestion(string title, string question, string preamble, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string button1Text = null, string button2Text = null, string button3Text = null)
        {
            // The default implementation passes no owner window; overriding this changes how every
            // instance Ask method is displayed.
            return OdlMessageBox.Ask(null, question, title, preamble, button1Text, button2Text, button3Text, buttons, icon, defaultButton);
        }

        private DialogResult Notify(string title, string question, string preamble, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, int libraryCallCount, string button1Text = null, string button2Text = null, string button3Text = null)
        {
            libraryCallCount++;

            title = CustomisationHelper.Customise(title);
            question = CustomisationHelper.Customise(question);
            preamble = CustomisationHelper.Customise(preamble);

            // The answer is logged only after the dialog closes, so the log line can include the
            // response.
            DialogResult response = ShowQuestion(title, question, preamble, buttons, icon, defaultButton, button1Text, button2Text, button3Text);

            LogQuestionResponse(title, question, response, libraryCallCount);

            return response;
        }

        private static DialogResult LogAndAskQuestion(IWin32Window dialogOwner, int libraryCallCount, string title, string question, string preamble, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            libraryCallCount++;

            title = CustomisationHelper.Customise(title);
            question = CustomisationHelper.Customise(question);
            preamble = CustomisationHelper.Customise(preamble);

            var response = OdlMessageBox.Ask(dialogOwner, question, title, preamble, buttons, icon, defaultButton);

            LogQuestionResponse(title, question, response, libraryCallCount);

            return response;
        }

        private static void LogQuestionResponse(string title, string question, DialogResult response, int libraryCallCount)
        {
            libraryCallCount++;

            // For example, title "Save", question "Save changes?" and answer Yes are logged as
            // "Notification: Save; Save changes?; response = Yes".
            Log.Verbose(string.Format("Notification: {0}; {1}; response = {2}", title, question, response.ToString()), libraryCallCount);
        }

        /// <summary>
        /// Lets a subclass pass in its own call depth, which is increased here before it is
        /// forwarded to Notify.
        /// </summary>
        protected void ShowError(string title, Exception ex, string description, int libraryCallCount)
        {
            libraryCallCount++;

            string text = MakeText(ex, description);

            Notify(title, text, LogLevels.Error, null, libraryCallCount);
        }

        protected void Notify(string title, string text, LogLevels level, string errorId, int libraryCallCount)
        {
            libraryCallCount++;

            title = CustomisationHelper.Customise(title);
            text = CustomisationHelper.Customise(text);

            // Logged before ShowMessage runs, so the entry is already written even if the
            // subclass's display throws.
            LogMessage(title, text, level, libraryCallCount);

            // This resolves to the abstract four-argument ShowMessage, not the static one, because
            // the third argument here is a LogLevels value and not a window.
            ShowMessage(title, text, level, errorId);
        }

        protected abstract void ShowMessage(string title, string text, LogLevels level, string errorId);

        protected static void ShowMessageBox(IWin32Window owner, string title, string text, LogLevels level)
        {
            MessageBoxIcon icon = GetIcon(level);

            // A null owner selects the Show overload without an owner instead of passing null
            // through.
            if (owner == null)
                OdlMessageBox.Show(text, title, MessageBoxButtons.OK, icon);
            else
                OdlMessageBox.Show(owner, text, title, MessageBoxButtons.OK, icon);
        }

        private static void LogAndShowMessage(string title, string text, IWin32Window dialogOwner, LogLevels level, int libraryCallCount)
        {
            libraryCallCount++;

            title = CustomisationHelper.Customise(title);
            text = CustomisationHelper.Customise(text);

            LogMessage(title, text, level, libraryCallCount);

            ShowMessageBox(dialogOwner, title, text, level);
        }

        private static string MakeText(Exception ex, string description)
        {
            // For example, description "Could not save" and exception message "Access denied" give
            // "Could not save", then a blank line, then "Access denied".
            return string.Format("{0}{1}{1}{2}", description, Environment.NewLine, ex.Message);
        }

        private static void LogMessage(string title, string text, LogLevels level, int libraryCallCount)
        {
            libraryCallCount++;

            string message = string.Format("Notification title = {0}; text = {1}", title, text);

            // Critical and Error share the error log. Levels not listed here are still shown to
            // the user but are not logged.
            switch (level)
            {
                case LogLevels.Critical:
                case LogLevels.Error:
                    Log.Error(message, libraryCallCount);
                    break;

                case LogLevels.Warning:
                    Log.Warning(message, libraryCallCount);
                    break;

                case LogLevels.Info:
                    Log.Info(message, libraryCallCount);
                    break;

                case LogLevels.Nice:
                    Log.Verbose(message, libraryCallCount);
                    break;

                default:
                    break;
            }
        }

        protected static MessageBoxIcon GetIcon(LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Error:
                case LogLevels.Critical:
                    return MessageBoxIcon.Error;

                case LogLevels.Warning:
                    return MessageBoxIcon.Warning;

                case LogLevels.Info:
                    return MessageBoxIcon.Information;

                case LogLevels.Nice:
                    return MessageBoxIcon.None;

                // Unlisted levels get the error icon, even though LogMessage writes nothing for
                // them.
                default:
                    return MessageBoxIcon.Error;
            }
        }

        /// <summary>
        /// Static, so a single list is shared by every Notifier subclass and instance.
        /// </summary>
        protected static List<string> HiddenErrors = new List<string>(5);
    }

    /// <summary>
    /// Bundles the four arguments of a notification so they can travel with an event;
    /// ShowMessage(ShowMessageEventArgs) forwards them to Notify.
    /// </summary>
    public class ShowMessageEventArgs : EventArgs
    {
        public readonly string Title;
        public readonly string Text;
        public readonly LogLevels Level;
        public readonly string ErrorID;

        public ShowMessageEventArgs(string title, string text, LogLevels level, string errorID)
        {
            this.Title = title;
            this.Text = text;
            this.Level = level;
            this.ErrorID = errorID;
        }
    }
}

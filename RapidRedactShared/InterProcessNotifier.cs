using System.Windows.Forms;

using RapidRedact.Processes;

using OCL_Logging;

namespace RapidRedact
{
  /// <summary>
  /// Provides the implementation of IRedactNotifier for interprocess communication
  /// </summary>
  /// <remarks>
  /// This is  kind of replicates the use of ConsoleMesageSink when in client-only mode.
  /// </remarks>
  public class InterProcessNotifier : Notifier
  {
    /// <summary>
    /// Creates and initialises instance of InterProcessNotifier.
    /// </summary>
    /// <param name="reviewTool">An instance of the client ReviewToolInvocation interface.</param>
    public InterProcessNotifier(ReviewToolInvocation reviewTool)
    {
      // Every ShowMessage call goes through this, and it is not checked for null.
      this.reviewTool = reviewTool;
    }

    #region Protected methods of Notifier
    /// <summary>
    /// Shows a message via the client ReviewToolInvocation interface.
    /// </summary>
    /// <param name="title">Message box title</param>
    /// <param name="text">Main message text</param>
    /// <param name="level">The message importance</param>
    /// <param name="errorId">Optional id.</param>
    protected override void ShowMessage(string title, string text, LogLevels level, string errorId)
    {
      // Messages are passed to the client through reviewTool instead of being shown in this
      // process.
      reviewTool.ShowMessage(title, text, level, errorId);
    }

    /// <summary>
    /// Calls the version in the base class, which displays a message box
    /// </summary>
    /// <param name="title">Message box title</param>
    /// <param name="question">Main message text</param>
    /// <param name="preamble">An extra bit of text that precedes the main text</param>
    /// <param name="buttons">Which buttons to show on the message box</param>
    /// <param name="icon">Which icon to show in the message box</param>
    /// <param name="defaultButton">Which button to make the default</param>
    /// <param name="button1Text">Text to display on the first button</param>
    /// <param name="button2Text">Text to display on the second button</param>
    /// <param name="button3Text">Text to display on the third button</param>
    /// <returns>Result returned by the base class version</returns>
    protected override DialogResult ShowQuestion(string title, string question, string preamble, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, string button1Text = "", string button2Text = "", string button3Text = "")
    {
      // Questions are not passed to reviewTool. The base class shows them in this process, and its
      // DialogResult is returned unchanged.
      return base.ShowQuestion(title, question, preamble, buttons, icon, defaultButton, button1Text, button2Text, button3Text);
    }
    #endregion

    #region Private members
    private ReviewToolInvocation reviewTool;
    #endregion
  }
}

#region Using statements


#endregion

namespace RapidRedact
{
    /// <summary>
    /// Represents the method called to show a message in the SHowApplicationMessageLabels method of the master view.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The ShowMessageEventArgs contain the messages to display and associated parameters, like
    /// whether to show an error value</param>
    public delegate void ShowMessageHandler(object sender, ShowMessageEventArgs e);
}

namespace RapidRedact
{
    /// <summary>Represents the method called after a decision to add a file to the current project.</summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The RedactFileEventArgs that provide the CurrentFile to be redacted and other
    /// associated renconciliation file info.</param>
    public delegate void RedactFileHandler(object sender, RedactFileEventArgs e);
}

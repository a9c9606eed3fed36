namespace RapidRedact
{
    /// <summary>
    /// Represents the method the controller calls when all the collected files are to be automatically 
    /// redacted (and the next step is to manually redact the files in the page viewer);
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The ShowPageViewerEventArgs pass along the CurrentProject that is finalized after redaction.</param>
    public delegate void RedactProjectHandler(object sender, RedactProjectEventArgs e);
}

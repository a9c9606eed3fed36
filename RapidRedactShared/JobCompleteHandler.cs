namespace RapidRedact
{
    /// <summary>
    /// Represents the method that encapsulates the action to perform after the redact project has been
    /// redacted and finalized.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The JobCompleteEventArgs that encapsulate the data with the event.</param>
    public delegate void JobCompleteHandler(object sender, JobCompleteEventArgs e);
}

namespace RapidRedact
{
    /// <summary>
    /// Represents the method called after all pages have been sent to redact.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The AllPagesSentEventArgs that contains the number of pages sent.</param>
    public delegate void AllPagesSentHandler(object sender, AllPagesSentEventArgs e);
}

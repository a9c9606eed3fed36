namespace RapidRedact
{
    /// <summary>
    /// Encapsulates the method the controller calls when a page has been automatically redacted 
    /// (the redacted page is then viewed in a page viewer).
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="eventArgs">Event argument containing the redacted page</param>
    public delegate void PageAutoRedactedHandler(object sender, PageAutoRedactedEventArgs eventArgs);
}

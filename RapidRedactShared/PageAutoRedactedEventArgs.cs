namespace RapidRedact
{
    /// <summary>
    /// Event argument for <see cref="PageAutoRedactedHandler"/>: a page has been automatically redacted.
    /// </summary>
    public class PageAutoRedactedEventArgs : System.EventArgs
    {
    }
}

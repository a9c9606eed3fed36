namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Tells the client code that a page has been redacted.
    /// </summary>
    public class PageRedactedEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// Carries only the generation and page number held by the base class.
        /// </summary>
        internal PageRedactedEventArgs(int generation, int pageNum) : base(generation, pageNum, "Page redacted")
        {
        }
    }
}

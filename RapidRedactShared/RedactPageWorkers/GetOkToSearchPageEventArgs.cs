namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Lets the event handler tell the worker whether to search the page.
    /// </summary>
    public class GetOkToSearchPageEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// The worker searches the page unless a handler sets this to false.
        /// </summary>
        public bool Proceed { get; set; }

        internal GetOkToSearchPageEventArgs(int generation, int pageNum) : base(generation, pageNum, "Get ok to search page")
        {
            Proceed = true; // default to true
        }
    }
}

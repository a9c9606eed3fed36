/*
 * Event data giving a handler one TemplateRedaction to apply to a page.
 */
namespace RapidRedact.RedactPageWorkers
{
    public class RedactPageEventArgs : WorkerEventArgs
    {
        internal RedactPageEventArgs(int generation, int pageNum, TemplateRedaction redaction) : base(generation, pageNum, "Redact page")
        {
            Redaction = redaction;
        }

        /// <summary>
        /// The setter is private, so the redaction cannot change after the constructor assigns it.
        /// </summary>
        public TemplateRedaction Redaction { get; private set; }
    }
}

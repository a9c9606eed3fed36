/*
 * Event data through which the handler gives the worker a page's annotations.
 */
using OCL_Trapeze;

namespace RapidRedact.RedactPageWorkers
{
    public class GetAnnotationsEventArgs : WorkerEventArgs
    {
        private PageAnnotations pageAnnotations;

        internal GetAnnotationsEventArgs(int generation, int pageNum) : base(generation, pageNum, "Get annotations")
        {
        }

        public PageAnnotations Annotations
        {
            get
            {
                return pageAnnotations;
            }
            set
            {
                // Storing annotations also sets the inherited CancelReason back to null.
                pageAnnotations = value;
                CancelReason = null;
            }
        }
    }
}

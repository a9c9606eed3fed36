/*
 * Event data asking the handler for a page's OCR text rectangles between Start and End. The
 * handler writes them into Rectangles.
 */
using System.Collections.Generic;
using OCL_Trapeze;

namespace RapidRedact.RedactPageWorkers
{
    public class GetOcrRectsEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// Start and End are fixed when the event is built. Only Rectangles can be changed
        /// afterwards.
        /// </summary>
        public readonly int Start;
        public readonly int End;

        /// <summary>
        /// Stays null until the handler sets it.
        /// </summary>
        private IEnumerable<WinRect> rectangles;

        internal GetOcrRectsEventArgs(int generation, int pageNum, int start, int end) : base(generation, pageNum, "Get OCR text rectangles")
        {
            Start = start;
            End = end;
        }

        public IEnumerable<WinRect> Rectangles
        {
            get
            {
                return rectangles;
            }
            set
            {
                rectangles = value;
            }
        }
    }
}

/*
 * Event data asking the handler for the OCR text of page OcrTextPageNum. The handler answers
 * through OcrText and IsError.
 */
namespace RapidRedact.RedactPageWorkers
{
    public class GetOcrTextEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// Set once in the constructor, separately from the pageNum given to the base class.
        /// </summary>
        public readonly int OcrTextPageNum;

        /// <summary>
        /// Null and false until a handler sets them.
        /// </summary>
        private string ocrText;
        private bool isOcrError;

        internal GetOcrTextEventArgs(int generation, int pageNum, int ocrTextPageNum) : base(generation, pageNum, "Get OCR text")
        {
            OcrTextPageNum = ocrTextPageNum;
        }

        public string OcrText
        {
            get
            {
                return ocrText;
            }
            set
            {
                ocrText = value;
            }
        }

        public bool IsError
        {
            get
            {
                return isOcrError;
            }
            set
            {
                isOcrError = value;
            }
        }
    }
}

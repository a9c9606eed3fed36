/*
 * Exception for a failed attempt to get a page's OCR text. It keeps the page number and adds it to
 * the message. The number is saved under "pageNum" so it survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace RapidRedact.RedactPageWorkers
{
    [Serializable]
    internal class OcrException : Exception, ISerializable
    {
        private readonly int pageNum;

        public OcrException(int pageNum, string message)
            : base(message)
        {
            this.pageNum = pageNum;
        }

        public OcrException(int pageNum, string message, Exception ex)
            : base(message, ex)
        {
            this.pageNum = pageNum;
        }

        /// <summary>
        /// For example, page 7 with base message "no engine" reads "Failed to get OCR text for page
        /// 7: no engine".
        /// </summary>
        public override string Message => string.Format("Failed to get OCR text for page {0}: {1}", pageNum, base.Message);

        protected OcrException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            pageNum = info.GetInt32("pageNum");
        }

        /// <summary>
        /// Writes pageNum before the base data, under the same key the protected constructor reads.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("pageNum", pageNum);
            base.GetObjectData(info, context);
        }
    }
}

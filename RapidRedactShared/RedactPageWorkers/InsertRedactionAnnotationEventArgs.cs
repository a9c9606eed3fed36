using OCL_Trapeze;

namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Tells the client code to insert a redaction annotation with the specified parameters into the page and let the
    /// worker know the annotation number of the new annotation..
    /// </summary>
    public class InsertRedactionAnnotationEventArgs : WorkerEventArgs
    {
        public readonly RR_RectangleRedactionAnnotation Annotation;

        /// <summary>
        /// Stays -99 unless a handler assigns the number of the annotation it inserted.
        /// </summary>
        private int _annotationNum = -99;

        internal InsertRedactionAnnotationEventArgs(int generation, int pageNum, RR_RectangleRedactionAnnotation annotation) : base(generation, pageNum, "Insert redaction")
        {
            Annotation = annotation;
        }

        public int AnnotationNum
        {
            get
            {
                return _annotationNum;
            }

            set
            {
                _annotationNum = value;
            }
        }
    }
}

// Stand-in for OCL_Trapeze.TrapezeException (the engine's error, with a numeric error code) and
// TrapezeRRError (the engine's own error codes; Windows error codes such as 32, "file in use", are also used).
using System;
using System.Runtime.Serialization;

namespace OCL_Trapeze
{
    [Serializable]
    public class TrapezeException : Exception
    {
        public TrapezeException(string message) : this(message, 0)
        {
        }

        public TrapezeException(string message, int errorCode, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        protected TrapezeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorCode = info.GetInt32(nameof(ErrorCode));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCode), ErrorCode);
        }

        public int ErrorCode { get; }
    }

    public static class TrapezeRRError
    {
        /// <summary>A PDF page could not be read because the file does not follow the PDF standard.</summary>
        public const int PdfInvalid = 0x2001;

        /// <summary>The Windows "sharing violation" code: the file is open in another program.</summary>
        internal const int FileInUse = 32;
    }
}

using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DocMgr
{
    /// <summary>
    /// Represents the exception thrown when there is a failure using a pipe.
    /// </summary>
    /// <para>Contains a <see cref="Win32Exception"/> that describes the
    /// pipe failure.</para>
    class PipeException : Exception
    {
        /// <summary>
        /// Reads the last Win32 error code, so construct this straight after the failing pipe call,
        /// before another call can overwrite it.
        /// </summary>
        public PipeException(string description)
            : this(description, Marshal.GetLastWin32Error())
        {
        }

        public PipeException(string description, int errorCode)
            : base(description)
        {
            this.win32Exception = new Win32Exception(errorCode);
        }

        public override string Message
        {
            get 
            {
                // Appends the system error text after the description.
                return string.Format("{0} {1}", base.Message, win32Exception.Message);
            }            
        }

        private Win32Exception win32Exception;
    }
}

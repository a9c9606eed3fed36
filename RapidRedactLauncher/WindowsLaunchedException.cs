/*
 * Declares a serializable command-line exception type that adds nothing to its base and passes
 * messages, inner exceptions and serialization data straight to CommandLineException.
 */
using System;
using System.Runtime.Serialization;
using OCL_CommandLine;

namespace CommandLineLauncher
{
    [Serializable]
    public class WindowsLaunchedException : CommandLineException, ISerializable
    {
        public WindowsLaunchedException(string message)
            : base(message)
        {
        }

        public WindowsLaunchedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected WindowsLaunchedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Explicit interface implementation that only forwards to the base class's data.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}

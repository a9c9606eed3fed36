using System;
using System.IO;
using OCL_Trapeze;
using DocMgr.PipeMessages;

namespace DocMgr
{
    /// <summary>
    /// The Document Manager's end of a connection from the printer driver:
    /// writes the answers to the driver's messages into the pipe.
    /// </summary>
    internal class PrinterDriverConnection
    {
        private readonly Stream _pipe;

        internal PrinterDriverConnection(Stream pipe)
        {
            _pipe = pipe;
        }

        /// <summary>
        /// Sends one 32-bit value (a message code, a size or a result).
        /// </summary>
        public void Send(uint value)
        {
            // Four bytes in the machine's byte order; on little-endian Windows, 1 goes out as 01
            // 00 00 00. The flush sends each answer at once instead of leaving it in a buffer.
            byte[] bytes = BitConverter.GetBytes(value);
            _pipe.Write(bytes, 0, bytes.Length);
            _pipe.Flush();
        }

        /// <summary>
        /// Sends the settings block that follows the code and size of a "Get settings" answer.
        /// </summary>
        public void SendSettings(PrinterDriverSettings settings, TrapezePlugin trapezePlugin)
        {
            // Written straight to the pipe; the caller must already have sent the code and size.
            settings.BinaryWrite(_pipe, trapezePlugin);
        }
    }
}

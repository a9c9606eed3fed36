/*
 * Base for driver messages that need a reply sent back on the pipe, with a factory that turns a
 * message code into the right subclass. Code 7 creates a GetSettingsMessage. Code 9 and any
 * unknown code throw a PipeException instead of returning a message.
 */
using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    internal abstract class MessageWithResponse
    {
        protected enum MessageCodes
        {
            GetSettings = 7,
            GetThumbnailSettings = 9
        }

        /// <summary>
        /// This is the size of the data block that came with the message; subclasses show it in
        /// ToString.
        /// </summary>
        protected int ByteCount;

        public abstract void SendResponseMessage(PrinterDriverConnection printerDriver, Notifier notifier, TrapezePlugin trapezePlugin);

        public static MessageWithResponse MakeMessage(int messageCode, byte[] rawData, int byteCount)
        {
            // The cast never fails, so an unknown code gets through the switch and reaches the
            // final throw.
            switch ((MessageCodes) messageCode)
            {
                case MessageCodes.GetSettings:
                    return new GetSettingsMessage(rawData, byteCount);
                case MessageCodes.GetThumbnailSettings:
                    throw new PipeException("Unexpected \"Get thumbnail settings\" message, is this a v2.x RapidRedact printer?");
            }
            throw new PipeException($"Unrecognised message code {messageCode} in message with response");
        }

        protected MessageWithResponse(int byteCount)
        {
            ByteCount = byteCount;
        }
    }
}

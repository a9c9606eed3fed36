/*
 * Answers the printer driver's request for settings by writing a reply onto the pipe. The raw
 * request data is not read; a newly built PrinterDriverSettings is sent with the TrapezePlugin.
 * The reply is sent in order: the message code, then the fixed settings byte count, then the
 * settings themselves.
 */
using System;

using OCL_Logging;

using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    internal class GetSettingsMessage : MessageWithResponse
    {
        private readonly PrinterDriverSettings _printerDriverSettings;

        public GetSettingsMessage(byte[] rawData, int byteCount)
            : base(byteCount)
        {
            _printerDriverSettings = new PrinterDriverSettings();
        }

        public override void SendResponseMessage(PrinterDriverConnection printerDriver, Notifier notifier, TrapezePlugin trapezePlugin)
        {
            // A failure partway through is logged and shown to the user but not thrown again, so
            // the driver may get an incomplete reply.
            try
            {
                printerDriver.Send((uint) MessageCodes.GetSettings);
                printerDriver.Send(PrinterDriverSettings.PrinterDriverSettingsByteCount);
                printerDriver.SendSettings(_printerDriverSettings, trapezePlugin);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send settings transfer data in response to GetSettings message");
                notifier.ShowError("Settings", ex, "A problem occurred getting the settings.");
            }
        }

        public override string ToString()
        {
            return $"Get settings ({ByteCount} bytes)";
        }
    }
}

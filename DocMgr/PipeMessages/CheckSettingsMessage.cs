/*
 * Parses a settings data block from the printer driver into a PrinterDriverSettings object when
 * the message is built. Execute only reports whether those settings are valid and ignores its
 * other arguments.
 */
using System.Collections.Generic;

using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    internal class CheckSettingsMessage : MessageWithDataBlock
    {
        private readonly PrinterDriverSettings _printerDriverSettings;

        public CheckSettingsMessage(byte[] rawData, int byteCount)
            : base(byteCount)
        {
            _printerDriverSettings = new PrinterDriverSettings();
            // Parsing happens here, so malformed settings data fails while the message is being
            // built, not inside Execute.
            _printerDriverSettings.BinaryRead(rawData, byteCount);
        }

        public override bool Execute(Dictionary<int, Jobs.RedactFromPrinterJob> jobsByPrinterJobId,
            Notifier notifier, Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            return _printerDriverSettings.IsValid();
        }

        public override string ToString()
        {
            return $"Check settings ({ByteCount} bytes)";
        }
    }
}

/*
 * Applies settings sent by the printer driver. The constructor parses the data block into a
 * PrinterDriverSettings, and Execute writes those settings to the stored settings. A write failure
 * is logged and shown to the user, and Execute returns false.
 */
using OCL_Logging;

using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    using System;

    internal class SetSettingsMessage : MessageWithDataBlock
    {
        private readonly PrinterDriverSettings _printerDriverSettings;

        public SetSettingsMessage(byte[] rawData, int byteCount)
            : base(byteCount)
        {
            _printerDriverSettings = new PrinterDriverSettings();
            // Parsing at construction means malformed data fails before Execute and is not handled
            // by its catch.
            _printerDriverSettings.BinaryRead(rawData, byteCount);
        }

        public override bool Execute(System.Collections.Generic.Dictionary<int, Jobs.RedactFromPrinterJob> jobsByPrinterJobId, Notifier notifier, Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            try
            {
                // This write is not undone if it fails partway, so some settings may already have
                // changed.
                _printerDriverSettings.WriteToSettings();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to write settings transfer data from SetSettings message");
                notifier.ShowError("Settings", ex, "A problem occurred changing the settings.\nSettings may be partly changed.");
                return false;
            }
        }

        public override string ToString()
        {
            return $"Set settings ({ByteCount} bytes)";
        }
    }
}

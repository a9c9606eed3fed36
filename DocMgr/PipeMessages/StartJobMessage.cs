/*
 * Starts a new printer job for the document manager. The constructor reads the job ID, process ID,
 * job type and device context handle from the start of the data block. It also reads the printer
 * and application names from a nul-separated string list at offset 2272. Execute creates and
 * starts a RedactFromPrinterJob and registers it under the printer job ID, so that later page and
 * end-job messages can find it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DocMgr.Jobs;

using OCL_Logging;

using OCL_Trapeze;

using RapidRedact;

namespace DocMgr.PipeMessages
{
    internal class StartJobMessage : MessageWithDataBlock
    {
        private readonly DocMgrCommandLine _cmd;
        private readonly int _printerJobId;
        private readonly int _processId;
        private readonly int _jobType;
        private readonly int _hDeviceContext;
        private readonly string _printerName;
        private readonly string _applicationName;

        public StartJobMessage(byte[] rawData, int byteCount, DocMgrCommandLine cmd)
            : base(byteCount)
        {
            _cmd = cmd;
            // The first string is the printer name and the second, if there is one, is the
            // application name.
            var multiStrings = PipeDataHelper.GetAsciiZStrings(rawData, 2272, byteCount - 2272);
            _printerName = multiStrings[0];
            _applicationName = multiStrings.Length > 1 ? multiStrings[1] : string.Empty;

            _printerName = PipeDataHelper.GetAsciiZString(rawData, 2272, byteCount - 2272);
            // Fixed layout: job ID at offset 0, process ID at 4, job type at 8, level at 12, an
            // 8-byte document name field at 16, device context at 24 and bits per pixel at 28.
            // Fields that are not kept are still read so that the later fields line up.
            using (var reader = new BinaryReader(new MemoryStream(rawData)))
            {
                _printerJobId = reader.ReadInt32();
                _processId = reader.ReadInt32();
                _jobType = reader.ReadInt32();
                // ReSharper disable once UnusedVariable
                var level = reader.ReadInt32();
                // ReSharper disable once UnusedVariable
                var documentName = reader.ReadInt64();
                _hDeviceContext = reader.ReadInt32();

                // dwBitsPerPel - no longer used (?)
                // ReSharper disable once UnusedVariable
                var bitsPerPelNoLongerUsed = reader.ReadInt32();
            }
        }

        public override bool Execute(Dictionary<int, RedactFromPrinterJob> jobsByPrinterJobId, Notifier notifier,
            Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            Log.Verbose($"Starting printer job (printer ID = {_printerJobId}, hDC = 0x{_hDeviceContext:X})");

            try
            {
                // The document name is asked from the printer for this job ID rather than read
                // from the message.
                var job = RedactFromPrinterJob.GetNewJob(_applicationName, GetDocumentName(), _processId, _hDeviceContext, notifier, _printerJobId, _cmd);
                job.Start();
                // The job is added only after Start succeeds, so a failed start never registers a
                // job. A duplicate printer job ID makes Add throw, which the catch reports like
                // any other failure.
                jobsByPrinterJobId.Add(_printerJobId, job);
                Log.Info($"Started printer job {job.Id} successfully");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to start printer job");
                notifier.ShowError("New Job", ex, "A problem occurred opening a document through the printer.");
                return false;
            }
        }

        public override string ToString()
        {
            return $"Start printer job #{_printerJobId} from printer \"{_printerName}\", type = {_jobType}";
        }

        private string GetDocumentName()
        {
            // The printer object is disposed once the job's document name has been read.
            using (var printer = new RapidRedactPrinter())
            {
                return printer.GetJob(_printerJobId).Document;
            }
        }
    }
}

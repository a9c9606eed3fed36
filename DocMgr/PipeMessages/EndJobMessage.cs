/*
 * Finishes a printer job that is tracked in the shared dictionary keyed by printer job ID. The
 * constructor reads the job ID, the page count and a file name from the data block. Execute tells
 * the job's review tool that all pages have been sent, then completes the job. Every outcome of
 * Execute either deletes the printer job or leaves a completed one, and each path that reaches the
 * job also removes the entry, so later messages for this ID no longer find it.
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
    internal class EndJobMessage : MessageWithDataBlock
    {
        private readonly int _printerJobId;
        private readonly int _pageCount;
        private readonly string _fileName;

        public EndJobMessage(byte[] rawData, int byteCount)
            : base(byteCount)
        {
            // Layout: the job ID is an int at offset 0, the page count is an int at offset 4, and
            // the ASCII file name starts at offset 128 and runs to the end of the block.
            _fileName = PipeDataHelper.GetAsciiZString(rawData, 128, byteCount - 128);
            using (var reader = new BinaryReader(new MemoryStream(rawData)))
            {
                _printerJobId = reader.ReadInt32();
                _pageCount = reader.ReadInt32();
            }
        }

        public override bool Execute(Dictionary<int, RedactFromPrinterJob> jobsByPrinterJobId, Notifier notifier,
            Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            Log.Verbose($"Ending printer job {_printerJobId}");

            // An unknown ID has no dictionary entry to remove, so only the printer-side job is
            // deleted.
            if (!jobsByPrinterJobId.ContainsKey(_printerJobId))
            {
                Log.Error("Failed to end job, job ID not found");
                DeletePrinterJob(_printerJobId);
                return false;
            }

            var printerJob = jobsByPrinterJobId[_printerJobId];
            // If the review tool has already exited, no pages can be delivered, so the job is
            // dropped on both sides before completion is tried.
            if (!printerJob.ToolInvocation.IsRunning)
            {
                Log.Verbose("Failed to end job, the review tool has closed");
                DeletePrinterJob(_printerJobId);
                jobsByPrinterJobId.Remove(_printerJobId);
                return false;
            }

            try
            {
                printerJob.ToolInvocation.AllPagesSent(true);
                printerJob.Complete();
                // A difference between the driver's count and the pages actually received is only
                // logged and does not fail the job.
                if (_pageCount != printerJob.PageCount)
                {
                    Log.Warning($"Printer driver reports {_pageCount} page(s)");
                }

                Log.Info($"Ended printer job successfully ({printerJob.PageCount} pages)");
                return true;
            }
            catch (Exception ex)
            {
                notifier.ShowError(
                    $"Job {printerJob.Id}",
                    ex,
                    "A problem occurred while completing the document.\nThe document may not be complete.");
                DeletePrinterJob(_printerJobId);
                return false;
            }
            finally
            {
                // This runs after success, after a failed completion and after the catch has
                // returned, so the finished job never stays in the dictionary.
                jobsByPrinterJobId.Remove(_printerJobId);
            }
        }

        public override string ToString()
        {
            return $"End printer job #{_printerJobId}, {_pageCount} pages, \"{_fileName}\"";
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using OCL_Logging;
using OCL_Trapeze;
using RapidRedact;
using DocMgr.Jobs;
using DocMgr.PipeMessages;

namespace DocMgr
{
    /// <summary>
    /// Serves the named pipe that the printer driver connects to. Each message from the driver
    /// is a 32-bit code, a 32-bit size and a data block of that size. "Get settings" is answered
    /// with its own message; every other message is run and answered with 1 (done) or 0 (failed).
    /// The messages run on the thread that owns the form.
    /// </summary>
    internal class PrinterDriverListener : IDisposable
    {
        private const string PipePrefix = @"\\.\pipe\";

        // The codes of MessageWithResponse.MessageCodes: "Get settings" and "Get thumbnail settings".
        private static readonly int[] ResponseMessageCodes = { 7, 9 };

        private readonly string _pipeName;
        private readonly Notifier _notifier;
        private readonly DocMgrCommandLine _cmd;
        private readonly Trapeze _trapeze;
        private readonly TrapezePlugin _trapezePlugin;
        private readonly Dictionary<int, RedactFromPrinterJob> _jobsByPrinterJobId = new Dictionary<int, RedactFromPrinterJob>();
        private NamedPipeServerStream _pipe;
        private volatile bool _disposed;

        public PrinterDriverListener(string pipeName, Notifier notifier, DocMgrCommandLine cmd, Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            // The server stream takes a bare pipe name, so the prefix is stripped: "\\.\pipe\abc"
            // becomes "abc".
            _pipeName = pipeName.StartsWith(PipePrefix) ? pipeName.Substring(PipePrefix.Length) : pipeName;
            _notifier = notifier;
            _cmd = cmd;
            _trapeze = trapeze;
            _trapezePlugin = trapezePlugin;

            // The pipe exists before the thread starts, so Dispose always has a pipe to dispose.
            _pipe = CreatePipe();
            new Thread(Listen) { IsBackground = true, Name = "Printer driver listener" }.Start();
        }

        public void Dispose()
        {
            // The flag is set before the pipe is disposed, so the exception this causes in Listen
            // ends the loop quietly instead of being logged as an error.
            _disposed = true;
            _pipe.Dispose();
        }

        private NamedPipeServerStream CreatePipe()
        {
            // Only one server instance is allowed, so one driver is served at a time and a fresh
            // pipe is made after each connection.
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
        }

        private void Listen()
        {
            while (!_disposed)
            {
                try
                {
                    _pipe.WaitForConnection();
                    Log.Verbose("Printer driver connected");
                    Serve(new PrinterDriverConnection(_pipe));
                    Log.Verbose("Printer driver disconnected");
                }
                catch (Exception ex)
                {
                    if (_disposed)
                    {
                        return;
                    }
                    Log.Error(ex, "Failed to serve the printer driver");
                }
                // This runs after every connection, whether it ended normally or failed, so no job
                // outlives its driver.
                RunOnFormThread(AbortJobsWithoutEndJob);

                try
                {
                    // A disconnected stream is not reused. If a new one cannot be made, listening
                    // stops for good and the user is told.
                    _pipe.Dispose();
                    if (!_disposed)
                    {
                        _pipe = CreatePipe();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Failed to listen for the printer driver on pipe \"{_pipeName}\"");
                    _notifier.ShowError("Document Manager", ex, "The Document Manager can no longer receive documents from the printer.");
                    return;
                }
            }
        }

        private void Serve(PrinterDriverConnection driver)
        {
            // Header: a 32-bit message code, then a 32-bit data size, both in the machine's byte
            // order.
            var header = new byte[8];
            while (ReadOk(header))
            {
                int messageCode = BitConverter.ToInt32(header, 0);
                int byteCount = BitConverter.ToInt32(header, 4);
                // A size of 0 gives an empty block, which reads at once. A negative size throws
                // here and is logged by Listen.
                var rawData = new byte[byteCount];
                // The pipe closing at a header boundary is a normal disconnect; closing inside a
                // data block is an error.
                if (!ReadOk(rawData))
                {
                    throw new EndOfStreamException($"The printer driver closed the pipe in the middle of message {messageCode}");
                }

                if (Array.IndexOf(ResponseMessageCodes, messageCode) >= 0)
                {
                    MessageWithResponse message = MessageWithResponse.MakeMessage(messageCode, rawData, byteCount);
                    Log.Verbose($"Printer driver message: {message}");
                    // Response messages write their own answer, so no 1/0 result is sent for them.
                    RunOnFormThread(() => message.SendResponseMessage(driver, _notifier, _trapezePlugin));
                }
                else
                {
                    driver.Send(ExecuteOk(messageCode, rawData, byteCount) ? 1u : 0u);
                }
            }
        }

        /// <summary>The driver has gone: each print job it started and did not end is aborted, and the launchers told.</summary>
        private void AbortJobsWithoutEndJob()
        {
            // The launchers are told once for each aborted job.
            foreach (RedactFromPrinterJob job in _jobsByPrinterJobId.Values)
            {
                job.Abort();
                LauncherInvocation.BroadcastPrintAbort(_notifier);
            }
            // Cleared so the next driver connection starts with an empty table.
            _jobsByPrinterJobId.Clear();
        }

        private bool ExecuteOk(int messageCode, byte[] rawData, int byteCount)
        {
            try
            {
                MessageWithDataBlock message = MessageWithDataBlock.MakeMessage(messageCode, rawData, byteCount, _cmd);
                Log.Verbose($"Printer driver message: {message}");
                bool ok = false;
                // An ended job leaves the table as it ends; the driver's other jobs stay to be aborted if it goes
                RunOnFormThread(() => ok = message.Execute(_jobsByPrinterJobId, _notifier, _trapeze, _trapezePlugin));
                // Invoke waits for the action to finish, so ok is already set here.
                return ok;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to handle message {messageCode} from the printer driver");
                return false;
            }
        }

        private void RunOnFormThread(Action action)
        {
            // The hidden plug-in has no window of its own until one is asked for: the form's window is on the form's thread
            _trapezePlugin.FindForm().Invoke(action);
        }

        /// <summary>
        /// Read may return fewer bytes than asked, so this loops until the buffer is full. It
        /// returns false only when Read returns 0 (the pipe closed); an empty buffer returns true
        /// without reading.
        /// </summary>
        private bool ReadOk(byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int count = _pipe.Read(buffer, offset, buffer.Length - offset);
                if (count == 0)
                {
                    return false;
                }
                offset += count;
            }
            return true;
        }
    }
}

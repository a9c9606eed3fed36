/*
 * Turns messages carrying a raw byte block, logged as coming from the printer driver, into typed
 * message objects. MakeMessage maps the numeric code to one of five message types, each built from
 * the raw bytes and their count, and the caller then runs Execute with the printer-job map,
 * notifier and Trapeze objects. The base class supplies bounds-checked little-endian helpers that
 * read shorts and ints from the block and write ints into it, plus a helper that deletes a printer
 * job. The byte count given at construction is kept so the derived messages can validate against
 * it.
 */
namespace DocMgr.PipeMessages
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using OCL_Logging;
    using OCL_Trapeze;
    using RapidRedact;
    using DocMgr.Jobs;

    internal abstract class MessageWithDataBlock
    {
        // For validation
        protected int ByteCount;

        /// <summary>
        /// Stores the received byte count; subclasses compare it against their expected size.
        /// </summary>
        protected MessageWithDataBlock(int byteCount)
        {
            ByteCount = byteCount;
        }

        public abstract bool Execute(
            Dictionary<int, RedactFromPrinterJob> jobsByPrinterJobId,
            Notifier notifier, 
            Trapeze trapeze,
            TrapezePlugin trapezePlugin);

        /// <summary>
        /// The code is cast to the private MessageCodes enum; only StartJob also receives the
        /// command line, and any code not listed throws PipeException instead of returning null.
        /// </summary>
        public static MessageWithDataBlock MakeMessage(int messageCode, byte[] rawData, int byteCount,
            DocMgrCommandLine cmd)
        {
            switch ((MessageCodes)messageCode)
            {
                case MessageCodes.StartJob:
                    Log.Verbose("Received \"Start job\" message from printer driver");
                    return new StartJobMessage(rawData, byteCount, cmd);
                case MessageCodes.EndJob:
                    Log.Verbose("Received \"End job\" message from printer driver");
                    return new EndJobMessage(rawData, byteCount);
                case MessageCodes.EndPage:
                    Log.Verbose("Received \"End page\" message from printer driver");
                    return new EndPageMessage(rawData, byteCount);
                case MessageCodes.SetSettings:
                    Log.Verbose("Received \"Set settings\" message from printer driver");
                    return new SetSettingsMessage(rawData, byteCount);
                case MessageCodes.CheckSettings:
                    Log.Verbose("Received \"Check settings\" message from printer driver");
                    return new CheckSettingsMessage(rawData, byteCount);
                default:
                    throw new PipeException($"Unrecognised message code {messageCode} in message with data block");
            }
        }

        /// <summary>
        /// The printer object is disposed by the using block as soon as the delete call returns,
        /// even if it throws.
        /// </summary>
        protected void DeletePrinterJob(int printerJobId)
        {
            using (var printer = new RapidRedactPrinter())
            {
                printer.DeleteJob(printerJobId);
            }
        }


        /// <summary>
        /// Bounds are checked before reading; BinaryReader reads little-endian, and disposing it
        /// closes only the MemoryStream wrapper, not the caller's array.
        /// </summary>
        protected short GetShort(byte[] rawData, int offset)
        {
            CheckOffset(offset, 2, rawData.Length);
            var stream = new MemoryStream(rawData);
            stream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(stream))
            {
                return reader.ReadInt16();
            }
        }

        /// <summary>
        /// For an 11-byte array, offset 8 passes because 8 + 4 = 12 would fail only above 11 bytes:
        /// here 12 &gt; 11, so it throws with "bytes 8 to 11 of 11".
        /// </summary>
        protected int GetInt(byte[] rawData, long offset)
        {
            CheckOffset(offset, 4, rawData.Length);
            var stream = new MemoryStream(rawData);
            stream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(stream))
            {
                return reader.ReadInt32();
            }
        }

        /// <summary>
        /// Writes the int little-endian into the caller's array in place, since the MemoryStream
        /// wraps that buffer; the range check mirrors CheckOffset, so offset 0 on a 4-byte array is
        /// allowed and offset 1 throws.
        /// </summary>
        protected void SetInt(int value, byte[] rawData, int offset)
        {
            if (offset < 0 || offset + 4 > rawData.Length)
            {
                var message = $"Attempting to write bytes {offset} to {offset + 3} of {rawData.Length}";
                throw new ArgumentOutOfRangeException(nameof(offset), message);
            }

            var stream = new MemoryStream(rawData);
            stream.Seek(offset, SeekOrigin.Begin);
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Rejects negative offsets and any read whose last byte, offset + dataSize - 1, would fall
        /// past the end of the data.
        /// </summary>
        private void CheckOffset(long offset, int dataSize, long rawDataLength)
        {
            if (offset < 0 || offset + dataSize > rawDataLength)
            {
                var message = $"Attempting to read bytes {offset} to {offset + dataSize - 1} of {rawDataLength}";
                throw new ArgumentOutOfRangeException(nameof(offset), message);
            }
        }

        /// <summary>
        /// Numeric codes read from the pipe message header, matched in MakeMessage.
        /// </summary>
        private enum MessageCodes
        {
            // @formatter:off
            StartJob      = 0x00000001,
            EndJob        = 0x00000002,
            EndPage       = 0x0000000f,
            SetSettings   = 0x00000008,
            CheckSettings = 0x0000000a
            // @formatter:on
        }
    }
}

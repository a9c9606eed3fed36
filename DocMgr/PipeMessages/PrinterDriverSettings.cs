/*
 * Converts the fixed-size printer-driver settings block exchanged over the pipe. BinaryRead walks
 * an incoming block field by field, only logging size mismatches, and marks the object populated;
 * IsValid and WriteToSettings throw until that has happened. BinaryWrite builds a fresh block from
 * the stored Settings, Feature licence flags, product details and the plugin's window handle and
 * thumbnail size, then sends it to the pipe in one write. Both directions use the same encoding:
 * 32-bit ints for booleans, 64-bit handles and zero-padded fixed-width ASCII strings.
 */
namespace DocMgr.PipeMessages
{
    using System;
    using System.IO;
    using System.Text;
    using OCL_Logging;
    using OCL_Trapeze;
    using RapidRedact;

    internal class PrinterDriverSettings
    {
        /// <summary>
        /// Size of the block in both directions; BinaryWrite always sends exactly this many bytes
        /// and BinaryRead warns when a different count arrives.
        /// </summary>
        internal const int PrinterDriverSettingsByteCount = 3272;
        private bool _settingsPopulated;

        /// <summary>
        /// Requires a prior successful BinaryRead; once populated it always returns true.
        /// </summary>
        internal bool IsValid()
        {
            if (!_settingsPopulated)
            {
                throw new InvalidOperationException(
                    "The printer driver settings data must be initialised before validating.");
            }

            return true;
        }

        internal void WriteToSettings()
        {
            if (!_settingsPopulated)
            {
                throw new InvalidOperationException(
                    "The printer driver settings data must be initialised before writing settings.");
            }
        }

        /// <summary>
        /// Values are read only to step past each field; nothing read is stored, and only the
        /// populated flag changes.
        /// </summary>
        internal void BinaryRead(byte[] rawData, int byteCount)
        {
            using (var reader = new BinaryReader(new MemoryStream(rawData)))
            {
                // A wrong count is only logged and reading continues; a buffer shorter than the
                // fields below makes BinaryReader throw EndOfStreamException, leaving the object
                // unpopulated.
                if (byteCount != PrinterDriverSettingsByteCount)
                {
                    Log.Warning(
                        $"Expected {PrinterDriverSettingsByteCount} bytes of printer driver settings, but received {byteCount} bytes");
                }

                // The block begins with its own size, which BinaryWrite fills with the constant; a
                // mismatch is logged as an error but not thrown.
                var structSize = reader.ReadInt32();
                if (structSize != byteCount)
                {
                    Log.Error($"Expected {byteCount} printer driver settings size, but received {structSize}.", 1);
                }

                ReadBool(reader); // WriteToFile
                // These three 64-bit reads cover the same 24 bytes that BinaryWrite fills with the
                // window handle and 16 padding bytes.
                reader.ReadInt64();
                reader.ReadInt64(); // Window handle
                reader.ReadInt64();
                ReadBool(reader);
                reader.ReadInt32();
                reader.ReadInt64(); // Padding
                ReadBool(reader);

                ReadBool(reader); // ShowAutoRedactionDialog
                ReadBool(reader); // RememberWindowPositions
                ReadBool(reader);
                ReadBool(reader); // ShowNonTextAreas
                ReadBool(reader); // ShowNonTextAreasWarning
                ReadBool(reader);
                ReadBool(reader); // ShowRedactedOutputDialog
                ReadBool(reader);
                ReadBool(reader);
                ReadBool(reader); // OcrEnabled
                ReadBool(reader); // RunOcrInBackground
                reader.ReadInt32(); // Thumbnail X
                reader.ReadInt32(); // Thumbnail Y
                ReadBool(reader); // ShowOpenDialogAfterRedaction
                ReadBool(reader); // AddWatermark

                ReadString(reader, 256); // WatermarkText
                ReadString(reader, 256);

                ReadBool(reader); // ThumbnailsInOutput
                ReadBool(reader); // RemoveExemptionCodesFromRedactedOutput
                ReadBool(reader);
                ReadBool(reader); // DefaultFoldersEnabled
                ReadBool(reader); // DitherPdfDocument
                ReadBool(reader); // ShowTemplatesDialog
                ReadBool(reader); // AddPageNumbers
                ReadBool(reader); // UseCustomFileNamePrefixes

                reader.ReadInt32();

                ReadBool(reader); // RetainOcrText
                ReadBool(reader);
                ReadBool(reader); // RememberImageTool
                ReadBool(reader);
                ReadBool(reader); // RemoveRedactedPages
                ReadString(reader, 16);
                ReadBool(reader);
                // Seven 260-byte strings, matching the five product fields and two empty strings
                // that BinaryWrite sends.
                ReadString(reader, 260);
                ReadString(reader, 260);
                ReadString(reader, 260);
                ReadString(reader, 260);
                ReadString(reader, 260);
                ReadString(reader, 260);
                ReadString(reader, 260);

                reader.ReadBytes(4); // Padding

                ReadString(reader, 256);
                ReadString(reader, 256);
                // Reading stops after this 50-byte string; the licence block that BinaryWrite
                // appends after it is not read here.
                ReadString(reader, 50);
            }

            // Set only after every read succeeds, so a failed read keeps IsValid and
            // WriteToSettings throwing.
            _settingsPopulated = true;
        }

        internal void BinaryWrite(Stream pipe, TrapezePlugin trapezePlugin)
        {
            // The MemoryStream wraps this fixed array and cannot grow, so writing past its length
            // throws; bytes left unwritten stay zero, and the pipe still receives the whole array.
            var rawData = new byte[PrinterDriverSettingsByteCount];
            using (var writer = new BinaryWriter(new MemoryStream(rawData)))
            {
                writer.Write(PrinterDriverSettingsByteCount);
                WriteBool(writer, false); // WriteToFile
                // Hands the driver the plugin's window handle as 8 bytes.
                WriteHandle(writer, trapezePlugin.HWnd);
                WritePadding(writer, sizeof(long) * 2);
                WriteBool(writer, Settings.UseRedactionMixColour);
                writer.Write((int)Settings.RedactionMixColour);
                WritePadding(writer, sizeof(long));
                WriteBool(writer, false);

                WriteBool(writer, Settings.ShowAutoRedactionDialog);
                WriteBool(writer, Settings.RememberWindowPositions);
                WriteBool(writer, false);
                WriteBool(writer, Settings.ShowNonTextAreas);
                WriteBool(writer, Settings.ShowNonTextAreasWarning);
                WriteBool(writer, true); // Don't offer .zix save option
                WriteBool(writer, Settings.ShowRedactedOutputDialog);
                WriteBool(writer, false);
                WriteBool(writer, false);
                // OCR maps to two flags: Off gives false, false; LocalOnly gives true, true; any
                // other level gives true, false.
                WriteBool(writer, Settings.OcrLevel != Settings.OcrLevels.Off);
                WriteBool(writer, Settings.OcrLevel == Settings.OcrLevels.LocalOnly);
                // Read once so the two ints and the text below describe the same size.
                var thumbnailSize = GetThumbnailSize(trapezePlugin);
                writer.Write(thumbnailSize.X);
                writer.Write(thumbnailSize.Y);
                WriteBool(writer, Settings.ShowOpenDialogAfterRedaction);
                WriteBool(writer, Settings.AddWatermark);

                WriteString(writer, Settings.WatermarkText, 256);
                // With the 128 x 128 fallback this writes "128 wide by 128 high".
                WriteString(writer, $"{thumbnailSize.X} wide by {thumbnailSize.Y} high", 256);

                WriteBool(writer, Settings.ThumbnailsInOutput);
                WriteBool(writer, Settings.RemoveExemptionCodesFromRedactedOutput);
                WriteBool(writer, false);
                WriteBool(writer, Settings.DefaultFoldersEnabled);
                WriteBool(writer, Settings.DitherPdfDocument);
                WriteBool(writer, Settings.ShowTemplatesDialog);
                WriteBool(writer, Settings.AddPageNumbers);
                WriteBool(writer, Settings.UseCustomFileNamePrefixes);
                writer.Write(0);
                WriteBool(writer, Settings.RetainOcrText);
                // Repeats the LocalOnly test used for the background-OCR flag above.
                WriteBool(writer, Settings.OcrLevel == Settings.OcrLevels.LocalOnly);
                WriteBool(writer, Settings.RememberImageTool);
                WriteBool(writer, true); // Never add custom watermark
                WriteBool(writer, Settings.RemoveRedactedPages);

                // The page text is cut to 15 characters so at least one zero terminator fits in
                // the 16 bytes.
                WriteString(writer, Settings.RedactedPageText, 16);
                WriteBool(writer, true);
                WriteString(writer, global::RapidRedact.RapidRedact.ProductName, 260);
                WriteString(writer, global::RapidRedact.RapidRedact.ContactUrl, 260);
                WriteString(writer, global::RapidRedact.RapidRedact.ContactEmail, 260);
                WriteString(writer, global::RapidRedact.RapidRedact.SupportUrl, 260);
                WriteString(writer, global::RapidRedact.RapidRedact.ContactPhone, 260);

                WriteString(writer, "", 260);
                WriteString(writer, "", 260);
                WritePadding(writer, 4);

                WriteString(writer, "", 256); // SearchPhrase1
                WriteString(writer, "", 256); // SearchPhrase2
                WriteString(writer, "", 50); // DistanceBetweenStartAndEnd

                WritePadding(writer, 2);

                // Licence settings
                writer.Write(0); // structLength

                writer.Write((byte)12); // ActivationExpiresYear
                // Falls back to 0 when no current licence is loaded.
                writer.Write((byte)(LicenseHelper.Current?.Version ?? 0));
                writer.Write((byte)85); // TrapezePluginMajorVersion
                writer.Write((byte)85); // TrapezePluginMinorVersion
                writer.Write(39321); // LicensedTrapezeResellerVersion
                writer.Write(39321); // LicensedUserMajorVersion
                writer.Write(39321); // LicensedUserMinorVersion

                WriteBool(writer, false);

                writer.Write(39321); // LicensedOptions 
                writer.Write(39321); // OptionalFeatures
                writer.Write(39321); // LogLevel

                // From here each field is one Feature's Licensed flag or a fixed true or false
                // value, written as a 4-byte boolean.
                WriteBool(writer, Feature.BracketedText.Licensed);
                WriteBool(writer, Feature.SearchTargets.Licensed);
                WriteBool(writer, false);
                WriteBool(writer, Feature.SaveWorkingCopy.Licensed);
                WriteBool(writer, Feature.OpenWorkingCopy.Licensed);
                WriteBool(writer, false); // DelimitedLogFile
                WriteBool(writer, Feature.EmailOutput.Licensed);
                WriteBool(writer, false); // PersistAutoRedactResults
                WriteBool(writer, false); // AbortRedactions
                WriteBool(writer, Feature.ExemptionCodes.Licensed);
                WriteBool(writer, Feature.StampAndTextAnnotationTools.Licensed);
                WriteBool(writer, true); // DynamicToolbar
                WriteBool(writer, true); // FaqLink
                WriteBool(writer, Feature.OCR.Licensed);
                WriteBool(writer, Feature.Scanning.Licensed);
                writer.Write(39321);
                WriteBool(writer, false); // ConfigurableToolTips
                WriteBool(writer, false); // RecentlyUsedList
                WriteBool(writer, false); // displayPagesRedactedAndElapsedTime
                WriteBool(writer, Feature.ScribbleTool.Licensed);
                WriteBool(writer, false); // RetainUIAfterRedactDocument
                WriteBool(writer, Feature.InsertPages.Licensed);
                WriteBool(writer, false); // OutputToHtml
                WriteBool(writer, Feature.DefaultFolders.Licensed);
                WriteBool(writer, Feature.Templates.Licensed);

                WriteBool(writer, Feature.PageNumbering.Licensed);
                WriteBool(writer, Feature.UserDefinedRegExs.Licensed);
                WriteBool(writer, Feature.Reporting.Licensed);
                WriteBool(writer, Feature.AuditCopy.Licensed);
                WriteBool(writer, Feature.TrimIntegration.Licensed);
                WriteBool(writer, Feature.PrinterOutput.Licensed);
                WriteBool(writer, Feature.RetainOcrText.Licensed);

                WriteBool(writer, false); // BatchRedaction (separate .exe now)
                WriteBool(writer, Feature.SaveSearchTargets.Licensed);
                WriteBool(writer, Feature.StampAdmin.Licensed);

                WritePadding(writer, 4);
            }

            // Only this call touches the pipe, once the whole block has been built, and the flush
            // pushes out the full block at once.
            pipe.Write(rawData, 0, rawData.Length);
            pipe.Flush();

            Log.Info($"Wrote driver settings to pipe");
        }

        /// <summary>
        /// Any failure reading the plugin's size is logged and replaced by 128 x 128, so the
        /// settings block is still written.
        /// </summary>
        private static WinPoint GetThumbnailSize(TrapezePlugin trapezePlugin)
        {
            try
            {
                return trapezePlugin.ThumbnailSize;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get thumbnail size");
                return new WinPoint(128, 128);
            }
        }

        /// <summary>
        /// Booleans occupy four bytes; any nonzero value counts as true.
        /// </summary>
        private static bool ReadBool(BinaryReader reader)
        {
            return reader.ReadInt32() != 0;
        }

        /// <summary>
        /// Writes 1 or 0 as a 4-byte int, the width ReadBool expects.
        /// </summary>
        private static void WriteBool(BinaryWriter writer, bool value)
        {
            writer.Write(value ? 1 : 0);
        }

        /// <summary>
        /// Casting to long keeps the handle at 8 bytes whatever the process bitness.
        /// </summary>
        private static void WriteHandle(BinaryWriter writer, IntPtr handle)
        {
            writer.Write((long)handle);
        }
        
        /// <summary>
        /// Always consumes the full field width so the reader stays aligned; GetAsciiZString turns
        /// those bytes into a string.
        /// </summary>
        private static string ReadString(BinaryReader reader, int byteCount)
        {
            var stringData = reader.ReadBytes(byteCount);
            return PipeDataHelper.GetAsciiZString(stringData, 0, byteCount);
        }

        /// <summary>
        /// Keeps at most byteCount - 1 characters and zero-fills the rest: "abc" into 16 bytes
        /// gives 3 text bytes and 13 zeros. ASCIIEncoding turns non-ASCII characters into '?'.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value, int byteCount)
        {
            var maxLength = byteCount - 1; // -1 for null termination
            var asciiEncoding = new ASCIIEncoding();
            if (value.Length > maxLength)
            {
                value = value.Substring(0, maxLength);
            }

            var bytes = asciiEncoding.GetBytes(value);
            writer.Write(bytes);

            for (var i = bytes.Length; i < byteCount; i++)
            {
                writer.Write((byte)0);
            }
        }

        /// <summary>
        /// Writes byteCount zero bytes to keep following fields at the offsets the reader expects.
        /// </summary>
        private static void WritePadding(BinaryWriter writer, int byteCount)
        {
            for (var i = 0; i < byteCount; i++)
            {
                writer.Write((byte)0);
            }
        }
    }
}

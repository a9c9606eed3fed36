/*
 * Converts supported Office documents to PDF with the PDFTron SDK. The static constructor
 * initializes PDFNet once, before any member runs; a failure there is logged and not rethrown.
 * ConvertOfficeToPdf first checks the extension through CanConvertToPdf and IsSupportedType, then
 * converts and saves. It reports success as a bool instead of throwing.
 */
using System;
using System.IO;
using OCL_Logging;
using pdftron;
using pdftron.PDF;
using pdftron.SDF;

namespace RapidRedact
{
    public static class PdfTronHelper
    {
        static PdfTronHelper()
        {
            try
            {
                PDFNet.Initialize("YOUR_PDFTRON_LICENSE_KEY");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during static PDFTronHelper constructor");
            }
        }

        public static bool ConvertOfficeToPdf(string inputFilePath, string outputFilePath)
        {
            if (!CanConvertToPdf(inputFilePath))
            {
                Log.Error("Input MS Office document type not supported");
                return false;
            }

            using (new LogTimer("PdfTronHelper-ConvertOfficeToPdf"))
            {
                try
                {
                    using (var pdfDoc = new PDFDoc())
                    {
                        try
                        {
                            // If the general converter throws, the Office-specific converter is
                            // tried on the same document with null options. An exception from that
                            // second converter reaches the outer catch, which returns false.
                            pdftron.PDF.Convert.ToPdf(pdfDoc, inputFilePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "PDFTron Convert.ToPdf failed (falling back on Convert.OfficeToPDF)");
                            pdftron.PDF.Convert.OfficeToPDF(pdfDoc, inputFilePath, null);
                        }

                        // The document is saved linearized. Any save error also lands in the outer
                        // catch and gives false.
                        pdfDoc.Save(outputFilePath, SDFDoc.SaveOptions.e_linearized);
                        Log.Verbose("Successfully saved PDF converted from office document");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error during ConvertOfficeToPdf");
                    return false;
                }
            }
        }

        public static bool CanConvertToPdf(string filePath)
        {
            Log.Verbose("PdfTronHelper-CanConvertToPdf");

            // A path with no extension gives an empty string, which becomes a lone dot and is
            // rejected.
            var extension = Path.GetExtension(filePath);
            return IsSupportedType(extension);
        }

        public static bool IsSupportedType(string extension)
        {
            // The extension is accepted with or without its dot and in any case: DOCX becomes
            // .DOCX, then .docx, and returns true. Only these four types pass.
            if (!extension.StartsWith("."))
            {
                extension = $".{extension}";
            }

            switch (extension.ToLowerInvariant())
            {
                case ".doc":
                case ".docx":
                case ".pptx":
                case ".xlsx":
                    return true;
                default:
                    return false;
            }
        }
    }
}

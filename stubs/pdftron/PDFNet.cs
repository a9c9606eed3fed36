// Stand-in for the outside PDFTron PDFNet SDK (pdftron, pdftron.PDF, pdftron.SDF), a licensed native Windows
// library that is not part of this build. It can't be initialised (no licence key is accepted) and it can't
// convert Office documents to PDF: those calls throw NotSupportedException.
using System;

namespace pdftron
{
    public static class PDFNet
    {
        public static void Initialize(string licenseKey)
        {
            throw new NotSupportedException("The PDFTron PDFNet SDK is not available in this build; it can't be initialised.");
        }
    }
}

namespace pdftron.PDF
{
    public sealed class PDFDoc : IDisposable
    {
        public void Save(string outputFilePath, pdftron.SDF.SDFDoc.SaveOptions options)
        {
            throw new NotSupportedException("The PDFTron PDFNet SDK is not available in this build; PDF documents can't be saved with it.");
        }

        public void Dispose()
        {
        }
    }

    public static class Convert
    {
        private const string NotAvailable = "Office to PDF conversion needs the PDFTron PDFNet SDK, which is not available in this build.";

        public static void ToPdf(PDFDoc document, string inputFilePath)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public static void OfficeToPDF(PDFDoc document, string inputFilePath, object options)
        {
            throw new NotSupportedException(NotAvailable);
        }
    }
}

namespace pdftron.SDF
{
    public static class SDFDoc
    {
        public enum SaveOptions
        {
            e_linearized
        }
    }
}

using System;
using System.IO;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;

namespace RapidRedact
{
	/// <summary>
	/// Decides how a file is opened: natively (File), page by page (Hybrid), or through the printer
	/// driver (Printer).
	/// </summary>
	public class Document
	{
		/// <summary>
		/// Gets the method by which the given file should be opened for processing.
		/// </summary>
		public static ProcessingMethod GetProcessingMethod(string filePath, Trapeze trapeze)
		{
			Log.Verbose(@"GetProcessingMethod");
			DocumentTypes documentType = TrapezeFile.GetDocumentType(filePath);
			switch (documentType)
			{
				case DocumentTypes.TIF:
					Log.Verbose(string.Format(@"File ""{0}"" is a TIFF, and will be processed as a native file", filePath));
					return ProcessingMethod.File;
				case DocumentTypes.RXF:
					Log.Verbose(string.Format(@"File ""{0}"" is an RXF, and will be processed as a native file", filePath));
					return ProcessingMethod.File;
				case DocumentTypes.RRPDF:
					Log.Verbose(string.Format(@"File ""{0}"" is an RRPDF, and will be processed as a native file", filePath));
					return ProcessingMethod.File;
				case DocumentTypes.PDF:
					Log.Verbose(string.Format(@"File ""{0}"" is a PDF...", filePath));
					// PDFs and convertible office documents share this path, so the PDF open-type
					// setting governs both.
					return GetPdfProcessingMethod();
				case DocumentTypes.OfficeDocument:
					if (OkToHandleWithPdfTron(filePath))
					{
						Log.Verbose(string.Format(@"File ""{0}"" can be converted to PDF...", filePath));
						return GetPdfProcessingMethod();
					}
					// Reached when the feature is not licensed, the extension is not set for
					// conversion, or the check threw.
					Log.Verbose(string.Format(@"File ""{0}"" is not known to Redact, and will be processed through the printer driver", filePath));
					return ProcessingMethod.Printer;
				default:
					Log.Warning(string.Format(@"File ""{0}"" is of type ""{1}"", and will be processed through the printer driver", filePath, documentType));
					return ProcessingMethod.Printer;
			}
		}

		/// <summary>
		/// Tells if the given 'office' document is okay for conversion to PDF for processing in Redact,
		/// </summary>
		/// <param name="filePath">Path to the file to check.</param>
		/// <returns>Whether the document should be handled by PdfTron.,</returns>
		private static bool OkToHandleWithPdfTron(string filePath)
		{
			// Any failure counts as not convertible, which sends the file to the printer driver
			// instead of failing.
			try
			{
				if (!Feature.PdfTronOfficeSupport.IsEnabled(LicenseHelper.Current))
				{
					return false;
				}
				return Settings.GetConvertToPdf(Path.GetExtension(filePath));
			}
			catch (Exception ex)
			{
				Log.Error(ex, @"Error during OkToHandleWithPdfTron");
				return false;
			}
		}		

		/// <summary>
		/// Gets the processing method appropriate to when a document results in a PDF.
		/// </summary>
		/// <returns></returns>
		private static ProcessingMethod GetPdfProcessingMethod()
		{
			PDFFileOpenType openType = Settings.PDFFileOpenType;
			// Only the Preview open type gives Hybrid; every other value gives File.
			if (openType != PDFFileOpenType.PDFFileOpenTypePreview)
			{
				Log.Verbose(@"... the PDF will be processed as a native file");
				return ProcessingMethod.File;
			}

			Log.Verbose(@"... the PDF will be processed page-by-page");
			return ProcessingMethod.Hybrid;
		}
	}
}

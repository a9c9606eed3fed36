using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using OCL_Trapeze;
using OCL_Logging;
using OCL_Persist;
using RapidRedact;
using RapidRedact.Processes;
using static RapidRedact.Settings;
using static RapidRedact.Feature;

using static OCL_Trapeze.TiffDocument;

namespace DocMgr.Jobs
{
  /// <summary>
  /// Contains all the code and flags for starting the correct sub-jobs depending on options and on file type.
  /// </summary>
  /// <remarks>
  ///	Some options depend on Rapid Redact version.  Some depend on whether the document is PDF or TIFF.
  ///	<list type="table">
  ///	<listheader><term>File type</term><description>Sub jobs</description></listheader>
  ///	<item><term>TIFF</term><description><para>Convert TIFF to its constituent pages.
  ///	Apply watermark and OCR if required.
  ///	Save final TIFF.
  ///	Send it to Review.
  ///	Delete input file.</para></description></item>
  ///	<item><term>PDF converted to TIFF</term><description><para>Convert PDF to TIFF.
  ///	Convert the TIFF into constituent pages.
  ///	Apply watermark and OCR if required.
  ///	Save final TIFF.
  ///	Send it to Review.
  ///	Delete both the original PDF and its converted TIFF files.</para></description></item>
  ///	<item><term>PDF converted to CVG</term><description><para>Convert PDF to CVG.
  ///	Send it to Review.
  ///	Delete both the original PDF and its converted CVG files.</para></description></item>
  ///	<item><term>PDF converted direct to TIFF</term><description><para>Send it to Review.
  ///	Delete the input file.</para></description></item>
  ///	</list>
  ///	 </remarks>
  internal class RedactFileJob : DocMgrJob
  {
    // Original file details
    private readonly string _docOrigin;
    private readonly OcrLevels _ocrLevel;
    private readonly string _password;
    private readonly string _sourceFilePath;

    private readonly string _targetsFilePath;
    private readonly bool _thenDelete;
    private readonly Trapeze _trapeze;
    private readonly bool _useDefaultFolders;
    private readonly Watermark _watermark;

    private readonly bool _batchLoad;
    private readonly int _batchSize;
    private readonly int _batchStart;

    private string _convertedFilePath;

    private const CopyTiffFlags DefaultFlags = CopyTiffFlags.None;

    #region Construction

    /// <summary>
    /// Interactive entry: the file may carry a password, a targets file and the default-folders
    /// flag, and the origin is left null.
    /// </summary>
    internal RedactFileJob(DestTypes allowDestinations, string sourceFilePath,	bool useDefaultFolders,
       string password, bool forceOcr, bool thenDelete, string targetsFilePath,
       Trapeze trapeze, Notifier notifier, DocMgrCommandLine cmd)
       : this(allowDestinations, null, sourceFilePath,	useDefaultFolders,
         password, forceOcr, thenDelete, targetsFilePath, trapeze, notifier, cmd)
    { }

    /// <summary>
    /// Entry with a known origin: no password, no default folders and no targets file.
    /// </summary>
    internal RedactFileJob(DestTypes allowDestinations, string docOrigin, string sourceFilePath,
      bool thenDelete, Trapeze trapeze, Notifier notifier, DocMgrCommandLine cmd)
      : this(allowDestinations, docOrigin, sourceFilePath, 
          false, null, false, thenDelete, null, trapeze, notifier, cmd)
    {}

    private RedactFileJob(DestTypes allowDestinations, string docOrigin, string sourceFilePath,	
      bool useDefaultFolders, string password, bool forceOcr, bool thenDelete, string targetsFilePath, 
      Trapeze trapeze, Notifier notifier, DocMgrCommandLine cmd)
       : base(allowDestinations, sourceFilePath, notifier, cmd)
    {
      _docOrigin = docOrigin;
      _sourceFilePath = sourceFilePath;
      _useDefaultFolders = useDefaultFolders;
      _password = password;
      _trapeze = trapeze;
      // Without an OCR licence the level is forced to Disabled. With no watermark, a TIFF is then
      // sent whole rather than page by page.
      _ocrLevel = OCR.Licensed ? Settings.OcrLevel : OcrLevels.Disabled;
      _thenDelete = thenDelete;
      _targetsFilePath = targetsFilePath;

      // Watermark and batch settings are read once here, so settings changed later do not affect
      // this job.
      _watermark = Settings.Watermark;

      _batchLoad = Settings.BatchLoadPages;
      _batchSize = Settings.BatchLoadSize;
      _batchStart = Settings.BatchLoadStart;
    }

    #endregion


    /// <summary>
    /// Starts an asynchronous redaction job.<br/>
    /// <br/>
    /// This must be called on the main thread so that it can display errors
    /// on the input file.
    /// </summary>
		/// <remarks>
		///	This starts sub jobs depending on the source file type.
		///	<list type="table">
		///	<listheader><term>File type</term><description>Sub jobs</description></listheader>
		///	<item><term>TIFF</term><description><para>Convert TIFF to its constituent pages.
		///	Apply watermark and OCR if required.
		///	Save final TIFF.
		///	Send it to Review.
		///	Delete input file.</para></description></item>
		///	<item><term>PDF converted to TIFF</term><description><para>Convert PDF to TIFF.
		///	Convert the TIFF into constituent pages.
		///	Apply watermark and OCR if required.
		///	Save final TIFF.
		///	Send it to Review.
		///	Delete both the original PDF and its converted TIFF files.</para></description></item>
		///	<item><term>PDF converted to CVG</term><description><para>Convert PDF to CVG.
		///	Send it to Review.
		///	Delete both the original PDF and its converted CVG files.</para></description></item>
		///	<item><term>PDF converted direct to TIFF</term><description><para>Send it to Review.
		///	Delete the input file.</para></description></item>
		///	</list>
		///	 </remarks>
    public override void Start()
    {
      Log.Level = Settings.LoggingLevel;

      using (LogTimer logTimer = new LogTimer($"Redact file {_sourceFilePath} (job {JobId})"))
      {
        try
        {
          // An encrypted file surfaces as a CryptographicException. That path broadcasts a failed
          // result for the job, while any other failure only shows an error.
          var docType = TrapezeFile.GetDocumentType(_sourceFilePath);
          Start(docType);
        }
        catch (CryptographicException ex1)
        {
          // PDF encrypted, ignore it
          Log.Info($"Encrypted file was not redacted: {ex1.Message}");

          // Broadcast the job was not sent
          LauncherInvocation.BroadcastJobComplete(JobId, JobResult.Fail, Notifier);
        }
        catch (Exception ex)
        {
          Log.Error(ex, $"Failed to start \"Redact file\" job {JobId} for \"{_sourceFilePath}\"");
          var message = $"Unable to start \"{Path.GetFileName(_sourceFilePath)}\":  {ex.Message}";
          Notifier.ShowError("Document not Redacted", message);
        }
      }
    }

    private void Start(DocumentTypes docType)
    {
      switch (docType)
      {
        // CVG files need no conversion and are sent to Review as a whole file.
        case DocumentTypes.Cvg:
        case DocumentTypes.Cvg3:
          Tool = StartFileJob();
          break;
        case DocumentTypes.Tiff:
          StartTiff();
          break;
        case DocumentTypes.Pdf:
          StartPdf();
          break;
        // Pdf30 goes through the Office-to-PDF route, which throws unless conversion is enabled
        // and possible for this file.
        case DocumentTypes.Pdf30:
          HandleUnknown();
          break;
        default:
          var message = $"Cannot redact documents of type '{docType}' directly";
          throw new ArgumentOutOfRangeException(nameof(docType), message);
      }

      // Sent is set only after Tool is assigned. If the tool already reported completion, the job
      // is disposed here; otherwise MarkAsCompleted disposes it later.
      Sent = true;
			if (Completed)
			{
        Dispose();
			}
    }

    #region Convert to specific file type

    /// <summary>
    /// For Word and other unknown file types. If the feature to convert to PDF
    /// is enabled and this file can be converted, do it and then send it in as a PDF
    /// </summary>
    private void HandleUnknown()
    {
      var convertEnabled = PdfTronOfficeSupport.IsEnabled(LicenseHelper.Current);
      var convert = PdfTronHelper.CanConvertToPdf(_sourceFilePath);
      if (!convertEnabled || !convert)
      {
        var extension = Path.GetExtension(_sourceFilePath);
        var message = $"Cannot redact documents of type '{extension}' directly";
        throw new ArgumentOutOfRangeException("docType", message);
      }

      // The converted PDF is written into this job's temp folder and named after the source file.
      var pdfPath = $@"{TempFileHelper.FolderPath}\{Path.GetFileNameWithoutExtension(_sourceFilePath)}.pdf";
      var converted = PdfTronHelper.ConvertOfficeToPdf(_sourceFilePath, pdfPath);
      if (!converted)
      {
        throw new FileLoadException("Failed to convert to PDF. Try changing 'Conversion Options' Setting.");
      }

      // From here on, GetReviewFilePath returns the converted PDF and ReviewShouldDelete is true.
      _convertedFilePath = pdfPath;

      StartPdf();
    }

    // Trapeze can rotate any image in a TIFF by 90/180/270 degrees clockwise,
    // alter its resolution, or alter its bit transparency (i.e. convert
    // a 1-bit monochrome image to greyscale or colour).
    // Plus RR can add a watermark.
    // Plus RR might OCR any page in the TIFF.
    // If any of the above is requested each page is handled separately.
    private void StartTiff()
    {
      // Without OCR or Watermarks
      if (_ocrLevel == OcrLevels.Disabled && _watermark == null)
      { 
        Log.Verbose($"Starting tiff: sending file direct.");
        Tool = StartFileJob();
      }

      // With OCR or Watermarks
      else
      {
        Log.Verbose($"Starting tiff: sending page by page.");
        SendTiffFilePageByPage();
      }
    }

    private void SendTiffFilePageByPage()
    {
      // Send the TIFF page by page
      bool documentComplete;
      // The source stays open while every page is copied, and it is closed before the source file
      // may be deleted.
      using (var document = TiffDocument.OpenExisting(_sourceFilePath, false))
      {
        // The tool is launched before the first page is made, so it can start up while that page
        // is prepared.
        Tool = StartPageByPageJob();
        documentComplete = SendTiffPages(document);
      }

      // Not deleted unless all its pages were sent
      if (_thenDelete && documentComplete)
      {
        FileHelper.DeleteFile(_sourceFilePath);
      }
    }

    private void StartPdf()
    {
      var sourceFilePageByPage = false;
      var documentComplete = false;

      // determine conversion required
      var reviewFilePath = GetReviewFilePath();
      // Opens the converted PDF when one exists, otherwise the source file.
      using (var pdfDocument = OpenPdfDocument(reviewFilePath, _password))
      {
        // Reading PageCount early turns an unreadable or encrypted PDF into a FileLoadException
        // before any tool is launched.
        CheckDocument(pdfDocument);

        // A password always forces page by page. The command line carries no password, so the tool
        // could not open the file if it were sent whole.
        if (Settings.PDFFileOpenType == PDFFileOpenTypes.ConvertToTiff || !string.IsNullOrEmpty(_password))
        {
          sourceFilePageByPage = true;

          Log.Verbose($"Starting pdf: converting to tiff before sending page by page.");
          Tool = StartPageByPageJob();
          documentComplete = SendPdfPages(pdfDocument);
        }
      }

      if (sourceFilePageByPage)
      {
        // The temporary converted PDF is always removed on this path, whether or not every page
        // was sent.
        if (_convertedFilePath != null)
        {
          FileHelper.DeleteFile(_convertedFilePath);
        }

        // Not deleted unless all its pages were sent
        if (_thenDelete && documentComplete)
        {
          FileHelper.DeleteFile(_sourceFilePath);
        }
      }

      else
      {
        Log.Verbose($"Starting pdf: sending file direct.");
        SendPdfFile();
      }
    }

    private void SendPdfFile()
    {
      // In the direct path, ReviewShouldDelete adds /delete, which asks the tool to delete the
      // file named by /file. That is the converted PDF when one exists, otherwise the source.
      Tool = StartFileJob();

      // Delete the source file only if we made it elsewhere
      if (_thenDelete && _convertedFilePath != null)
      {
        // When a converted copy was sent, /delete covers only that copy, so the source is deleted
        // here.
        FileHelper.DeleteFile(_sourceFilePath);
      }
    }

#endregion

#region End of jobs

    private void CheckDocument(PDFDocument pdfDocument)
    {
      try
      {
        // The value is discarded; only the exception it may raise matters.
        _ = pdfDocument.PageCount;
      }
      catch (TrapezeException ex)
      {
        throw new FileLoadException("Unable to work with this PDF, is it encrypted?", ex);
      }
    }

#endregion

#region Sub jobs

    private StringBuilder CommonArgs()
    {
      var sb = new StringBuilder();
      // The job id must be the first argument, followed by the allowed destinations.
      sb.AppendFormat("{0} /destinations \"{1}\"", JobId, AllowDestinations);
      if (Cmd == null)
      {
        Log.Warning("Launching a Review tool without access to DocMgr command line.");
      }

      // Settings from 'Settings>Other Settings' page
      // This cannot be added to command line straight from settings as commonArgs might be altered between creations
      if (Settings.AutoFinalise)
      {
        sb.Append(" /autofinalise");
      }

      if (_useDefaultFolders)
      {
        sb.Append(" /defaultfolders");
      }
      if (_targetsFilePath != null)
      {
        sb.AppendFormat(" /targetsfile \"{0}\"", _targetsFilePath);
      }
      if (_docOrigin != null)
      {
        sb.AppendFormat(" /origin \"{0}\"", _docOrigin);
      }
      if (_sourceFilePath != null)
      {
        // Uses the converted file when there is one, so the tool opens what can be read.
        sb.AppendFormat(" /file \"{0}\"", GetReviewFilePath());
      }

      return sb;
    }

    private string GetReviewFilePath()
    {
      return _convertedFilePath == null
        ? _sourceFilePath
        : _convertedFilePath;
    }

    private bool ReviewShouldDelete()
    {
      return _convertedFilePath != null || _thenDelete;
    }

    // Source file pages are brought into RR directly
    private ReviewToolInvocation StartFileJob()
    {
      // Start an ordinary sub job
      var sb = CommonArgs();

      if (ReviewShouldDelete())
      {
        sb.Append(" /delete");
      }

      Log.Verbose($"Launching a Review tool for file job.");
      var tool = new ReviewToolInvocation(sb.ToString(), Notifier);
      // The tool is created with the previous notifier. Later messages from this job go through
      // the new tool's notifier.
      Notifier = new InterProcessNotifier(tool);
      return tool;
    }

    // Source file pages are still on disk in their own page files.
    // We tell the subjob the original file name so it can re-assemble it later.
    private ReviewToolInvocation StartPageByPageJob()
    {
      // Start a job in pageByPage mode
      var sb = CommonArgs();
      // Page-by-page jobs get /printer and the base name so the tool can reassemble the document.
      // /delete is never added here.
      sb.AppendFormat(" /printer /basefilename \"{0}\"", BaseFileName);
      Log.Verbose($"Launching a Review tool for page by page job.");
      var tool = new ReviewToolInvocation(sb.ToString(), Notifier);
      Notifier = new InterProcessNotifier(tool);
      return tool;
    }

    // Sends source file page by page to review for redaction and other processes; true if all were sent.
    private bool SendTiffPages(TiffDocument sourceDocument)
    {
      var documentComplete = false;

      try
      {
        SendTiffPages(sourceDocument, out documentComplete);
      }
      catch (Exception ex)
      {
        Log.Error(ex, $"Failed to send pages for job {JobId} for \"{_sourceFilePath}\"");
        var message = $"Unable to redact \"{Path.GetFileName(_sourceFilePath)}\".  {ex.Message}";
        Notifier.ShowError("Document not Redacted", message);
      }
      finally
      {
        // AllPagesSent is skipped once the tool has completed. After an exception documentComplete
        // stays false, so the tool is told the document is incomplete.
        if (Completed == false)
        {
          Tool.AllPagesSent(documentComplete);
        }
      }
      return documentComplete;
    }

    // Sends source file page by page to redact or do other processes.
    private void SendTiffPages(TiffDocument sourceDocument, out bool documentComplete)
    {
      var pageNumber = 1;
      var totalPages = sourceDocument.PageCount;

      // The loop stops early if Completed is set while pages are still being sent.
      for (; pageNumber <= totalPages && Completed == false; pageNumber++)
      {
        // Create a page file from page;
        var pageFilePath = MakePageFile(sourceDocument, pageNumber);

        // First time through we launch process
        // Second time we wait for it to respond
        if (pageNumber == 1)
        {
          // Waits only before the first page; after that the tool is assumed to be up.
          WaitReviewToolResponding();
        }

        // Send to the next job
        Tool.AddPageFile(pageNumber, totalPages, pageFilePath);
      }

      // A zero-page document counts as complete, because pageNumber 1 is greater than 0.
      documentComplete = pageNumber > totalPages;
      ShowProgress(documentComplete);
    }

    private string MakePageFile(TiffDocument sourceDocument, int pageNum)
    {
      var filePath = CreateTempFile(pageNum);
      using (var destinationDocument = TiffDocument.CreateNew(filePath, true))
      {
        RapidRedact.RapidRedact.SetCommonProperties(destinationDocument);
        // Each page file holds exactly one page.
        destinationDocument.SetTotalPages(1);

        if (_watermark != null)
        {
          MakePageFileWithWatermark(sourceDocument, pageNum, destinationDocument);
        }
        else
        {
          MakePageFileWithoutWatermark(sourceDocument, pageNum, destinationDocument);
        }
      }

      return filePath;
    }

    // This is the more complex route.
    // We have to get a DIB for the page, and OCR it if required, and apply the watermark,
    // and then add the new altered page to the page file.
    // Note:  This is the only route that 'alters' the original pages and therefore must save ocrText for later sub jobs
    //  Whereas other methods save the ocrText internally
    private void MakePageFileWithWatermark(TiffDocument sourceDocument, int pageNum, TiffDocument destinationDocument)
    {
      OcrText ocrText = null;
      var hDib = sourceDocument.GetDibWithoutAnnotations(pageNum, false);
      try
      {
        // Get OCR
        // we don't need 'SoftRedActs but we need untrustable page number
        var textContents = sourceDocument.GetOcrText(pageNum);
        ocrText = GetOcrText(textContents, pageNum, hDib);
        // textContents is disposed only when it was replaced. When it was returned unchanged, the
        // finally block disposes it through ocrText, so it is never disposed twice.
        if (ocrText != textContents)
        {
          textContents.Dispose();
        }

        // Watermark before adding
        _watermark.Apply(hDib);

        var compression = Settings.GetCompression(_trapeze.GetDIBColourType(hDib));
        destinationDocument.AppendPage(sourceDocument, pageNum, DefaultFlags, ocrText, hDib, compression);
      }
      finally
      {
        hDib.Dispose();
        ocrText?.Dispose();
      }
    }

    private OcrText GetOcrText(OcrText existingOcrText, int pageNum, WinHandle hDib)
    {
      switch (_ocrLevel)
      {
        case OcrLevels.Disabled:   // None
          return existingOcrText;
				case OcrLevels.SoftPages:  // Only pages that have no text
					if (existingOcrText.IsEmpty == false)
					{
						return existingOcrText;
					}
					return PerformOcr(hDib, pageNum);
				case OcrLevels.All:        // All pages
          return PerformOcr(hDib, pageNum);
        default:
          Log.Warning($"Unknown OCR level {_ocrLevel}");
          // An unknown OCR level is treated as SoftPages.
          goto case OcrLevels.SoftPages;
      }
    }

    // Here we already have access to the dib (for applying watermark)
    // So we only iterate the subpages to see which pages have no ocr text and need to be OCR'ed
    private void MakePageFileWithoutWatermark(
      TiffDocument sourceDocument, int pageNum, TiffDocument destinationDocument)
    {
      OcrText ocrText = null;
      try
      {
        if (OcrNeeded(sourceDocument, pageNum))
        {
          using (var hDib = sourceDocument.GetDibWithoutAnnotations(pageNum, true))
          {
            ocrText = PerformOcr(hDib, pageNum);
          }
        }

        // Send to the next job
        // Note: Must fix page annotations, but for banding these will be removed later...
        destinationDocument.AppendPage(sourceDocument, pageNum, DefaultFlags, ocrText);
      }
      finally
      {
        ocrText?.Dispose();
      }
    }

    private bool OcrNeeded(TiffDocument sourceDocument, int pageNum)
    {
      switch (_ocrLevel)
      {
				case OcrLevels.Disabled:   // None
          return false;
				case OcrLevels.SoftPages:  // Only pages that have no text
					// The trustable text is checked here, whereas the watermark route reads the
					// text without this flag.
					using (var ocrText = sourceDocument.GetOcrText(pageNum, trustable: true))
					{
						return ocrText.IsEmpty;
					}
				case OcrLevels.All:        // All perform OCR on each page
          return true;
        default:
          Log.Warning($"Unknown OCR level {_ocrLevel}");
          goto case OcrLevels.SoftPages;
      }
    }

    private OcrText PerformOcr(WinHandle hDib, int pageNum)
    {
      try
      {
        return new OcrText(hDib);

    }
      catch (TrapezeException ex)
      {
        Log.Info($"Failed to OCR page {pageNum}: {ex.Message}");
        var message = $"An error occurred recognizing the text on page {pageNum}.\n\nPlease review this page carefully.";
        Notifier.ShowHidableMessage(LogLevels.Information, "Page Text", message, "Failed to perform OCR");

        // A null result is passed on as "no text" to AppendPage.
        return null; // an empty page is suitable in this context.
      }
    }

    private PDFDocument OpenPdfDocument(string filePath, string password)
    {
      return PDFDocument.OpenExisting(filePath, false, password);
    }


    // True if all pages were sent
    private bool SendPdfPages(PDFDocument document)
    {
      var documentComplete = false;

      try
      {
        SendPdfPages(document, out documentComplete);
      }
      catch (Exception ex)
      {
        Log.Error(ex, $"Failed to send pages for job {JobId} for \"{_sourceFilePath}\"");
        var message = $"A problem occurred while redacting \"{Path.GetFileName(_sourceFilePath)}\".\n\n{ex.Message}";
        Notifier.ShowError("Document not Redacted", message);
      }
      finally
      {
        // Ensure the document is released to avoid wrong start problems and to ensure converted pdf can be deleted to avoid 'memory stuffing'
        document.Dispose();

        if (Completed == false)
        {
          // Runs after an exception too, so the tool is always told how sending ended unless it
          // has already completed.
          Tool.AllPagesSent(documentComplete);
        }
      }
      return documentComplete;
    }

    private void SendPdfPages(PDFDocument sourceDocument, out bool documentComplete)
    {
      var colourType = Settings.ColourTypeForPdftoTiff;
      var ditherMode = PDFDocument.DitherMode.NoDither;

      // PDFs converted to Black and White may be dithered
      if (colourType == ColourType.White1Bit || colourType == ColourType.BlackOrWhite1Bit)
      {
        if (Settings.DitherPdfDocument)
        {
          ditherMode = PDFDocument.DitherMode.Dither;
        }
      }

      var totalPages = sourceDocument.PageCount;

      int pageNumber;
      // pageNumber advances by the count returned, which is 1 for a single page and more for a
      // batch.
      for (pageNumber = 1; pageNumber <= totalPages && Completed == false;)
      {
        var nextPage = SendPdfPageOk(sourceDocument, pageNumber, totalPages, colourType, ditherMode); // may be batch or a single page
        // A count of 0 follows a PdfInvalid page that was already reported to the user, so sending
        // stops and the document is incomplete.
        if (nextPage == 0)
        { 
          // Nothing was sent, so stop here
          break;
        }
        pageNumber += nextPage;
      }

      // We've sent all of the pages
      documentComplete = pageNumber > totalPages;
      ShowProgress(documentComplete);
    }

    private int SendPdfPageOk(PDFDocument sourceDocument, int pageNum, int totalPages,
      ColourType colourType, PDFDocument.DitherMode ditherMode)
    {
      var greatestPageSent = 0;
      try
      {
        // A page is sent alone when batching is off, on the last page, or before the batch start
        // page. Batches therefore always begin at or after _batchStart.
        if (_batchLoad == false ||
          pageNum == totalPages ||
          pageNum < _batchStart)
        {
          greatestPageSent = SendSinglePdfPageOk(sourceDocument, pageNum, totalPages, colourType, ditherMode);
        }
        else
        {
          greatestPageSent = SendBatchPdfPagesOk(sourceDocument, pageNum, totalPages, colourType, ditherMode);
        }
      }
      catch (TrapezeException ex)
      {
        if (ex.ErrorCode == TrapezeRRError.PdfInvalid)
        {
          var message = $"Failed to read page {pageNum}.{Environment.NewLine}{sourceDocument} does not conform to the PDF standard.";
          Notifier.ShowError("Cannot Read PDF", message);
        }
        else
        {
          throw;
        }
      }

      return greatestPageSent;
    }

    private int SendSinglePdfPageOk(PDFDocument sourceDocument, int pageNum, int totalPages,
        ColourType colourType, PDFDocument.DitherMode ditherMode)
    {
      var greatestPageSent = 0;
      TiffDocument.ResolutionScale resolution = default;

      // Create a page file from page;
      using (var hDib = sourceDocument.GetDib(pageNum, colourType, ditherMode, true, true, ref resolution))
			{ 
				using (var ocrText = GetOcrText(sourceDocument, pageNum, hDib))
				{
					var pageFilePath = MakePageFile(pageNum, ocrText, hDib, resolution);
					// First time through we launch process
					// Second time we wait for it to respond
					if (pageNum == 1)
					{
						WaitReviewToolResponding();
					}

					// Send to the next job
					Tool.AddPageFile(pageNum, totalPages, pageFilePath);
					greatestPageSent = 1;
				}
			}

      return greatestPageSent;
    }

    private int SendBatchPdfPagesOk(PDFDocument sourceDocument, int pageNum, int totalPages,
        ColourType colourType, PDFDocument.DitherMode ditherMode)
    {
      TiffDocument.ResolutionScale resolution = default;
      var greatestPageSent = 0;

      var batchDestinationFilePath = CreateTempFile(pageNum);
      using (var batchDestinationDocument = TiffDocument.CreateNew(batchDestinationFilePath, true))
      {
        // Order matters. For example, 200 pages with a batch size of 0 gives 20; 50 pages gives 5,
        // raised to 10. At page 195 of 200 only 6 remain, so 6 are sent even though that is under
        // 10. Any size above 40 is capped at 40.
        var pagesLeft = totalPages - pageNum + 1;
        var pagesToBatch = _batchSize;
        if (pagesToBatch == 0)
        {
          pagesToBatch = totalPages / 10; // Sensible default
        }
        if (pagesToBatch < 10)
        {
          pagesToBatch = 10; // Must be at least 10 pages
        }
        if (pagesLeft < pagesToBatch)
        {
          pagesToBatch = pagesLeft; // Adjust for number left
        }
        if (pagesToBatch > 40)
        {
          pagesToBatch = 40; // Can't have more than 40 pages at once
        }
        for (var index = 0; index < pagesToBatch; index++)
        {
          using (var hDib = sourceDocument.GetDib(pageNum + index, colourType, ditherMode, true,
                true, ref resolution))
          {
            using (var ocrText = GetOcrText(sourceDocument, pageNum + index, hDib))
            {
              AddPage(batchDestinationDocument, ocrText, hDib, resolution, _watermark);
            }
          }

          // Counts the pages added so far. If a page throws, the batch file is never sent and the
          // exception propagates.
          greatestPageSent = index + 1;
        }
      }

      // Send to the next job
      Tool.AddPageFile(pageNum, totalPages, batchDestinationFilePath);

      return greatestPageSent;
    }

    // Makes a single page file from a single page (batched or not)
    private string MakePageFile(int pageNum, OcrText ocrText, WinHandle hDib, TiffDocument.ResolutionScale resolution)
    {
      var filePath = CreateTempFile(pageNum);

      // Add the page
      using (var destinationDocument = TiffDocument.CreateNew(filePath, true))
      {
				// Watermark, banding will happen in a later process
        AddPage(destinationDocument, ocrText, hDib, resolution, _watermark);
      }

      return filePath;
    }

    // This is called in two places to do the same thing.
    // Banding is not handled here and happens late.
    private void  AddPage(TiffDocument destinationDocument, OcrText ocrText, WinHandle hDib, 
      TiffDocument.ResolutionScale resolution,  Watermark watermark)
    {
      if (watermark != null)
      {
        watermark.Apply(hDib);
      }

      var compression = Settings.GetCompression(_trapeze.GetDIBColourType(hDib));
      destinationDocument.AppendPage(hDib, compression, ocrText, resolution);
    }

    private OcrText GetOcrText(PDFDocument sourceDocument, int pageNum, WinHandle hDib)
    {
      switch (_ocrLevel)
      {
        case OcrLevels.All:        // Perform for all pages
          return PerformOcr(hDib, sourceDocument, pageNum);
        case OcrLevels.Disabled:   // No ocr required or forced ocr was 'NO'
          // With OCR disabled, the PDF's own text layer is used as it is.
          return sourceDocument.GetOcrText(pageNum);
        case OcrLevels.SoftPages:  // first check the PDF
          var ocrText = sourceDocument.GetOcrText(pageNum);
          if (ocrText.IsEmpty == false)
          {
            return ocrText;
          }
          // Empty PDF text is disposed before OCR produces a replacement.
          ocrText.Dispose();

          return PerformOcr(hDib, sourceDocument, pageNum);
        default:
          Log.Warning($"Unknown OCR level {_ocrLevel}");
          goto case OcrLevels.SoftPages;

      }
    }

    private OcrText PerformOcr(WinHandle hDib, PDFDocument sourceDocument, int pageNum)
    {
      try
      {
        return new OcrText(hDib);
      }
      catch (TrapezeException ex)
      {
        Log.Info($"Failed to OCR PDF page {pageNum}: {ex.Message}");
        Notifier.ShowHidableMessage(LogLevels.Information, "Page Text",
          $"An error occurred recognizing the text on page {pageNum}.\n\nPlease review this page carefully.",
          "Failed to perform OCR");

        // Unlike the TIFF path, a failed OCR falls back to the PDF's own text rather than null.
        return sourceDocument.GetOcrText(pageNum);
      }
    }

    #endregion

    /// <summary>
    /// Wait a few seconds for review tool to come up so it can receive pages quicker
    /// (Not essential since the pages will be buffered until the receiver is up)
    /// </summary>
    private bool WaitReviewToolResponding()
    {
      if (Tool == null)
        return false;

      // The delay doubles: 100, 200, 400, 800, 1600 and 3200 ms, about 6.3 seconds of sleep at
      // most before giving up. Callers ignore the result, because pages are buffered anyway.
      int wait = 100, max = 5000;
      bool success = false;
      while (!(success = Tool.IsResponding) && wait < max)
      {
        Log.Verbose($"Review tool not ready. Waiting {wait} ms before re-checking");
        Thread.Sleep(wait);
        wait *= 2;
      }
      return success;
    }
  }
}

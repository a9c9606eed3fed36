/*
 * Runs one review job from start to finish. Pages arrive from the Document Manager on IPC threads,
 * or a file job's document is opened. The whole document is then auto-redacted by a
 * RedactPageWorker whose callbacks read page sizes and OCR text from the viewer plugin and insert
 * annotations. Once every page is reported redacted, DocumentRedacted enables Finalise and may
 * finalise on its own. Finalising saves a TIFF, optionally saves to ECM, writes reporting data and
 * deletes the source, then reports the job result. The flags _started and _allPagesSent decide
 * when redaction starts, and _jobEnded makes sure closing sends Cancelled only when no result has
 * been sent yet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCL_ECM;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact;
using RapidRedact.RedactPageWorkers;
using RapidRedact.Reporting;
using RapidRedact.SearchTargets;
using RapidRedactShared;

namespace ScanReviewTool
{
    /// <summary>
    /// The Review Tool's window: shows the document of one job in the viewer, auto-redacts it once all of its pages
    /// are in, and finalises it (the redacted file, then "job complete" to the Document Manager).
    /// </summary>
    public class MainReviewForm : Form
    {
        /// <summary>
        /// Passed to RedactAllPages as the redaction generation.
        /// </summary>
        private const int Generation = 1; // one document a window, redacted once

        private readonly ReviewToolCommandLine _cmd;
        private readonly Notifier _notifier;
        private readonly Trapeze _trapeze;
        private readonly TrapezePlugin _trapezePlugin;
        private readonly Label _statusLabel;
        private readonly Button _finaliseButton;
        /// <summary>
        /// Page numbers the worker has reported done. As a set, a page reported twice counts once,
        /// and its size compared with PageCount decides when the document is done.
        /// </summary>
        private readonly HashSet<int> _redactedPages = new HashSet<int>();
        /// <summary>
        /// Set by EndJob and by ShutDown, so that FormClosed reports Cancelled only when no other
        /// result was sent.
        /// </summary>
        private bool _jobEnded;
        private bool _started;           // the licence checked out and the job began
        /// <summary>
        /// With _started, whichever of StartJob and AllPagesSent runs second starts the redaction
        /// of a printer job.
        /// </summary>
        private bool _allPagesSent;
        private bool _canAutoFinalise;   // not when the document is incomplete or its targets unread
        private bool _finalising;        // a finalise runs

        public MainReviewForm(ReviewToolCommandLine cmd)
        {
            _cmd = cmd;
            // Starts from the command line and is only ever turned off, by an incomplete document
            // or unreadable targets.
            _canAutoFinalise = cmd.AutoFinalise;
            _notifier = new MessageBoxNotifier(this);

            Text = $"{DocumentName} - {RapidRedact.RapidRedact.ShortProductName} Review";
            ClientSize = new Size(850, 1000);
            // The client size of 850x1000 is set first, then clamped to the working area, so on a
            // 1920x1040 screen the height becomes at most 1040.
            Rectangle workingArea = Screen.FromRectangle(Bounds).WorkingArea; // the screen the form is on
            Size = new Size(Math.Min(Width, workingArea.Width), Math.Min(Height, workingArea.Height));
            StartPosition = FormStartPosition.CenterScreen;

            // With RightToLeft flow the first control added sits at the right edge, so Finalise is
            // rightmost, followed by Next Page, Previous Page and the status label.
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // Stays disabled until DocumentRedacted enables it.
            _finaliseButton = new Button { Text = "Finalise", Enabled = false, AutoSize = true };
            _finaliseButton.Click += (sender, e) => FinaliseDocument();
            var nextButton = new Button { Text = "Next Page", AutoSize = true };
            nextButton.Click += (sender, e) => _trapezePlugin.Execute(Command.NextPage, false);
            var previousButton = new Button { Text = "Previous Page", AutoSize = true };
            previousButton.Click += (sender, e) => _trapezePlugin.Execute(Command.PreviousPage, false);
            _statusLabel = new Label { Text = "Waiting for the document", AutoSize = true, Padding = new Padding(0, 6, 20, 0) };
            buttonPanel.Controls.AddRange(new Control[] { _finaliseButton, nextButton, previousButton, _statusLabel });
            Controls.Add(buttonPanel);

            // Fills the client area above the button panel and is anchored on all sides, so the
            // viewer grows with the form.
            var pluginPlaceholder = new Panel
            {
                Location = new Point(0, 0),
                Size = new Size(ClientSize.Width, ClientSize.Height - buttonPanel.Height),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            _trapeze = new RapidRedactTrapeze();
            _trapezePlugin = RapidRedact.RapidRedact.MakeTrapezePlugin(this, _trapeze, pluginPlaceholder);
            _trapeze.InitialisePlugin(_trapezePlugin, null, Settings.TrapezePreferencesRoot, RapidRedact.RapidRedact.ProductName);
            _trapezePlugin.ZoomFit = TrapezePlugin.ZoomFitTo.Window;

            Load += MainReviewForm_Load;
            // Aborts any running RedactPageWorker before closing, since its callbacks use the
            // plugin and the form's controls.
            FormClosing += (sender, e) => RedactPageWorker.AbortWorkers();
            FormClosed += MainReviewForm_FormClosed;

            // Invoke and BeginInvoke need a window handle, so forcing one here lets AddPage and
            // AllPagesSent marshal onto the UI thread before Show.
            CreateHandle(); // pages may be sent over IPC before the window shows
        }

        /// <summary>
        /// A file job without a base file name uses the source file name without its extension, so
        /// "letter.tif" gives "letter"; every other job uses BaseFileName.
        /// </summary>
        private string DocumentName => _cmd.Source == Source.File && !_cmd.HasBaseFileName
            ? Path.GetFileNameWithoutExtension(_cmd.SourceFilePath)
            : _cmd.BaseFileName;

        #region Requests from the Document Manager (IPC threads)

        public void AddPage(object sender, AddPageEventArgs e)
        {
            // Blocking Invoke makes the IPC caller wait until the page has been appended to the
            // viewer.
            Invoke(new Action(() =>
            {
                _trapezePlugin.AppendPages(e.FilePath);
                _statusLabel.Text = e.TotalPagesKnown ? $"Received page {e.PageNum} of {e.TotalPages}" : $"Received page {e.PageNum}";
            }));
        }

        public void AllPagesSent(object sender, AllPagesSentEventArgs e)
        {
            Log.Info($"All pages sent ({_trapezePlugin.PageCount} pages), document complete: {e.DocumentComplete}");
            // BeginInvoke lets the IPC thread return at once; the flags below are only ever
            // touched on the UI thread.
            BeginInvoke(new Action(() =>
            {
                _allPagesSent = true;
                // Redaction still runs for an incomplete document; only the automatic finalise is
                // withheld, so the user can still click Finalise.
                if (!e.DocumentComplete)
                {
                    _canAutoFinalise = false;
                    _notifier.ShowWarning("Document Incomplete", $"Not all of the pages of \"{DocumentName}\" were received: the document is incomplete and is not finalised automatically.");
                }
                // If Load has not run yet, StartJob redacts later when it finds _allPagesSent set.
                if (_started)
                {
                    RedactDocument();
                }
            }));
        }

        public void ShowMessage(object sender, ShowMessageEventArgs e)
        {
            BeginInvoke(new Action(() => _notifier.ShowMessage(e)));
        }

        public void GetJobId(object sender, GetJobIdEventArgs e)
        {
            // Answered on the calling IPC thread without marshalling, because it reads only the
            // command line.
            e.JobID = _cmd.JobId;
        }

        public void ShutDown(object sender, ShutDownEventArgs e)
        {
            Log.Info($"Shutting down at the Document Manager's request (force = {e.Force})");
            BeginInvoke(new Action(() =>
            {
                // As a result, FormClosed sends no Cancelled result.
                _jobEnded = true; // the Document Manager ends the job itself
                Close();
            }));
        }

        #endregion

        private void MainReviewForm_Load(object sender, EventArgs e)
        {
            // On a licence failure _started stays false and _jobEnded false, so FormClosed reports
            // the job as Cancelled.
            if (!LicenseHelper.LicenceChecksOutOk(this, _cmd.ShowLicenceMessages))
            {
                Close();
                return;
            }
            StartJob();
        }

        /// <summary>Opens the document of a file job and redacts it; a printer job's pages are redacted once all are in.</summary>
        private void StartJob()
        {
            // Set first, so an AllPagesSent that runs later starts the redaction itself.
            _started = true;
            if (_cmd.Source == Source.File)
            {
                try
                {
                    _trapezePlugin.Open(_cmd.SourceFilePath, false, 0);
                }
                catch (Exception ex)
                {
                    _notifier.ShowError("Open Document", ex, $"Failed to open \"{_cmd.SourceFilePath}\".");
                    // The Fail result is sent before Close, so FormClosed finds _jobEnded set and
                    // sends nothing more.
                    EndJob(JobResult.Fail);
                    Close();
                    return;
                }
                RedactDocument();
            }
            else if (_allPagesSent)
            {
                // A printer job whose pages all arrived before Load is redacted now; otherwise
                // AllPagesSent starts it.
                RedactDocument();
            }
        }

        private void MainReviewForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!_jobEnded)
            {
                EndJob(JobResult.Cancelled);
            }
        }

        #region Auto-redaction

        private void RedactDocument()
        {
            RedactDocument(GetSearchTargets(), SearchTargetsHelper.GetStickyTemplate());
        }

        private void RedactDocument(List<SearchTarget> searchTargets, Template template)
        {
            if (searchTargets == null)
            {
                // Null means the targets file could not be read. The search then goes on with no
                // targets, but the user must finalise.
                _canAutoFinalise = false; // the targets could not be read: the user decides
                searchTargets = new List<SearchTarget>();
            }
            Log.Info($"Auto-redacting {_trapezePlugin.PageCount} pages with {searchTargets.Count} targets and {(template == null ? "no template" : "template " + template.Name)}");
            if (searchTargets.Count == 0 && template == null)
            {
                // Posting DocumentRedacted keeps the same path as PageRedacted; with auto-finalise
                // on, a document with no targets and no template is finalised unredacted.
                BeginInvoke(new Action(DocumentRedacted)); // the worker has nothing to do
                return;
            }

            _statusLabel.Text = "Redacting";
            // The worker calls back into these handlers for page data, OCR text, annotation
            // changes, progress and completion.
            var worker = new RedactPageWorker(_trapezePlugin, ClearPage, RedactPage, GetPageProperties, GetOcrText, GetOcrRects,
                                              InsertRedactionAnnotation, PageRedacted, GetOkToSearchPage, UpdateProgress)
            {
                ShowWarningDelegate = ShowWarning
            };
            // The form learns that redaction is complete from PageRedacted, not from this call
            // returning.
            worker.RedactAllPages(Generation, searchTargets, template);
        }

        /// <summary>The targets of the targets file where the licence allows it, else the saved ones; null if the file cannot be read.</summary>
        private List<SearchTarget> GetSearchTargets()
        {
            // Without a targets file or without the SearchTargets licence, the saved sticky
            // targets are used even if a file was named.
            if (!_cmd.HasTargetsFile || !Feature.SearchTargets.Licensed)
            {
                return SearchTargetsHelper.GetStickySearchTargets();
            }
            return ReadTargetsFile();
        }

        private List<SearchTarget> ReadTargetsFile()
        {
            try
            {
                using (TextReader reader = new StreamReader(_cmd.TargetsFilePath))
                {
                    // The extension is compared case-insensitively, so "TARGETS.CSV" is read as
                    // CSV; any other extension is parsed as XML.
                    if (Path.GetExtension(_cmd.TargetsFilePath).Equals(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        var csv = new SearchTargetCsvHelper(reader, _notifier); // shows its own errors
                        // The CSV helper reports its own errors, so bad CSV returns null without
                        // the generic error below.
                        return csv.BadCsv ? null : csv.SearchTargets;
                    }
                    var xml = new SearchTargetXmlHelper(reader);
                    if (!xml.BadXml)
                    {
                        return xml.SearchTargets;
                    }
                }
                // Reached only for a bad XML file.
                _notifier.ShowError("Redaction Targets", $"The redaction targets file \"{_cmd.TargetsFilePath}\" is not valid.");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) // a folder, or not allowed
            {
                _notifier.ShowError("Redaction Targets", ex, $"Failed to read the redaction targets file \"{_cmd.TargetsFilePath}\".");
            }
            return null;
        }

        private void ClearPage(object sender, ClearPageEventArgs e)
        {
            // Ids are formatted "D" to match the strings stored in each annotation's
            // RedactionTargetId property.
            var targetIds = new HashSet<string>(e.SearchTargets.Select(target => target.Id.ToString("D")));
            // Annotations are read before the page is cleared, then only the survivors are
            // reinserted.
            PageAnnotations annotations = _trapezePlugin.GetAnnotations(e.PageNum);
            _trapezePlugin.ClearAnnotations(e.PageNum);
            foreach (RR_Annotation annotation in annotations)
            {
                // Annotations from the template or from a target being searched again are dropped,
                // so a rerun does not duplicate them. All others, such as those of other targets,
                // are kept.
                if (annotation.Type != Template.RedactionSource && // the template is searched again too
                    !targetIds.Contains(annotation.GetProperty(RR_Annotation.Properties.RedactionTargetId) ?? ""))
                {
                    _trapezePlugin.InsertAnnotation(e.PageNum, annotation);
                }
            }
        }

        private void RedactPage(object sender, RedactPageEventArgs e)
        {
            // The redaction covers the whole page, from (0,0) to the page's width and height, and
            // is marked as coming from the template.
            _trapezePlugin.GetPageProperties(e.PageNum, out int width, out int height, out _, out _);
            // The exemption codes are disposed once the annotation has been inserted.
            using (TrapezeExemptionCodes exCodes = e.Redaction.TrapezeExCodes)
            {
                var annotation = new RR_RectangleRedactionAnnotation(new WinRect(0, 0, width, height), Template.RedactionSource,
                                                                      exCodes, e.Redaction.ExemptionCodes.Count);
                annotation.SetProperty(RR_Annotation.Properties.Name, e.Redaction.Name);
                // Each inserted redaction gets a fresh Guid as its RedactionId.
                annotation.SetProperty(RR_Annotation.Properties.RedactionId, Guid.NewGuid().ToString("D"));
                _trapezePlugin.InsertAnnotation(e.PageNum, annotation);
            }
        }

        private void GetPageProperties(object sender, GetPagePropertiesEventArgs e)
        {
            _trapezePlugin.GetPageProperties(e.PageNum, out int width, out int height,
                                             out TiffDocument.ResolutionScale xResolution, out TiffDocument.ResolutionScale yResolution);
            e.Width = width;
            e.Height = height;
            e.XResolution = xResolution;
            e.YResolution = yResolution;
        }

        private void GetOcrText(object sender, GetOcrTextEventArgs e)
        {
            // Outside 1..PageCount the handler returns with OcrText unset and IsError false, so a
            // request for a page before the first or after the last just gets nothing.
            if (e.OcrTextPageNum < 1 || e.OcrTextPageNum > _trapezePlugin.PageCount)
            {
                return; // no page before the first or after the last
            }

            try
            {
                e.OcrText = _trapezePlugin.GetOcrText(e.OcrTextPageNum).Text;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to get the text of page {e.OcrTextPageNum}");
                // The failure is flagged to the worker instead of the exception escaping the
                // handler.
                e.IsError = true;
            }
        }

        private void GetOcrRects(object sender, GetOcrRectsEventArgs e)
        {
            // Unlike GetOcrText, there is no range check or catch here, so a failure propagates to
            // the worker.
            e.Rectangles = _trapezePlugin.GetOcrText(e.PageNum).GetRectangles(e.Start, e.End);
        }

        private void InsertRedactionAnnotation(object sender, InsertRedactionAnnotationEventArgs e)
        {
            // The plugin's annotation number is handed back to the worker.
            e.AnnotationNum = _trapezePlugin.InsertAnnotation(e.PageNum, e.Annotation);
        }

        private void GetOkToSearchPage(object sender, GetOkToSearchPageEventArgs e)
        {
            // every page of the document is searched
        }

        private void UpdateProgress(object sender, UpdateProgressEventArgs e)
        {
            // Empty messages are ignored, and once every page is counted the label is left for
            // DocumentRedacted's summary; for example, "Searching (3 of 5 pages)".
            if (e.Message.Length > 0 && _redactedPages.Count < _trapezePlugin.PageCount)
            {
                _statusLabel.Text = $"{e.Message} ({_redactedPages.Count} of {e.PageCount} pages)";
            }
        }

        private void ShowWarning(object sender, ShowWarningEventArgs e)
        {
            _notifier.ShowWarning(e.Title, e.Message);
        }

        private void PageRedacted(object sender, PageRedactedEventArgs e)
        {
            _redactedPages.Add(e.PageNum);
            // For a five-page document, the fifth distinct page posts DocumentRedacted exactly
            // once, because later repeats do not change the count.
            if (_redactedPages.Count == _trapezePlugin.PageCount)
            {
                BeginInvoke(new Action(DocumentRedacted));
            }
        }

        private void DocumentRedacted()
        {
            // Counts every rectangle redaction annotation on pages 1..PageCount, whichever source
            // added it.
            int redactions = Enumerable.Range(1, _trapezePlugin.PageCount)
                                       .Sum(pageNum => _trapezePlugin.GetAnnotations(pageNum).OfType<RR_RectangleRedactionAnnotation>().Count());
            Log.Info($"Auto-redaction done: {redactions} redactions on {_trapezePlugin.PageCount} pages");
            _statusLabel.Text = $"{redactions} redactions on {_trapezePlugin.PageCount} pages";
            // Enabled in every case, so an incomplete or unread-targets job can still be finalised
            // by hand.
            _finaliseButton.Enabled = true;
            if (_canAutoFinalise)
            {
                FinaliseDocument();
            }
        }

        #endregion

        #region Finalise

        private async void FinaliseDocument()
        {
            // Once only, though Finalise is clicked again while the ECM save is awaited
            if (_finalising)
            {
                return;
            }
            _finalising = true;

            // The redacted document is always saved as a TIFF file.
            var redactedFile = new RedactedFile(new DestinationType(DestinationMedia.File, DocumentFormats.Tiff));
            if (_cmd.UseDefaultFolders && Feature.DefaultFolders.Licensed)
            {
                redactedFile.ToDefaultFolder(DocumentName);
            }
            else
            {
                // A printer job has no SourceFilePath, so a null folder is passed to
                // GetDefaultFilePath.
                string sourceFolder = _cmd.SourceFilePath == null ? null : Path.GetDirectoryName(Path.GetFullPath(_cmd.SourceFilePath));
                redactedFile.Path = redactedFile.GetDefaultFilePath(DocumentName, sourceFolder);
            }

            _trapezePlugin.SaveAs(redactedFile.Path, out bool failed);
            if (failed)
            {
                _notifier.ShowError("Finalise", $"Failed to save the redacted document \"{redactedFile.Path}\".");
                // The job stays open, so the user can fix the cause and click Finalise again.
                _finalising = false;
                return;
            }
            Log.Info($"Finalised job {_cmd.JobId} to \"{redactedFile.Path}\"");

            // ECM is used only when the origin is an ECM path and the feature is licensed; a
            // failure leaves the saved file in place and the job open.
            if (EcmHelper.IsEcmPath(_cmd.Origin) && Feature.EcmIntegration.Licensed)
            {
                try
                {
                    await SaveToEcm(redactedFile.Path);
                }
                catch (Exception ex)
                {
                    _notifier.ShowError("Finalise", ex, $"Failed to save the redacted document to ECM ({_cmd.Origin}).");
                    _finalising = false;
                    return;
                }
            }

            if (Settings.SaveReportingData && Feature.Reporting.Licensed)
            {
                // Reporting errors are only logged inside WriteReportingRecord, so finalising goes
                // on.
                WriteReportingRecord();
            }

            // The source is deleted only after the save, and any ECM save, have succeeded; printer
            // jobs have no source file to delete.
            if (_cmd.ThenDelete && _cmd.SourceFilePath != null)
            {
                FileHelper.DeleteFile(_cmd.SourceFilePath);
            }

            // Success is sent before Close, so FormClosed does not also send Cancelled.
            EndJob(JobResult.Success);
            Close();
        }

        /// <summary>Saves the redacted document to ECM, linked to the record it was made from, and tells the record's project.</summary>
        private async Task SaveToEcm(string redactedFilePath)
        {
            // The original is fetched by the object id taken from Origin, then the definitions are
            // loaded before GetDefinitionId is evaluated for the save.
            EcmDocument original = await EcmHelper.EcmInstance.GetDocument(EcmHelper.GetObjectId(_cmd.Origin));
            await EcmHelper.LoadRedactDefinitions();
            string documentId = await EcmHelper.SaveDocument(original, redactedFilePath, EcmHelper.DocumentConfig.Redacted,
                                                             EcmHelper.GetDefinitionId(EcmHelper.RedactedDefinitionName));
            Log.Info($"Saved the redacted document of {_cmd.Origin} to ECM as {documentId}");
            // The completion notice is sent only after SaveDocument has returned an id.
            CompletionMonitor.SendNotification(_cmd.Origin, false);
        }

        /// <summary>Adds the finalised document to the reporting data (file, pages, redactions, date).</summary>
        private void WriteReportingRecord()
        {
            try
            {
                var record = new ReportRecord
                {
                    FilePath = _cmd.SourceFilePath ?? DocumentName,
                    Pages = _trapezePlugin.PageCount,
                    Redactions = Enumerable.Range(1, _trapezePlugin.PageCount)
                                           .Sum(pageNum => _trapezePlugin.GetAnnotations(pageNum).OfType<RR_RectangleRedactionAnnotation>().Count()),
                    Date = DateTime.Now
                };
                record.Write(Settings.ReportingDataFolderPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to write the reporting data of job {_cmd.JobId} to \"{Settings.ReportingDataFolderPath}\"");
            }
        }

        private void EndJob(JobResult result)
        {
            // Set before the call, so a failed notification still stops FormClosed from sending
            // another result.
            _jobEnded = true;
            try
            {
                // Failures are logged and not rethrown, so the Close that follows each call still
                // runs.
                new DocumentManagerInvocation(_notifier).JobComplete(_cmd.JobId, result);
                Log.Info($"Told the Document Manager job {_cmd.JobId} ended: {result}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to tell the Document Manager job {_cmd.JobId} ended: {result}");
            }
        }

        #endregion
    }
}

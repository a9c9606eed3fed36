using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact;

namespace CommandLineLauncher.Actions
{
    /// <summary>
    /// Sends one record to the Document Manager, either as a project (ECM or Content Manager) or as
    /// a document file fetched to disk.
    /// </summary>
    internal class RedactRecordAction : ILauncherAction
    {
        private string _docOrigin;
        private readonly Trapeze _trapeze;
        private readonly TrapezePlugin _trapezePlugin;
        private bool _executed;
        private bool _successful;
        private NonFileDocRetrievedEventArgs _docRetrieveEvent;
        private bool _thenDelete;
        private const string _urlProtocol = "redact://";

        public RedactRecordAction(LauncherCommandLine cmd, Trapeze trapeze, TrapezePlugin trapezePlugin)
        {
            _docOrigin = cmd.Origin.StartsWith(_urlProtocol) ? cmd.Origin.Substring(_urlProtocol.Length) : cmd.Origin;
            _trapeze = trapeze;
            _trapezePlugin = trapezePlugin;
        }
        #region ILauncherAction Members

        public string Description
        {
            get
            {
                StringBuilder b = new StringBuilder("Redact record ");
                // The outcome is shown only once ExecuteAsync has started.
                if (_executed)
                {
                    b.Append(_successful ? " - done" : " - failed");
                }

                b.Append("\n");
                return b.ToString();
            }
        }

        /// <summary>
        /// Execute the action 
        /// </summary>
        /// <param name="parent">A form to parent any windows opened by the action.</param>
        /// <param name="notifier">The Notified to be used for all notifications during the action.</param>
        public void Execute(Form parent, Notifier notifier)
        {
            // This action only runs through ExecuteAsync; this method always throws.
            throw new NotImplementedException("RedactRecordAction must use ExecuteAsync");
        }

        public async System.Threading.Tasks.Task ExecuteAsync(Form parent, Notifier notifier)
        {
            try
            {
                // Set first, so Description reports a failure even when an exception follows.
                _executed = true;

                // Create the object that we will use to communicate with Document Manager
                DocumentManagerInvocation documentManager = new DocumentManagerInvocation(notifier);

                // If the _docOrigin is an ECM one then we must send it to the DocumentManager as a project
                if (EcmHelper.IsEcmPath(_docOrigin))
                {
                    string objectId = EcmHelper.GetObjectId(_docOrigin);

                    // Only ECM files and folders go as a project; any other ECM object falls
                    // through and is fetched as a file.
                    if (EcmHelper.IsFile(objectId) || EcmHelper.IsFolder(objectId))
                    {
                        SendProject(parent, ProjectSourceType.ECM, objectId, documentManager);

                        _successful = true;
                        return;
                    }
                }

                // If the _docOrigin is a Content Manager one then we must send it to the DocumentManager as a project
                if (ContentManagerHelper.IsContentManagerPath(_docOrigin))
                {
                    string objectId = ContentManagerHelper.GetObjectId(_docOrigin);

                    // Projects and non-electronic records go as a project; electronic records fall
                    // through and are fetched as a file.
                    if (ContentManagerHelper.IsProject(objectId) || !ContentManagerHelper.IsElectronic(objectId))
                    {
                        SendProject(parent, ProjectSourceType.ContentManager, objectId, documentManager);

                        _successful = true;
                        return;
                    }
                }

                // Create the temporary file for the document that we want to redact
                string filePath = await MakeDocumentFile(_docOrigin);

                // process the document using the application, if it exists, associated with that folder and file type, if any
                ProcessingMethod method = Document.GetProcessingMethod(filePath, _trapeze);

                // Send the document to the DocumentManager application.
                // The application is responsible for deleting the file when it is no longer required
                SendDoc(parent, filePath, method, documentManager);

                // Reached only after the document has been handed to the Document Manager without
                // an exception.
                _successful = true;
            }
            catch (Exception x)
            {
                _successful = false;
                string advice = string.Format(
                    "{0} cannot open the document \"{1}\".\n\nPlease open this document in the program that created it and print to the {0} printer.\nThis will open the file in {0}.",
                    ProductInfo.Product, _docOrigin);

                notifier.ShowError("Cannot Open Document", x, advice);
            }
        }
        #endregion

        private async System.Threading.Tasks.Task<string> MakeDocumentFile(string docOrigin)
        {
            Log.Verbose(string.Format("Making a document file from origin \"{0}\"", docOrigin), 1);
            // Files are deleted after use by default; only the Trapeze path can clear this, from
            // the event's IsTempFile.
            _thenDelete = true;

            // we can get document from ECM
            if (EcmHelper.IsEcmPath(docOrigin))
            {
                // ECM is checked before Content Manager, in the same order as in ExecuteAsync.
                return await MakeECMDocumentFile();
            }

            // we can get document from Content Manager
            if (ContentManagerHelper.IsContentManagerPath(docOrigin))
            {
                return MakeContentManagerDocumentFile();
            }

            // otherwise get the document from the Trapeze document system
            return MakeTrapezeDMSDocumentFile(docOrigin);
        }

        private string MakeContentManagerDocumentFile()
        {
            if (!Feature.ContentManagerIntegration.Licensed)
            {
                throw new Exception("Content Manager integration is not licensed");
            }

            // The Content Manager config file option is specifically for the DocumentManager. 
            // Set the doc version to the default options (i.e. standard PDF).
            ContentManagerHelper.DocumentConfig = ContentManagerHelper.DefaultConfig;
            ContentManagerHelper.SaveConfig(ContentManagerHelper.DocumentConfig, ContentManagerHelper.DocumentConfigFilePath);

            // get the document ID from the schema
            string documentId = ContentManagerHelper.GetObjectId(_docOrigin);

            if (string.IsNullOrEmpty(documentId))
            {
                throw new Exception("Failed to retrieve Content Manager document, no ID supplied");
            }

            string filePath = ContentManagerHelper.MakeDocumentFile(documentId, true);

            if (!File.Exists(filePath))
            {
                throw new Exception("Failed to retrieve ECM document");
            }

            // Use the Content Manager path as the document origin from now on
            _docOrigin = ContentManagerHelper.MakeContentManagerPath(documentId);

            return filePath;
        }

        private async System.Threading.Tasks.Task<string> MakeECMDocumentFile()
        {
            if (!Feature.EcmIntegration.Licensed)
            {
                throw new Exception("ECM integration is not licensed");
            }

            // The ECM config file option is specifically for the DocumentManager. 
            // Set the doc version to the default options (i.e. standard PDF).
            EcmHelper.DocumentConfig = EcmHelper.DefaultConfig;
            EcmHelper.SaveConfig(EcmHelper.DocumentConfig, EcmHelper.DocumentConfigFilePath);

            // get the document ID from the schema
            string documentId = EcmHelper.GetObjectId(_docOrigin);

            if (string.IsNullOrEmpty(documentId))
            {
                throw new Exception("Failed to retrieve ECM document, no Id supplied");
            }

            string filePath = await EcmHelper.MakeDocumentFile(documentId);

            if (!File.Exists(filePath))
            {
                throw new Exception("Failed to retrieve ECM document");
            }

            // Use the ECM path as the document origin from now on
            _docOrigin = EcmHelper.MakeEcmPath(documentId);

            return filePath;
        }

        private string MakeTrapezeDMSDocumentFile(string docOrigin)
        {
            // in case of electronic records
            // register for back-end non-file doc retrieval
            _trapezePlugin.NonFileDocRetrievedEvent += trapezePlugin_NonFileDocRetrievedEvent;
            try
            {
                try
                {
                    InitialiseTpzDocumentSystem();

                    // Try to open the document. This will not open the doc,
                    // rather it raises an event with the document in a temp file.
                    // The parameters to use here are:
                    //   the document to open
                    //   auto open
                    //   database index.
                    _docRetrieveEvent = null;

                    // The handler must set _docRetrieveEvent during this call. It is cleared just
                    // before, so a value from an earlier call is never used.
                    if (_trapezePlugin.OpenOk(docOrigin, true, 0))
                    {
                        // True means the open went ahead without the handler cancelling it, so the
                        // document is closed again.
                        Log.Warning("Opening of non-file document was not cancelled", 1);
                        _trapezePlugin.CloseDocument(false);
                    }

                    // If this did not raise an exception then return the event's file path
                    if (_docRetrieveEvent == null)
                    {
                        throw new Exception("Failed to retrieve non-file document.");
                    }

                    // The only place this can become false: a file that is not temporary is left
                    // for the Document Manager to keep.
                    _thenDelete = _docRetrieveEvent.IsTempFile;
                    string filePath = _docRetrieveEvent.FilePath;

                    // set the extension to the extension of the native format
                    string extension = _trapeze.GetFileExtensionFromDocOrigin(docOrigin);
                    // Moves the file to a unique name with the native extension. For example,
                    // "C:\tmp\abc.tmp" with ".docx" becomes "C:\tmp\abc.docx", or a unique variant
                    // of it.
                    string output = ChangeExtension(filePath, extension);

                    Log.Info($"Made document file successfully as \"{output}\"", 1);
                    return output;
                }
                catch (Exception x)
                {
                    // Logged here and rethrown, so ExecuteAsync shows the error to the user.
                    Log.Info("Failed to make document file. " + x.Message, 1);
                    throw;
                }
            }
            finally
            {
                _trapezePlugin.NonFileDocRetrievedEvent -= trapezePlugin_NonFileDocRetrievedEvent;
            }
        }
        private void trapezePlugin_NonFileDocRetrievedEvent(object sender, NonFileDocRetrievedEventArgs e)
        {
            // The comparison is exact and ordinal; events for any other origin are ignored and
            // leave the open uncancelled.
            if (e.DocOrigin != _docOrigin)
            {
                Log.Warning($"Redact record: Retrieved \"{e.DocOrigin}\" when expecting \"{_docOrigin}\"", 1);
                return;
            }

            // Since we are not opening, we need to cancel
            e.CancelOpen(false);
            _docRetrieveEvent = e;

            Log.Verbose($"Received: {e}", 1);
        }
        private static string ChangeExtension(string oldFilePath, string newExtension)
        {
            string dir = Path.GetDirectoryName(oldFilePath);
            string oldFileTitle = Path.GetFileNameWithoutExtension(oldFilePath);
            string newFilePath = FileHelper.CreateUniqueFilePath(dir, oldFileTitle + newExtension);
            FileHelper.DeleteFile(newFilePath);
            // File.Move throws if the destination already exists.
            File.Move(oldFilePath, newFilePath);
            return newFilePath;
        }

        #region Trapeze DocumentManager

        private void InitialiseTpzDocumentSystem()
        {
            // if the folder is set up to use TRIM
            Trapeze.DocumentSystems documentSystem = _trapeze.GetDocumentSystem(_docOrigin);

            // Only TRIM is supported; every other document system throws.
            switch (documentSystem)
            {
                case Trapeze.DocumentSystems.TRIM:
                    InitialiseTrim();
                    break;
                case Trapeze.DocumentSystems.SharePoint:
                    throw new Exception("Cannot redact document, SharePoint is not supported");
                case Trapeze.DocumentSystems.None:
                    throw new Exception("Cannot redact document, document ID is not a known format");
                default:
                    throw new Exception($"Cannot redact document, {documentSystem} is not supported");
            }
        }
        #endregion

        #region TRIM

        private void InitialiseTrim()
        {
            Log.Verbose("Initialising TRIM", 1);

            if (!_trapezePlugin.TrimIsConfigured)
            {
                throw new Exception("Cannot redact the TRIM document. TRIM is not configured.");
            }

            if (!_trapeze.TrimIsAvailable)
            {
                throw new Exception("Cannot redact the TRIM document. TRIM is not available.");
            }

            Log.Verbose("Initialised TRIM successfully", 1);
        }
        #endregion

        #region Send to processing app

        /// <summary>
        /// Send the document to the external processing system.
        /// </summary>
        /// <param name="owner">A form to own any windows opened.</param>
        /// <param name="filePath">The document file to send.</param>
        private void SendDoc(Form owner, string filePath, ProcessingMethod method, DocumentManagerInvocation documentManager)
        {
            int jobNumber;
            // File and Hybrid go straight to the Document Manager; Printer goes through the
            // virtual printer.
            switch (method)
            {
                case ProcessingMethod.File:
                case ProcessingMethod.Hybrid:
                    jobNumber = SendToDocumentManager(owner, filePath, method, documentManager);
                    break;

                case ProcessingMethod.Printer:
                    jobNumber = SendViaPrinter(owner, filePath, method, documentManager);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown processing method");
            }

            Log.Info($"Started job No. {jobNumber} successfully", 1);
        }

        private int SendToDocumentManager(Form owner, string filePath, ProcessingMethod method, DocumentManagerInvocation documentManager)
        {
            // Go direct to the processing application with the file and method
            Log.Verbose($"Starting {method} method job", 1);

            return documentManager.RedactRecord(owner, AllowedDests, _docOrigin, filePath, _thenDelete);
        }

        private int SendViaPrinter(Form owner, string filePath, ProcessingMethod method, DocumentManagerInvocation documentManager)
        {
            // Go via virtual printer driver to allow more control over job setup
            Log.Verbose($"Starting {method} method job using {ProductInfo.Product} printer", 1);

            // The job is created before printing, so its number is available to cancel it if
            // printing fails.
            int jobNumber = documentManager.RedactRecordFromPrinter(owner, AllowedDests, _docOrigin, filePath, _thenDelete);

            // send the job to the virtual printer
            // this will cause the printer driver to change the job status
            if (!RapidRedactPrinter.TryPrint(filePath))
            {
                documentManager.CancelPrinterJob(jobNumber);
                throw new Exception($"Could not automatically send the document to the {ProductInfo.Product} printer.");
            }

            return jobNumber;
        }
        #endregion

        #region Utility Functions

        private DestTypes AllowedDests => DestTypes.Trim | DestTypes.Ecm | DestTypes.TRAPEZE | DestTypes.File;
        #endregion

        private void SendProject(Form owner, ProjectSourceType sourceType, string sourceData, DocumentManagerInvocation documentManager)
        {
            Log.Verbose("RedactRecordAction-SendProject", 1);

            documentManager.RedactProject(owner, sourceType, sourceData);
        }
    }
}

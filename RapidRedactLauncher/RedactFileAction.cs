/*
 * Launcher action that sends one file for redaction. Execute checks that the file exists and
 * passes project files straight to the document manager. For any other file it asks Document for a
 * processing method, then either submits the file directly or registers a printer job and prints
 * the file. Every exception in these steps is caught in Execute, marked as a failure and reported
 * through the notifier, with a message suggesting the user print from the program that created the
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact;

namespace CommandLineLauncher
{
    class RedactFileAction : ILauncherAction
    {
        private readonly string _filePath;
        private readonly Trapeze _trapeze;
        private readonly string _password;
        private readonly string _targetsFilePath;
        private readonly bool _thenDelete;
        private bool _executed, _successful;

        /// <summary>
        /// Copies every option from the command line at construction, so Description and Execute
        /// use the values as they were parsed.
        /// </summary>
        public RedactFileAction(LauncherCommandLine cmd, Trapeze trapeze)
        {
            this._filePath = cmd.SourceFilePath;
            this._targetsFilePath = cmd.TargetsFilePath;
            this._thenDelete = cmd.ThenDelete;
            this._password = cmd.Password;
            this._trapeze = trapeze;
        }

        public string Description
        {
            get
            {
                // The presence of a password alone selects the "secure file" wording. With a
                // targets file and delete set, a successful run reads "Redact file a.pdf - done",
                // followed by "  using targets t.txt" and "  then delete" on their own lines. A
                // trailing newline, together with MainForm's AppendLine, leaves a blank line
                // between actions.
                StringBuilder desc = new StringBuilder(this._password == null ? "Redact file " : "Redact secure file ");
                desc.Append(Path.GetFileName(this._filePath));

                if (this._executed)
                    desc.Append(this._successful ? " - done" : " - failed");

                if (this._targetsFilePath != null)
                    desc.AppendFormat("\n  using targets {0}", this._targetsFilePath);

                if (this._thenDelete)
                    desc.Append("\n  then delete");

                desc.Append("\n");

                return desc.ToString();
            }
        }

        public void Execute(Form parent, Notifier notifier)
        {
            try
            {
                // Set before any check, so a missing file or any later failure still shows
                // "failed" rather than no outcome.
                this._executed = true;

                if (!File.Exists(this._filePath))
                {
                    throw new FileNotFoundException("File not found, has the file been deleted?", this._filePath);
                }

                DocumentManagerInvocation documentManager = new DocumentManagerInvocation(notifier);

                // The extension test ignores case, so "Case.REDACTPROJ" is also sent as a project,
                // using its absolute path.
                if (Path.GetExtension(this._filePath).ToLower() == ".redactproj")
                {
                    this.SendProject(parent, ProjectSourceType.FileSystem, Path.GetFullPath(this._filePath), documentManager);
                    this._successful = true;
                    return;
                }

                ProcessingMethod method = Document.GetProcessingMethod(this._filePath, this._trapeze);
                this.SendDoc(parent, method, documentManager);
                this._successful = true;
            }
            catch (Exception ex)
            {
                this._successful = false;

                const string ErrorText = "{0} cannot open the file \"{1}\".\n\nPlease open this file in the program that created it and print to the {0} printer.\nThis will open the file in {0}.";
                notifier.ShowError("Cannot Open Document", ex, string.Format(ErrorText, "Rapid Redact", Path.GetFileName(this._filePath)));
            }
        }

        public async Task ExecuteAsync(Form owner, Notifier notifier)
        {
            Execute(owner, notifier);
        }


        /// <summary>
        /// File and Hybrid take the same direct route. Any other value throws, and Execute reports
        /// that as a failure.
        /// </summary>
        private void SendDoc(Form owner, ProcessingMethod method, DocumentManagerInvocation documentManager)
        {
            Log.Verbose($"Starting file {method} job");

            switch (method)
            {
                case ProcessingMethod.File:
                case ProcessingMethod.Hybrid:
                    this.SendDocDirect(owner, documentManager);
                    break;

                case ProcessingMethod.Printer:
                    this.SendDocViaPrinter(owner, documentManager);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("method", method, "Unknown processing method");
            }
        }

        private void SendDocDirect(Form owner, DocumentManagerInvocation documentManager)
        {
            // The password, the delete-after option and the targets file are all handed to the
            // document manager here, and nothing is deleted by this method on this route.
            int jobId = documentManager.RedactFile(owner, DestTypes.All, this._filePath, false, this._password, false, this._thenDelete, this._targetsFilePath);

            Log.Info($"Started job No. {jobId} successfully");
        }

        private void SendDocViaPrinter(Form owner, DocumentManagerInvocation documentManager)
        {
            if (this._password != null)
                Log.Info("Provided password not used because the document was sent via the Rapid Redact printer.");

            // The printer job is registered before printing. If printing fails the job is
            // cancelled and the thrown exception goes to Execute's handler, so the file is not
            // deleted.
            int jobId = documentManager.RedactFileFromPrinter(owner, DestTypes.All, this._filePath, false, this._targetsFilePath, this._thenDelete);
            if (!RapidRedactPrinter.TryPrint(this._filePath))
            {
                documentManager.CancelPrinterJob(jobId);

                throw new Exception("Could not automatically send the document to the Rapid Redact printer.");
            }

            // if the temporary file is to be left to the producer, delete it now
            if (this._thenDelete)
                FileHelper.DeleteFile(this._filePath);

            Log.Info($"Started job No. {jobId} successfully");
        }

        /// <summary>
        /// Returns no job id and checks no result; the caller marks success once RedactProject
        /// returns without throwing.
        /// </summary>
        private void SendProject(Form owner, ProjectSourceType sourceType, string sourceData, DocumentManagerInvocation documentManager)
        {
            Log.Verbose("RedactFileAction-SendProject");

            documentManager.RedactProject(owner, sourceType, sourceData);
        }
    }
}

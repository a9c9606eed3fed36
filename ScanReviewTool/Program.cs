/*
 * Entry point of a separate process that reviews one redaction job. It first sets up logging, the
 * registry locations for sticky values and once-per-day activities, and the theme. It then parses
 * the command line, builds the main form and hands five of the form's methods to ReviewToolProxy
 * as the IPC server's handlers. Application.Run then blocks until the form closes. A command-line
 * error is shown without being logged, and any other exception is both logged and shown. Both
 * catches swallow the exception, so Main always reaches the final LogAnyLeaks call.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_CommandLine;
using OCL_Logging;
using OCL_Persist;
using OCL_UI;
using RapidRedact;

namespace ScanReviewTool
{
    static class Program
    {
        /// <summary>
        /// The Review Tool: started by the Document Manager for one redaction job,
        /// e.g. <c>ScanReviewTool.exe 7 /destinations "File" [/autofinalise] [/defaultfolders] [/targetsfile ".."] /file ".." [/delete]</c>
        /// or <c>ScanReviewTool.exe 7 /destinations "File" /printer /basefilename ".."</c> (pages then arrive over IPC).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Log.ModuleName = "Review Tool";
            Log.Level = Settings.LoggingLevel;
            // The Conditional attribute removes this call from builds without the DEBUG symbol, so
            // in those builds AlertLevel is left as it was.
            DebugSettings();

            // Both registry paths are set here, before the form is built, so that anything the
            // form reads from them already has its location.
            StickyValue.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Sticky Values");
            OncePerDay.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Activities");

            Color accentColour = Color.FromArgb(255, 46, 191, 186);
            Color secondaryAccentColour = Color.FromArgb(255, 14, 176, 170);
            // The light/dark setting picks the base theme. The theme is initialised before any
            // form is created.
            Theme.Initialize(Settings.LightTheme ? DefaultTheme.Light : DefaultTheme.Dark, accentColour, secondaryAccentColour);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // A CommandLineException from parsing or from building the form goes to the first
                // catch, which shows a message but writes no log entry.
                ReviewToolCommandLine cmd = new ReviewToolCommandLine(args);
                Log.Info($"Review Tool started for job {cmd.JobId} ({cmd.Source})");

                MainReviewForm form = new MainReviewForm(cmd);
                // The form must exist before registration, because its methods are the handlers
                // that the IPC server calls.
                ReviewToolProxy.RegisterServer(form.AddPage, form.AllPagesSent, form.ShowMessage, form.GetJobId, form.ShutDown);
                Application.Run(form);
                Log.Info("Review Tool shutting down normally");
            }
            catch (CommandLineException clEx)
            {
                Notifier.ShowError("Review Tool", clEx, "The Review Tool cannot open the document.", Notifier.NoOwner);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure in Review Tool.");
                Notifier.ShowError("Review Tool", ex, "An error occurred, the document will now close.", Notifier.NoOwner);
            }

            OCL_Trapeze.Trapeze.LogAnyLeaks();
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugSettings()
        {
            Log.AlertLevel = LogLevels.Warning;
        }
    }
}

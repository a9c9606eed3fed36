/*
 * Starts the Document Manager. It first points logging and the registry-backed persistence helpers
 * at the product's registry root. It then exits if another copy is already running; otherwise it
 * runs the main form with the command-line arguments until that form closes. Any failure escaping
 * the form is logged and shown before the program ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using RapidRedact;
using RapidRedact.Processes;

namespace DocMgr
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Initialize Log
            Log.ModuleName = "Document Manager";
            // Reading the level from the registry falls back to the default when the value is
            // missing or unreadable, so logging is configured before anything else can fail.
            Log.Level = Settings.LoggingLevel;
            try
            {
                // Initialize Persist
                StickyValue.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, @"Sticky Values");
                OncePerDay.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, @"Activities");

                // Both calls must come before the first window is created, and
                // SetCompatibleTextRenderingDefault throws if they do not, so they precede the
                // instance check and the form.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Process otherProcess = ProcessLauncher.GetOtherInstanceOfThisProgram();
                // A second copy leaves at once; this return also skips the leak check at the end
                // of Main.
                if (otherProcess != null)
                {
                    Log.Info($"Shutting down, deferring to already-running Document Manager ({otherProcess.Id})");
                    return;
                }

                // Blocks until the main form closes.
                Application.Run(new MainDocMgrForm(new DocMgrCommandLine(args)));

                Log.Info("Document Manager shutting down normally");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure in Document Manager.");
                // NoOwner is used because the main form may already be gone when the error is
                // shown.
                Notifier.ShowError("Document Manager", ex, "An error occurred, the Document Manager will now shut down.", Notifier.NoOwner);
            }

            // Reached after a normal shutdown or a caught failure, but not after deferring to
            // another instance.
            Trapeze.LogAnyLeaks();
        }
    }
}

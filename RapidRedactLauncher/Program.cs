/*
 * Entry point that configures logging, the registry locations for persisted values, the UI theme
 * and visual styles, then runs MainForm until it closes. Errors escaping the form are logged or
 * shown with no owner window, since by then the form is gone.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_CommandLine;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using OCL_UI;
using RapidRedact;

namespace CommandLineLauncher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Set up logging
            Log.ModuleName = "Command-line Launcher";
            Log.Level = Settings.LoggingLevel;

            // DebugSettings is marked Conditional("DEBUG"), so this call is removed from builds
            // without the DEBUG symbol and the alert level is left unchanged.
            DebugSettings();

            StickyValue.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Sticky Values");
            OncePerDay.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Activities");

            Color accentColour = Color.FromArgb(255, 46, 191, 186);
            Color secondaryAccentColour = Color.FromArgb(255, 14, 176, 170);
            Theme.Initialize(Settings.LightTheme ? DefaultTheme.Light : DefaultTheme.Dark, accentColour, secondaryAccentColour);

            Log.Verbose($"ECM integration default config version: {EcmHelper.DefaultConfig.Version}");
            Log.Verbose($"ECM integration document config version: {EcmHelper.DocumentConfig.Version}");
            Log.Verbose($"CM integration default config version: {ContentManagerHelper.DefaultConfig.Version}");
            Log.Verbose($"CM integration document config version: {ContentManagerHelper.DocumentConfig.Version}");

            // Both calls must happen before any form is created, which is why they precede the
            // construction of MainForm.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Run blocks until MainForm closes. ContentManagerHelper's connection is disposed
                // only on this normal path, not after an exception.
                Application.Run(new MainForm(args));
                Log.Info("Command Line Launcher shutting down normally", 1);
                // Ensure connection to Content Manager is properly closed
                ContentManagerHelper.DisposeConnection();
            }
            catch (CommandLineException clEx)
            {
                // Only command-line errors that escape MainForm's own handling reach here, and
                // they are shown to the user without being logged.
                Notifier.ShowError("Launcher", clEx, "Failed to redact file.", Notifier.NoOwner);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure in Command-line Launcher.");

                Notifier.ShowError("Launcher", ex, "An error occurred when launching the document for redaction.", Notifier.NoOwner);
            }
        }

        [Conditional("DEBUG")]
        static void DebugSettings()
        {
            Log.AlertLevel = LogLevels.Warning;
        }
    }
}

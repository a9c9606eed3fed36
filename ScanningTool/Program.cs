/*
 * Configures logging, the registry locations for persisted values and the colour theme, then runs
 * the main scanning form on the WinForms message loop. Logging is set up first so that every later
 * step, including failures, can be logged. The theme is initialised before any form exists, so
 * controls can read it when they load. An exception escaping the form is logged and reported to
 * the user. The leak check then runs whichever way the form ended.
 */
using OCL_Trapeze;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ScanningTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            OCL_Logging.Log.ModuleName = "Scanning Tool";
            OCL_Logging.Log.Level = RapidRedact.Settings.LoggingLevel;
            // The Conditional attribute removes this call from non-DEBUG builds, so release builds
            // keep the configured alert level.
            DebugSettings();

            OCL_Persist.StickyValue.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Sticky Values");
            OCL_Persist.OncePerDay.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, "Activities");

            // Alpha 255 makes both accent colours fully opaque.
            Color accentColour = Color.FromArgb(255, 46, 191, 186);
            Color secondaryAccentColour = Color.FromArgb(255, 14, 176, 170);
            OCL_UI.Theme.Initialize(RapidRedact.Settings.LightTheme ? OCL_UI.DefaultTheme.Light : OCL_UI.DefaultTheme.Dark, accentColour, secondaryAccentColour);

            // Both calls must come before the first window is created;
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                Application.Run(new MainScanningForm());
                OCL_Logging.Log.Info("Scanning Tool shutting down normally");
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Failed to run Scanning Tool.");
                RapidRedact.Notifier.ShowError("Scanning Tool", "An error occurred, the document will now close.", RapidRedact.Notifier.NoOwner);
            }

            // Reached both after a normal shutdown and after a caught exception.
            OCL_Trapeze.Trapeze.LogAnyLeaks();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugSettings()
        {
            OCL_Logging.Log.AlertLevel = OCL_Logging.LogLevels.Info;
        }
    }
}

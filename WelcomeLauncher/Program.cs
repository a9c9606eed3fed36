/*
 * Sets up the launcher's logging, registry locations, colour theme and visual styles, then runs
 * the main welcome window, or hands over to an instance that is already running. Diagnostic mode
 * raises logging to its most detailed level and starts a separate helper program before anything
 * else is set up. The single-instance check comes only after the theme and text-rendering defaults
 * are applied. On a normal exit the content-manager connection is disposed. Any exception is
 * logged and shown to the user. The leak report at the end runs after both of these outcomes, but
 * not when the program defers to another instance.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OCL_Licensing;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;
using OCL_UI;
using RapidRedact;
using RapidRedact.Processes;

namespace WelcomeLauncher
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
            Log.ModuleName = "Welcome Launcher";
            // The level from settings applies at first; diagnostic mode below overrides it with
            // Spam.
            Log.Level = Settings.LoggingLevel;
            try
            {
                // Command line
                var cmdLine = new WelcomeLauncherCommandLine(args);

		        // Diagnostic Mode startup
                if (cmdLine.DiagnosticMode)
                {
                    Log.Level = LogLevels.Spam;
                    LaunchCSI();
                }

                // Initialize Persist
                StickyValue.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, @"Sticky Values");
                // Both persistence classes are pointed at subkeys of the product's registry root
                // before any window can read or write sticky values or daily activities.
                OncePerDay.RegistryKeyPath = Path.Combine(RapidRedact.RapidRedact.RegistryRoot, @"Activities");

                // Activate theme here as early as is feasible in application initialization phase.
                // This ensures that the correct colours are used when painting Controls.
                var accentColour = Color.FromArgb(255, 46, 191, 186);
                var accentColourHover = Color.FromArgb(255, 14, 176, 170);
                // Settings.LightTheme picks the light or dark base theme; both use the same accent
                // and hover colours.
                Theme.Initialize(Settings.LightTheme ? DefaultTheme.RapidRedactLight : DefaultTheme.RapidRedactDark, accentColour, accentColourHover);

                // Log Default Configs Version
                Log.Verbose($"ECM integration default config version: {EcmHelper.DefaultConfig.Version}");
                Log.Verbose($"ECM integration document config version: {EcmHelper.DocumentConfig.Version}");        
                Log.Verbose($"CM integration default config version: {ContentManagerHelper.DefaultConfig.Version}");
                Log.Verbose($"CM integration document config version: {ContentManagerHelper.DocumentConfig.Version}");

                // Startup code that creates a main window.
                Application.EnableVisualStyles();
                // WinForms requires this call before the first window is created, so it has to
                // come before the MainWelcomeForm is constructed.
                Application.SetCompatibleTextRenderingDefault(false);

                // Because this check follows the diagnostic branch, a second launch in diagnostic
                // mode still starts the helper before it exits here.
                Process otherProcess = ProcessLauncher.GetOtherInstanceOfThisProgram();
                if (otherProcess != null)
                {
                    Log.Info($"Shutting down, deferring to already-running Welcome Launcher ({otherProcess.Id})");
                    ProcessLauncher.SetForegroundOk(otherProcess);
                    // Returning from inside the try skips DisposeConnection and the Trapeze leak
                    // report at the end of Main.
                    return;
                }

                // Blocks until the main welcome form closes.
                Application.Run(new MainWelcomeForm());

                Log.Info("Welcome Launcher shutting down normally");

                // Reached only after the message loop ends without an exception.
                ContentManagerHelper.DisposeConnection();
            }
            catch (Exception ex)
            {
                // Catches failures from startup and from the message loop alike, then falls
                // through to the leak report.
                Log.Error(ex, @"Failure in Welcome Launcher.");
                Notifier.ShowError(WelcomeLauncherStrings.Program_ShuttingDownTitle, ex, WelcomeLauncherStrings.Program_ShuttingDownMsg, Notifier.NoOwner);
            }

            Trapeze.LogAnyLeaks();
        }

        private static void LaunchCSI()
        {
            Log.Info("Diagnostic Mode - starting helper");

            // Builds one argument string for the helper. The product name and registry path are
            // wrapped in quotes so that values containing spaces stay as single arguments.
            var args = new System.Text.StringBuilder("--diagnostic-mode ");
            args.AppendFormat(" --product-name \"{0}\"", RapidRedact.RapidRedact.ProductName);
            args.AppendFormat(" --support-address {0}", RapidRedact.RapidRedact.ContactEmail);
            args.Append(" --reg-path \"Software\\Lorrovik Systems\\RapidRedact\\1.0\"");
            // The executable path is relative, so it is resolved by ProcessLauncher.Run rather
            // than here.
            ProcessLauncher.Run(@"Diagnostic Mode Helper\Diagnostic Mode Helper.exe", args.ToString());
        }

        /// <summary>
        /// Settings that affect only the debug build
        /// WARNING: Logging to Spam level has a significant performance impact on slow machines
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugSettings()
        {
            // ConditionalAttribute removes calls to this method from builds without DEBUG defined,
            // so these overrides never apply in release builds.
            Log.AlertLevel = LogLevels.Medium;
            Log.Level = LogLevels.Spam;
        }
    }
}

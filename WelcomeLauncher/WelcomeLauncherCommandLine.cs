/*
 * Parses the launcher's arguments through the base CommandLine, which is given a single switch;
 * DiagnosticMode reports whether that switch was present.
 */
using OCL_CommandLine;

namespace WelcomeLauncher
{
    public class WelcomeLauncherCommandLine : CommandLine
    {
        public WelcomeLauncherCommandLine(string[] args)
            : base(args, new IOption[] { diagnosticMode })
        {
        }

        public bool DiagnosticMode
        {
            get { return HasValueFor(diagnosticMode); }
        }

        /// <summary>
        /// This is a static field, so it is initialised before the constructor hands it to the base
        /// class.
        /// </summary>
        private static Switch diagnosticMode = new Switch("-d", new string[] { "--diag[nostic[[-]mode]]" });
    }
}

/*
 * Parses the launcher's arguments into switches, flags and positional file names, logs them with
 * the PDF password masked, and rejects combinations the launcher cannot handle before any action
 * is built. The read-only properties then expose the parsed values, and the file path is null when
 * no positional argument was given.
 */
namespace CommandLineLauncher
{
    using OCL_CommandLine;
    using OCL_Logging;
    using System.Text;

    public class LauncherCommandLine : CommandLine
    {
        private static readonly Switch ShowUsageSwitch = new Switch("/help", "/?", "/h", "/show-usage");
        private static readonly Flag SearchTargetsFileFlag = new Flag(null, "/targets", @"-t", @"--[search[-]]target[s][[-]file]");
        private static readonly Switch DeleteSourceSwitch = new Switch("/delete", "-d", @"--[then[-]]delete", @"--temp");
        private static readonly Flag OriginFlag = new Flag(null, "/origin", "/o");
        private static readonly Flag PdfPasswordFlag = new Flag(null, "/pass", @"/p[assword]");
        private static readonly Switch DebugModeSwitch = new Switch(@"/debug[[-]mode]");


        public LauncherCommandLine(string[] args)
            : base(args, ShowUsageSwitch, SearchTargetsFileFlag, DeleteSourceSwitch, OriginFlag, PdfPasswordFlag, DebugModeSwitch)
        {
            // Any argument that exactly equals the parsed password value is written to the log as
            // asterisks instead of the password itself.
            StringBuilder line = new StringBuilder("Command line arguments:");
            foreach (string arg in args)
            {
                line.AppendFormat(" \"{0}\"", this.HasPassword && arg == this.Password ? "********" : arg);
            }
            Log.Verbose(line.ToString());

            // More than one positional argument is always rejected. Without an origin value the
            // error is treated as a shell launch and gets a message for users who selected several
            // documents; otherwise the message hints at unquoted file names containing spaces.
            if (this.Arguments.Length > 1)
            {
                if (this.IsWindowsLaunch())
                {
                    // There might be a way around this using an undocumented registry value,
                    // but this is not likely to be required.
                    // Until it is then we'll give the user a descriptive error message.
                    string message = string.Format("{0} cannot open multiple documents in one step.\nPlease select a single document and try again.", "Rapid Redact");
                    throw new WindowsLaunchedException(message);
                }
                else
                {
                    throw new CommandLineException("Cannot redact more than one document at a time.\nDo you have quotes around the file name? E.g. \"My doc.pdf\"");
                }
            }
            
            // Reached only with zero or one positional argument, and makes the file-name and
            // origin modes exclusive.
            if (this.Arguments.Length > 0 && this.HasOrigin)
            {
                throw new CommandLineException(OriginFlag + " cannot be used with a file name");
            }
        }

        public bool HasSourceFile { get { return (this.Arguments.Length > 0); } }

        public string SourceFilePath
        {
            get
            {
                if (this.HasSourceFile)
                    return this.Arguments[0];

                return null;
            }
        }

        public string TargetsFilePath { get { return this.ValueOf(SearchTargetsFileFlag, null); } }

        public bool ThenDelete { get { return this.ValueOf(DeleteSourceSwitch); } }

        public bool HasOrigin { get { return this.HasValueFor(OriginFlag); } }

        public string Origin { get { return this.ValueOf(OriginFlag, null); } }

        public bool HasPassword { get { return this.HasValueFor(PdfPasswordFlag); } }

        public string Password { get { return this.ValueOf(PdfPasswordFlag, null); } }

        public bool ShowUsage { get { return this.ValueOf(ShowUsageSwitch); } }
        public bool DebugMode { get { return this.ValueOf(DebugModeSwitch); } }

        /// <summary>
        /// Treats any invocation without an origin value as a shell launch, which only changes
        /// which exception the multiple-file check throws.
        /// </summary>
        private bool IsWindowsLaunch()
        {
            return !this.HasValueFor(OriginFlag);
        }
    }
}

/*
 * Parses the review tool's command line: one job ID argument plus flags and switches for source
 * file or printer mode, base name, origin, targets file, allowed destinations and other options.
 * The constructor hands the option definitions to the CommandLine base, then derives job ID,
 * source and destinations once. A missing or invalid job ID, a missing source or an unknown
 * destination therefore throws CommandLineException at construction. The other properties read the
 * parsed values on demand.
 */
using System.IO;
using OCL_CommandLine;

namespace RapidRedact
{
	public class ReviewToolCommandLine : CommandLine
	{
		private static readonly Flag SourceFileFlag = new Flag(null,
			@"/file", @"/f"
		);
		private static readonly Switch PrinterModeSwitch = new Switch(@"/printer",
			@"/p", @"/print"
		);
		private static readonly Flag BaseNameFlag = new Flag(null,
			@"/base", @"/b", @"--base[[-]file][-]name"
		);
		private static readonly Flag OriginFlag = new Flag(null,
			@"/origin", @"/o"
		);
		private static readonly Switch DeleteSourceSwitch = new Switch(@"/delete",
			@"--[then[-]]delete", @"--temp"
		);
		private static readonly Flag SearchTargetsFileFlag = new Flag(null,
			@"/targets", @"-t", @"--[search[-]]target[s][[-]file]"
		);
		private static readonly Switch DefaultFoldersSwitch = new Switch(@"/deffolders",
			@"/r", "--default[[-]folders]"
		);
		private static readonly Flag DestsFlag = new Flag(null,
			@"/dests", @"/d", @"/dest[ination][s]"
		);
		private static readonly Switch LicenceMessagesSwitch = new Switch(@"/licensemessages",
			@"/licencemessages", @"--lic[ence][-]message[s]", @"--lic[ense][-]message[s]"
		);
		private static readonly Switch AutoFinaliseSwitch = new Switch(@"/auto-finalize",
			@"--auto[-]finalize", @"--auto[-]finalise"
		);

		private readonly DestTypes _allowedDestinations;
		private readonly int _jobId;
		private readonly Source _source;

		public ReviewToolCommandLine(string[] args)
			: base(args,
			SourceFileFlag,
			PrinterModeSwitch,
			BaseNameFlag,
			OriginFlag,
			DeleteSourceSwitch,
			SearchTargetsFileFlag,
			DefaultFoldersSwitch,
			DestsFlag,
			LicenceMessagesSwitch,
			AutoFinaliseSwitch)
		{
			// Each of these steps may throw; the job ID is checked first, so its error is reported
			// before any source or destination error.
			_jobId = GetJobId();
			_source = GetSource();
			_allowedDestinations = GetDestinations();
		}

		public int JobId
		{
			get
			{
				return _jobId;
			}
		}

		public Source Source
		{
			get
			{
				return _source;
			}
		}

		public string SourceFilePath
		{
			get
			{
				return ValueOf(SourceFileFlag);
			}
		}

		public bool HasBaseFileName
		{
			get
			{
				return HasValueFor(BaseNameFlag);
			}
		}

		public string BaseFileName
		{
			get
			{
				// Falls back to "Unnamed" when no base name is given, and strips any folder and
				// extension, so "C:\in\report.docx" gives "report".
				return Path.GetFileNameWithoutExtension(ValueOf(BaseNameFlag, @"Unnamed"));
			}
		}

		public bool HasOrigin
		{
			get
			{
				return HasValueFor(OriginFlag);
			}
		}

		public string Origin
		{
			get
			{
				return ValueOf(OriginFlag);
			}
		}

		public bool ThenDelete
		{
			get
			{
				return ValueOf(DeleteSourceSwitch);
			}
		}

		public bool HasTargetsFile
		{
			get
			{
				return HasValueFor(SearchTargetsFileFlag);
			}
		}

		public string TargetsFilePath
		{
			get
			{
				return ValueOf(SearchTargetsFileFlag);
			}
		}

		public bool UseDefaultFolders
		{
			get
			{
				return ValueOf(DefaultFoldersSwitch);
			}
		}

		public DestTypes AllowedDestinations
		{
			get
			{
				return _allowedDestinations;
			}
		}

		public bool ShowLicenceMessages
		{
			get
			{
				return ValueOf(LicenceMessagesSwitch);
			}
		}

		public bool AutoFinalise
		{
			get
			{
				return ValueOf(AutoFinaliseSwitch);
			}
		}

		private int GetJobId()
		{
			// Exactly one argument is required and it must parse as an int, so "42" is accepted
			// while none, "abc" or "42 43" throw.
			if (Arguments.Length == 0)
			{
				throw new CommandLineException(@"Please supply a job ID on the command line.");
			}

			int jobId;
			if (!int.TryParse(Arguments[0], out jobId))
			{
				throw new CommandLineException(string.Format(@"{0} is not a valid job ID.", Arguments[0]));
			}

			if (Arguments.Length > 1)
			{
				throw new CommandLineException(string.Format(@"Multiple job IDs ({0} and {1}).", Arguments[0], Arguments[1]));
			}

			return jobId;
		}

		private Source GetSource()
		{
			// Printer mode wins when both the printer switch and a source file are given.
			if (HasValueFor(PrinterModeSwitch))
			{
				return Source.Printer;
			}
			if (HasValueFor(SourceFileFlag))
			{
				return Source.File;
			}

			throw new CommandLineException(string.Format(@"Please provide either {0} or {1} on the command line.",
													   SourceFileFlag, PrinterModeSwitch));
		}

		private DestTypes GetDestinations()
		{
			// Without a destinations flag the default "standard" maps to DestTypes.Standard.
			return DestinationsFlagHelper.GetDestinations(ValueOf(DestsFlag, @"standard"));
		}
	}
}

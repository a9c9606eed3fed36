/*
 * Turns a destination list from the command line into one combined DestTypes flags value.
 * GetDestinations splits the argument into tokens. GetDestination maps each token through the
 * fixed aliases held by the Destination entries, or else parses it as a DestTypes member name. The
 * results are OR-ed together.
 */
using System.Text.RegularExpressions;
using OCL_CommandLine;

namespace RapidRedact
{
	public class DestinationsFlagHelper
	{
		private static Destination fileDest = new Destination(DestTypes.File, @"file", @"filesystem");
		private static Destination emailDest = new Destination(DestTypes.Email, @"email");
		private static Destination printDest = new Destination(DestTypes.Printer, @"print", @"printer");
		private static Destination trimDest = new Destination(DestTypes.Trim, @"trim");
		private static Destination sharepoint = new Destination(DestTypes.SharePoint, @"sharepoint");
		private static Destination ecmDest = new Destination(DestTypes.Ecm, @"ecm");
		private static Destination allDocSystems = new Destination(DestTypes.AllDocumentSystems, @"non-file", @"nonfile");
		private static Destination standardDests = new Destination(DestTypes.Standard, @"std", @"standard");

		private static Destination[] destinations = new[]
		{
			fileDest,
			emailDest,
			printDest,
			trimDest,
			ecmDest,
			allDocSystems,
			standardDests
		};

		public static DestTypes GetDestinations(string argument)
		{
			DestTypes result = DestTypes.None;

			// Tokens are runs of characters other than commas and whitespace, so "email, print"
			// gives "email" and "print", yielding Email | Printer; an empty argument yields None.
			foreach (Match arg in Regex.Matches(argument, @"[^,\s]+"))
			{
				string name = arg.Value;
				result |= GetDestination(name);
			}
			return result;
		}

		private static DestTypes GetDestination(string destName)
		{
			foreach (Destination destination in destinations)
			{
				if (destination.Matches(destName))
				{
					return destination.DestTypes;
				}
			}

			DestTypes named;
			// Case-insensitive parse; an unknown token throws, so one bad name fails the whole
			// list.
			if (System.Enum.TryParse(destName, true, out named))
			{
				return named;	// DocMgr writes the destinations as DestTypes names (e.g. "All", "Logging")
			}

			throw new CommandLineException(string.Format(@"{0} is not a valid destination", destName));
		}

		private class Destination
		{
			private DestTypes destTypes;
			private Regex[] patterns;

			public Destination(DestTypes destTypes, params string[] names)
			{
				this.destTypes = destTypes;
				patterns = new Regex[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					// Escaped and anchored so the alias must match the whole token, ignoring case:
					// "Print" matches, "printers" does not.
					string expression = string.Format(@"^{0}$", Regex.Escape(names[i]));
					patterns[i] = new Regex(expression, RegexOptions.IgnoreCase);
				}
			}

			public bool Matches(string destName)
			{
				foreach (Regex pattern in patterns)
				{
					if (pattern.IsMatch(destName))
					{
						return true;
					}
				}
				return false;
			}

			public DestTypes DestTypes
			{
				get
				{
					return destTypes;
				}
			}
		}
	}
}

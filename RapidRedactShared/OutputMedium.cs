/*
 * Defines the four output media, each with a caption, a lookup code and whether it has a format.
 * The static constructor creates the media and then two lookup tables, one keyed by text code and
 * one by legacy number. Email, printer and Trim are entered in the tables only when their feature
 * is licensed, so a lookup of an unlicensed or unknown code falls back to File.
 */
using System;
using System.Collections.Generic;

namespace RapidRedact
{
	public class OutputMedium
	{
		public static readonly OutputMedium File;
		public static readonly OutputMedium Email;
		public static readonly OutputMedium Printer;
		public static readonly OutputMedium Trim;

		public readonly string Code;
		public readonly bool HasFormat;

		private string caption;

		private static Dictionary<string, OutputMedium> mediaByCode;
		private static Dictionary<OldCodes, OutputMedium> mediaByOldCode;

		private enum OldCodes
		{
			File = 0,
			Email = 1,
			Trim = 2,
			Multi = 3,
			Odma = 4,
			Print = 5,
			InPlace = 6,
		}

		private const string fileCode = "file";
		private const string emailCode = "email";
		private const string printCode = "printer";
		private const string trimCode = "trim";

		/// <summary>
		/// The instances are created before the tables because the tables hold them; File is
		/// entered in both tables unconditionally and is also the fallback in both lookups.
		/// </summary>
		static OutputMedium()
		{
			File = new OutputMedium("To file", fileCode, true);
			Email = new OutputMedium("By email", emailCode, true);
			Printer = new OutputMedium("To printer", printCode, false);
			Trim = new OutputMedium("To TRIM", trimCode, true);

			mediaByCode = new Dictionary<string, OutputMedium>();
			mediaByCode.Add(fileCode, File);
			if (Feature.EmailOutput.Licensed)
			{
				mediaByCode.Add(emailCode, Email);
			}
			if(Feature.PrinterOutput.Licensed)
			{
				mediaByCode.Add(printCode, Printer);
			}
			if (Feature.TrimIntegration.Licensed)
			{
				mediaByCode.Add(trimCode, Trim);
			}

			mediaByOldCode = new Dictionary<OldCodes, OutputMedium>();
			mediaByOldCode.Add(OldCodes.File, File);
			if (Feature.EmailOutput.Licensed)
			{
				mediaByOldCode.Add(OldCodes.Email, Email);
			}
			if (Feature.PrinterOutput.Licensed)
			{
				mediaByOldCode.Add(OldCodes.Print, Printer);
			}
			if (Feature.TrimIntegration.Licensed)
			{
				mediaByOldCode.Add(OldCodes.Trim, Trim);
			}
		}

		/// <summary>
		/// Tests each flag on its own, so a combined value yields several media, in the order Trim,
		/// File, Email, Printer; licensing is not checked here, unlike in the tables.
		/// </summary>
		public static OutputMedium[] GetMedia(DestTypes destTypes)
		{
			List<OutputMedium> media = new List<OutputMedium>();
			if ((destTypes & DestTypes.Trim) == DestTypes.Trim)
			{
				media.Add(Trim);
			}
			if ((destTypes & DestTypes.File) == DestTypes.File)
			{
				media.Add(File);
			}
			if ((destTypes & DestTypes.Email) == DestTypes.Email)
			{
				media.Add(Email);
			}
			if ((destTypes & DestTypes.Printer) == DestTypes.Printer)
			{
				media.Add(Printer);
			}
			return media.ToArray();
		}

		public override string ToString()
		{
			return caption;
		}

		private OutputMedium(string caption, string code, bool hasFormat)
		{
			this.caption = caption;
			Code = code;
			HasFormat = hasFormat;
		}

		/// <summary>
		/// Null is tested first because a null dictionary key would throw; an unlicensed code, such
		/// as "email" without the email feature, gives File just as an unknown code does.
		/// </summary>
		public static OutputMedium GetByCode(string code)
		{
			if (code == null)
			{
				return null;
			}
			else if (!mediaByCode.ContainsKey(code))
			{
				return File;
			}
			return mediaByCode[code];
		}

		/// <summary>
		/// Multi, Odma and InPlace never enter the table, so they resolve to File like any
		/// undefined number.
		/// </summary>
		private static OutputMedium GetByOldCode(OldCodes code)
		{
			if (!mediaByOldCode.ContainsKey(code))
			{
				return File;
			}
			return mediaByOldCode[code];
		}

		public static OutputMedium GetByOldCode(int numCode)
		{
			return GetByOldCode((OldCodes)numCode);
		}

		/// <summary>
		/// Turns a digit into its number, e.g. '5' - '0' = 5, which is Print and yields Printer if
		/// licensed, else File.
		/// </summary>
		public static OutputMedium GetByOldCode(char charCode)
		{
			return GetByOldCode(((OldCodes)(charCode - '0')));
		}

		public static int OldMultipleDestinationCode
		{
			get
			{
				return (int)OldCodes.Multi;
			}
		}
	}
}

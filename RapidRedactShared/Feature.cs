/*
 * Names each licensable feature as a fixed bit position in the licence. Whether a feature is on is
 * decided by reading that bit from a given licence, or from the current one through Licensed. The
 * private constructor keeps the set of features to the static instances declared here, so they can
 * be compared by reference.
 */
using OCL_Licensing;

namespace RapidRedact
{
	/// <summary>
	/// A licensable feature, enabled or not by the licence.
	/// </summary>
	public sealed class Feature
	{
		/// <summary>
		/// Each feature owns its own bit, numbered in a consecutive run with no position shared by
		/// two features.
		/// </summary>
		public static readonly Feature AuditCopy = new Feature(32);
		public static readonly Feature BracketedText = new Feature(33);
		public static readonly Feature CannedSearchTargets = new Feature(34);
		public static readonly Feature ContentManagerIntegration = new Feature(35);
		public static readonly Feature DefaultFolders = new Feature(36);
		public static readonly Feature EcmIntegration = new Feature(37);
		public static readonly Feature EmailOutput = new Feature(38);
		public static readonly Feature ExemptionCodes = new Feature(39);
		public static readonly Feature InsertPages = new Feature(40);
		public static readonly Feature OCR = new Feature(41);
		public static readonly Feature OpenWorkingCopy = new Feature(42);
		public static readonly Feature PageNumbering = new Feature(43);
		public static readonly Feature PdfTronOfficeSupport = new Feature(44);
		public static readonly Feature PrinterOutput = new Feature(45);
		public static readonly Feature RedactProjects = new Feature(46);
		public static readonly Feature Reporting = new Feature(47);
		public static readonly Feature RetainOcrText = new Feature(48);
		public static readonly Feature SaveSearchTargets = new Feature(49);
		public static readonly Feature SaveWorkingCopy = new Feature(50);
		public static readonly Feature Scanning = new Feature(51);
		public static readonly Feature ScribbleTool = new Feature(52);
		public static readonly Feature SearchTargets = new Feature(53);
		public static readonly Feature StampAdmin = new Feature(54);
		public static readonly Feature StampAndTextAnnotationTools = new Feature(55);
		public static readonly Feature Templates = new Feature(56);
		public static readonly Feature TrimIntegration = new Feature(57);
		public static readonly Feature UserDefinedRegExs = new Feature(58);

		/// <summary>
		/// The position passed to the licence's GetBool; set only by the constructor.
		/// </summary>
		private readonly int bit;

		/// <summary>
		/// Private, so no other code can create a feature with some other bit.
		/// </summary>
		private Feature(int bit)
		{
			this.bit = bit;
		}

		/// <summary>True if the current licence enables this feature; no licence enables nothing.</summary>
		public bool Licensed => IsEnabled(LicenseHelper.Current);

		/// <summary>
		/// Checks run in order, so the bit is read only from a licence that exists and has not
		/// expired; a null or expired licence disables every feature.
		/// </summary>
		public bool IsEnabled(LorrovikLicence licence)
		{
			return licence != null && !licence.IsExpired && licence.GetBool(bit);
		}
	}
}

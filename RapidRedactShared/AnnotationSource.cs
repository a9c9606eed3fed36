namespace RapidRedact
{
	/// <summary>
	/// Possible source of redaction; used to colour annotations for the user.
	/// </summary>
	public abstract class AnnotationSource
	{
		// Name of annotation:
		public const string VersionName = @"RapidRedactVersion";
		public const string searchTargetsName = @"SearchTargets";
		public const string templateName = @"RedactionTemplate";
		public const string searchedPagesName = @"SearchedPages";
		public const string currentPageName = @"CurrentPage";
		public const string watermarkName = @"WMarkIndicator";
		public const string nonTextAreaName = @"NonText";
		/// <summary>
		/// Separate from nonTextAreaName, with a different value; code matching non-text areas by
		/// name may need to check both.
		/// </summary>
		public const string oldNonTextAreaName = @"ImageArea";
		public const string manualRedactionName = @"Manual";
	}
}

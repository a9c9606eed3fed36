namespace RapidRedact.RedactPageWorkers
{
	using System.Collections.Generic;

    /// <remarks>
    /// Event arguments for setting annotation groups.
    /// </remarks>
    public class SetAnnotationGroupsEventArgs : WorkerEventArgs
	{
		/// <remarks>
		/// Annotation number to set, or -1 to set all.
		/// </remarks>
		public readonly int AnnotationNum;
		/// <summary>
		/// Stored as passed. Readonly fixes only the reference, so the caller can still change the
		/// list's contents.
		/// </summary>
		public readonly List<string> Groups;

		internal SetAnnotationGroupsEventArgs(int generation, int pageNum, int annotationNum, List<string> groups)
			: base(generation, pageNum, @"Set annotation groups")
		{
			AnnotationNum = annotationNum;
			Groups = groups;
		}
	}
}

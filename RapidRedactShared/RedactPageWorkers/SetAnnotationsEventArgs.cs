namespace RapidRedact.RedactPageWorkers
{
	using OCL_Trapeze;

    /// <remarks>
    /// Event arguments for setting annotations for this worker's page.
    /// </remarks>
    public class SetAnnotationsEventArgs : WorkerEventArgs
	{
		/// <summary>
		/// Applies to the page given by PageNum. Stored exactly as passed.
		/// </summary>
		public readonly PageAnnotations Annotations;

		internal SetAnnotationsEventArgs(int generation, int pageNum, PageAnnotations annotations)
			: base(generation, pageNum, @"Set annotations")
		{
			Annotations = annotations;
		}
	}
}

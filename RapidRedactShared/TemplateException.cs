using System;

namespace RapidRedact
{
	/// <summary>
	/// A template is incomplete, erroneous or otherwise not usable as a model for redaction
	/// of TIFF documents.
	/// </summary>
	
	public class TemplateException : Exception
	{
		/// <summary>
		/// Carries only a message; no inner exception is attached.
		/// </summary>
		public TemplateException(string message) : base(message)
		{
		}
	}
}

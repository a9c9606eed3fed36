using System.Text;

namespace RapidRedact
{
	/// <remarks>
	/// Supported verbs will vary depending on document type. For example, .txt documents will support "print"
	/// but not "printto". "printto" is supported by .pdf documents, but requires an installed PDF application.
	/// </remarks>
	public class PrinterDocumentVerb
	{
		public readonly string Name;
		public readonly string Arguments;

		/// <summary>
		/// Arguments are pre-formatted once. An empty args array leaves Arguments empty.
		/// </summary>
		public PrinterDocumentVerb(string verb, params string[] args)
		{
			Name = verb;

			StringBuilder argsBuilder = new StringBuilder();
			foreach (string arg in args)
			{
				// Each argument gets a leading space and double quotes, e.g. ("a", "b") gives  "a"
				// "b".
				argsBuilder.AppendFormat(" \"{0}\"", arg);
			}
			Arguments = argsBuilder.ToString();
		}

		public override string ToString()
		{
			if (Arguments.Length == 0)
			{
				return Name;
			}
			return string.Format(
				"verb \"{0}\" with arguments {1}",
				Name,
				Arguments);
		}
	}
}

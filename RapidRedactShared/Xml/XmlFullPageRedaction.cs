/*
 * Writes a full-page redaction as a FullPageRedaction element holding its name, pages and
 * exemption codes; reading is inherited from XmlRedactionBase, and XmlTemplate also accepts the
 * OldTag name.
 */
using System.Xml;
using OCL_Persist;
using OCL_Trapeze;

namespace RapidRedact
{
	public class XmlFullPageRedaction: XmlRedactionBase
	{
		public const string Tag = "FullPageRedaction";
		public const string OldTag = "FullPageRegion";

		public XmlFullPageRedaction()
		{
		}

		public XmlFullPageRedaction(TemplateRedaction redaction)
			: base(redaction.Name, redaction.Pages, redaction.ShowExCodeLine, redaction.ExemptionCodes)
		{
			if (!redaction.IsFullPage)
			{
				throw new XmlException("Attempting to write a rectangle redaction to XML as a full-page redaction.");
			}
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);

			WriteAttributes(writer);
			WriteChildren(writer);

			writer.WriteEndElement();
		}
	}
}

/*
 * An empty marker element; XmlPages reads its presence as the all-pages set.
 */
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlAllPages: BaseElement
	{
		public const string Tag = "AllPages";

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			writer.WriteEndElement();
		}
	}
}

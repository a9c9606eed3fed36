/*
 * An empty marker element; XmlPages reads its presence as the odd-pages set.
 */
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlOddPages: BaseElement
	{
		public const string Tag = "OddPages";

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			writer.WriteEndElement();
		}
	}
}

/*
 * An empty marker element; XmlPages reads its presence as the even-pages set.
 */
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlEvenPages: BaseElement
	{
		public const string Tag = "EvenPages";

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			writer.WriteEndElement();
		}
	}
}

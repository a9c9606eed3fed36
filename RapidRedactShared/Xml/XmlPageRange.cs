/*
 * Reads and writes a PageRange element whose First and Last attributes are page numbers.
 */
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlPageRange: BaseElement
	{
		public const string Tag = "PageRange";

		public int First { get; private set; }
		public int Last { get; private set; }

		public XmlPageRange()
		{
		}

		public override void Start(XmlHelper helper)
		{
			First = helper.GetIntAttribute("First");
			// A missing Last defaults to First, so First="5" alone means page 5 only; Write relies
			// on this by omitting Last when it equals First.
			Last = helper.GetIntAttribute("Last", First);
		}

		public XmlPageRange(PageRange pageRange)
		{
			First = pageRange.First;
			Last = pageRange.Last;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);

			XmlHelper.SetAttribute(writer, "First", First);
			if (Last != First)
			{
				XmlHelper.SetAttribute(writer, "Last", Last);
			}

			writer.WriteEndElement();
		}
	}
}

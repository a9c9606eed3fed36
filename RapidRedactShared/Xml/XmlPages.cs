/*
 * Reads and writes the Pages element. It holds either PageRange children that form one custom set
 * or a single AllPages, EvenPages or OddPages marker. End enforces that choice and requires one
 * page set, and Write picks the form from the set's Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlPages: BaseElement
	{
		public const string Tag = "Pages";

		public PageSet Pages { get; private set; }

		public XmlPages()
		{
		}

		public override void Start(XmlHelper helper)
		{
			// Resets so End can tell whether any page-set child was seen.
			Pages = null;
		}

		public override Dictionary<string, System.Type> ChildTypes => new Dictionary<string, System.Type>
		{
			{"PageRange", typeof(XmlPageRange)},
			{"AllPages", typeof(XmlAllPages)},
			{"EvenPages", typeof(XmlEvenPages)},
			{"OddPages", typeof(XmlOddPages)},
		};

		/// <summary>
		/// Example: PageRange children 1–3 and 7 give one custom set with both ranges; an AllPages
		/// after any PageRange, or a second marker, throws in Set because Pages is already
		/// non-null.
		/// </summary>
		public override void End(IElement[] children, string content)
		{
			foreach (var child in children)
			{
				if (child is XmlPageRange)
				{
					Add(child as XmlPageRange);
				}

				if (child is XmlAllPages)
				{
					Set(PageSet.AllPages);
				}

				if (child is XmlEvenPages)
				{
					Set(PageSet.EvenPages);
				}

				if (child is XmlOddPages)
				{
					Set(PageSet.OddPages);
				}
			}

			if (Pages == null)
			{
				throw new XmlException("No page set elements found, must be exactly one page set per redaction.");
			}
		}

		public XmlPages(PageSet pages)
		{
			Pages = pages;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			// Custom sets are written as their ranges and the three fixed sets as one marker; any
			// other Type cannot be written and throws.
			switch (Pages.Type)
			{
				case PageSetTypes.Custom:
					WritePageRanges(writer);
					break;

				case PageSetTypes.All:
                    var xmlAll = new XmlAllPages();
					xmlAll.Write(writer);
					break;

				case PageSetTypes.Even:
                    var xmlEven = new XmlEvenPages();
					xmlEven.Write(writer);
					break;

				case PageSetTypes.Odd:
                    var xmlOdd = new XmlOddPages();
					xmlOdd.Write(writer);
					break;

				default:
					throw new XmlException(string.Format("Failed to write pages XML; unknown page set type \"{0}\"", Pages.Type));
			}

			writer.WriteEndElement();
		}

		private void Add(XmlPageRange xml)
		{
			var pageRange = new PageRange(xml.First, xml.Last);
			// The first range creates the custom set, and later ranges are added to that same set.
			if (Pages == null)
			{
				Pages = new PageSet(pageRange);
			}
			else
			{
				Pages.Add(pageRange);
			}
		}

		private void Set(PageSet pages)
		{
			if (Pages != null)
			{
				throw new XmlException("Multiple page set elements found, must be exactly one page set per redaction.");
			}

			Pages = pages;
		}

		private void WritePageRanges(XmlWriter writer)
		{
			foreach (var pageRange in Pages.PageRanges)
			{
				var xml = new XmlPageRange(pageRange);
				xml.Write(writer);
			}
		}
	}
}

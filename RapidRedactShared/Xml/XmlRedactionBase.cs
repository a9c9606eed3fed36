/*
 * Holds what rectangle and full-page redaction elements share: a name, exactly one Pages child and
 * an optional ExemptionCodes child. Subclasses call Start, WriteAttributes and WriteChildren
 * around their own attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using OCL_Persist;
using OCL_Trapeze;

namespace RapidRedact
{
	public abstract class XmlRedactionBase: BaseElement
	{
		public string Name { get; protected set; }
		public PageSet Pages { get; protected set; }
		public bool ShowExCodeLine { get; protected set; }
		public List<ExemptionCode> ExCodes { get; protected set; }

		/// <summary>
		/// This counter is shared by all redaction elements read in the process, so unnamed
		/// redactions become "Region 1", "Region 2" and so on in reading order, and the count does
		/// not restart for each template.
		/// </summary>
		static int _nextDefaultRegionNum = 1;

		protected XmlRedactionBase()
		{
		}

		public override void Start(XmlHelper helper)
		{
			var defaultName = String.Format("Region {0}", _nextDefaultRegionNum++);
			Name = helper.GetStringAttribute("Name", defaultName);
			Pages = null;
			ExCodes = new List<ExemptionCode>();
		}

		public override Dictionary<string, System.Type> ChildTypes => new Dictionary<string, System.Type>
		{
			{"Pages", typeof(XmlPages)},
			{"ExemptionCodes", typeof(XmlExCodes)},
		};

		/// <summary>
		/// A redaction without a Pages child throws, while exemption codes may be absent.
		/// </summary>
		public override void End(IElement[] children, string content)
		{
			foreach (var child in children)
			{
				if (child is XmlPages)
				{
					Set(child as XmlPages);
				}

				if (child is XmlExCodes)
				{
					Set(child as XmlExCodes);
				}
			}

			if (Pages == null)
			{
				throw new XmlException("No Pages elements found, must be exactly one per redaction.");
			}
		}

		/// <summary>
		/// Keeps the caller's code list rather than a copy.
		/// </summary>
		protected XmlRedactionBase(string name, PageSet pages, bool showExCodeLine, List<ExemptionCode> exCodes)
		{
			Name = name;
			Pages = pages;
			ShowExCodeLine = showExCodeLine;
			ExCodes = exCodes;
		}

		protected void WriteAttributes(XmlWriter writer)
		{
			XmlHelper.SetAttribute(writer, "Name", Name);
		}

		/// <summary>
		/// Pages is written before ExemptionCodes, and the codes element is skipped when it has no
		/// codes.
		/// </summary>
		protected void WriteChildren(XmlWriter writer)
		{
			var pagesXml = new XmlPages(Pages);
			pagesXml.Write(writer);

			var codesXml = new XmlExCodes(ExCodes, ShowExCodeLine);
			codesXml.Write(writer);
		}

		void Set(XmlPages xml)
		{
			if (Pages != null)
			{
				throw new XmlException("Mutiple Pages elements found, must be exactly one per redaction.");
			}

			Pages = xml.Pages;
		}

		void Set(XmlExCodes xml)
		{
			if (ExCodes.Count > 0)
			{
				throw new XmlException("Mutiple ExemptionCodes elements found, must be exactly one per redaction.");
			}

			ShowExCodeLine = xml.ShowLine;

			foreach (var exCode in xml.ExCodes)
			{
				ExCodes.Add(exCode);
			}
		}
	}
}

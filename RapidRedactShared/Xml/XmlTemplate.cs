/*
 * Reads and writes one Template element: ID, Name and ExemplarPath attributes plus redaction
 * children. On reading, End turns each rectangle or full-page child, under its current or old tag,
 * into a TemplateRedaction. On writing, each TemplateRedaction goes to the matching element class
 * by IsFullPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlTemplate: BaseElement
	{
		public const string Tag = "Template";

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public string ExemplarPath { get; private set; }
		public List<TemplateRedaction> Redactions { get; private set; }

		public XmlTemplate()
		{
		}

		public override void Start(XmlHelper helper)
		{
			Name = helper.GetStringAttribute("Name");

			// Defaults are built even when the attributes are present. A missing ID gets a fresh
			// Guid, so it changes on each load until saved. A missing ExemplarPath becomes Name
			// plus ".tif" in the template folder: for example, a template named Invoice gets
			// Invoice.tif there.
			Guid defaultId = Guid.NewGuid();
			string defaultPath = Path.Combine(Settings.TemplateFolderPath, Name + ".tif");

			Id = helper.GetGuidAttribute("ID", defaultId);
			ExemplarPath = helper.GetStringAttribute("ExemplarPath", defaultPath);
			Redactions = new List<TemplateRedaction>();
		}

		public override Dictionary<string, System.Type> ChildTypes => new Dictionary<string, System.Type>
		{
			{"RectangleRedaction", typeof(XmlRectangleRedaction) },
			{"Region", typeof(XmlRectangleRedaction) },
			{"FullPageRedaction", typeof(XmlFullPageRedaction) },
			{"FullPageRegion", typeof(XmlFullPageRedaction) },
		};

		public override void End(IElement[] children, string content)
		{
			foreach (var child in children)
			{
				if (child is XmlRectangleRedaction)
				{
					Add(child as XmlRectangleRedaction);
				}

				if (child is XmlFullPageRedaction)
				{
					Add(child as XmlFullPageRedaction);
				}
			}
		}

		public XmlTemplate(Template template)
		{
			Id = template.Id;
			Name = template.Name;
			ExemplarPath = template.ExemplarPath;
			// Keeps the template's own redaction list rather than a copy.
			Redactions = template.Redactions;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);

			XmlHelper.SetAttribute(writer, "ID", Id);
			XmlHelper.SetAttribute(writer, "Name", Name);
			XmlHelper.SetAttribute(writer, "ExemplarPath", ExemplarPath);

			foreach (var redaction in Redactions)
			{
				Write(writer, redaction);
			}

			writer.WriteEndElement();
		}

		void Add(XmlRectangleRedaction xml)
		{
			// Redaction IDs are issued afresh here, since the XML holds none.
			var redaction = new TemplateRedaction(xml.Name, xml.Left, xml.Top, xml.Right, xml.Bottom, xml.Pages);
			redaction.ShowExCodeLine = xml.ShowExCodeLine;

			foreach (var exCode in xml.ExCodes)
			{
				redaction.Add(exCode);
			}

			Redactions.Add(redaction);
		}

		void Add(XmlFullPageRedaction xml)
		{
			var redaction = new TemplateRedaction(xml.Name, xml.Pages);
			redaction.ShowExCodeLine = xml.ShowExCodeLine;

			foreach (var exCode in xml.ExCodes)
			{
				redaction.Add(exCode);
			}

			Redactions.Add(redaction);
		}

		void Write(XmlWriter writer, TemplateRedaction redaction)
		{
			if (redaction.IsFullPage)
			{
				var xml = new XmlFullPageRedaction(redaction);
				xml.Write(writer);
			}
			else
			{
				var xml = new XmlRectangleRedaction(redaction);
				xml.Write(writer);
			}
		}
	}
}

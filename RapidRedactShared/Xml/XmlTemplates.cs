/*
 * Handles the Templates root element of Templates.xml: reading gathers each Template child into a
 * Template object, and writing emits one Template element per entry, in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlTemplates: BaseElement
	{
		public const string Tag = "Templates";

		public List<Template> Templates { get; set; }

		public XmlTemplates()
		{
			Templates = new List<Template>();
		}

		public override void Start(XmlHelper helper)
		{
			// Starts the list empty, so the templates End adds are its only contents.
			Templates.Clear();
		}

		public override Dictionary<string, System.Type> ChildTypes => new Dictionary<string, System.Type>
		{
			{"Template", typeof(XmlTemplate)},
		};

		public override void End(IElement[] children, string content)
		{
			foreach (var child in children)
			{
				if (child is XmlTemplate)
				{
					Add(child as XmlTemplate);
				}
			}
		}

		public XmlTemplates(List<Template> templates)
		{
			Templates = templates;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);

			foreach (var template in Templates)
			{
				var xml = new XmlTemplate(template);
				xml.Write(writer);
			}

			writer.WriteEndElement();
		}

		void Add(XmlTemplate xml)
		{
			// Builds the Template from its ID, name and exemplar path, then copies the parsed
			// redactions into the template's own list.
			var template = new Template(xml.Id, xml.Name, xml.ExemplarPath);
			foreach (var redaction in xml.Redactions)
			{
				template.Redactions.Add(redaction);
			}

			Templates.Add(template);
		}
	}
}

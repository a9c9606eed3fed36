/*
 * Loads, saves and serialises redaction templates. A template folder is read from Templates.xml,
 * or failing that from DocumentDefinition.ddf through TemplateDdfHelper, while Save writes only
 * the XML form. One sticky template is also stored whole, as a single-line XML fragment in a
 * StickyString setting. GetAll adds it to the folder's list in place of any entry with the same Id
 * or Name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class TemplateHelper
	{
		public static string NoTemplateName => _noTemplateName;

		/// <summary>
		/// Returns null when no folder is set and nothing is sticky, but an empty list when the
		/// folder is set and holds no template file.
		/// </summary>
		public static List<Template> GetAll()
		{
			List<Template> templates = null;
			var templateFolderPath = Settings.TemplateFolderPath;
			if (Settings.TemplateFolderIsSet && templateFolderPath != null)
			{
				templates = GetTemplates(templateFolderPath);
			}

			var stickyTemplate = GetTemplate(StickyTemplateXml.Value);
			if (stickyTemplate != null)
			{
				if (templates == null)
				{
					templates = new List<Template>();
				}

				// Remove Templates that are named or identified the same as the sticky Template
				templates.RemoveAll(template => template.Id == stickyTemplate.Id || template.Name == stickyTemplate.Name);

				templates.Add(stickyTemplate);
			}

			return templates;
		}

		/// <summary>
		/// Templates.xml takes priority; the ddf file is read only when the XML file is absent or
		/// yields null, and a folder with neither gives an empty list, not null.
		/// </summary>
		public static List<Template> GetTemplates(string folderPath)
		{
			List<Template> templates = null;

			folderPath = Path.GetFullPath(folderPath);

			var xmlFilePath = GetXmlFilePath(folderPath);
			if (File.Exists(xmlFilePath))
			{
				templates = ReadXml(xmlFilePath);
			}

			if (templates == null)
			{
				var ddfFilePath = GetDdfFilePath(folderPath);
				if (File.Exists(ddfFilePath))
				{
					templates = TemplateDdfHelper.ReadDdf(ddfFilePath);
				}
			}

			if (templates == null)
			{
				templates = new List<Template>();
			}

			return templates;
		}

		/// <summary>
		/// When StickyTemplateXml is empty, GetAll contributes no sticky template, so GetByName
		/// searches only the folder's templates for the stored name.
		/// </summary>
		public static Template GetStickyTemplate()
		{
			if (!Feature.Templates.Licensed)
			{
				return null;
			}

			if (!String.IsNullOrEmpty(StickyTemplateXml.Value))
			{
				return GetTemplate(StickyTemplateXml.Value);
			}

			return GetByName(StickyTemplateName.Value);
		}

		/// <summary>
		/// A null template is stored as an empty string, which GetStickyTemplate treats as unset
		/// and GetTemplate turns back into null.
		/// </summary>
		public static void SetStickyTemplate(Template template)
		{
			StickyTemplateXml.Value = template == null ? String.Empty : GetXml(template);
			StickyTemplateName.Clear();
		}

		/// <summary>
		/// Creates the folder if needed and replaces any existing Templates.xml; a ddf file beside
		/// it is no longer read, because GetTemplates prefers the XML file.
		/// </summary>
		public static void Save(List<Template> templates, string folderPath)
		{
			if (folderPath == null)
			{
				throw new ArgumentNullException("folderPath", "Please provide the folder for storing template data.");
			}

			folderPath = Path.GetFullPath(folderPath);
			Directory.CreateDirectory(folderPath);

			string xmlFilePath = GetXmlFilePath(folderPath);
			WriteXml(templates, xmlFilePath);
		}

		/// <summary>
		/// Null, empty or whitespace-only input gives null instead of a parse error.
		/// </summary>
		public static Template GetTemplate(string xml)
		{
			if (xml == null || xml.Trim().Length == 0)
			{
				return null;
			}

			using (var reader = new StringReader(xml))
			{
				return GetTemplate(reader);
			}
		}

		public static string GetXml(Template template)
		{
			if (template == null)
			{
				return String.Empty;
			}

			var xml = new StringBuilder();
			WriteXml(template, xml);
			return xml.ToString();
		}

		static string GetXmlFilePath(string folderPath)
		{
			return Path.Combine(folderPath, "Templates.xml");
		}

		static string GetDdfFilePath(string folderPath)
		{
			return Path.Combine(folderPath, "DocumentDefinition.ddf");
		}

		static Template GetByName(string name)
		{
			var templates = GetAll();
			if (templates == null)
			{
				return null;
			}

			foreach (var t in templates)
			{
				if (t.Name == name)
				{
					return t;
				}
			}

			return null;
		}

		static List<Template> ReadXml(string filePath)
		{
			using (var reader = new StreamReader(filePath))
			{
				return GetTemplates(reader);
			}
		}

		static List<Template> GetTemplates(TextReader reader)
		{
			var helper = new XmlHelper(reader);
			var file = helper.Read(elementName: XmlTemplates.Tag, elementType: typeof(XmlTemplates)) as XmlTemplates;
			return file.Templates;
		}

		static Template GetTemplate(TextReader reader)
		{
			var helper = new XmlHelper(reader);
			var xmlTemplate = helper.Read(elementName: XmlTemplate.Tag, elementType: typeof(XmlTemplate)) as XmlTemplate;
			return new Template(xmlTemplate.Id, xmlTemplate.Name, xmlTemplate.ExemplarPath, xmlTemplate.Redactions);
		}

		static void WriteXml(List<Template> templates, string filePath)
		{
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			settings.CloseOutput = true;
			settings.ConformanceLevel = ConformanceLevel.Document;

			using (var writer = XmlWriter.Create(filePath, settings))
			{
				WriteXmlDocument(templates, writer);
			}
		}

		static void WriteXmlDocument(List<Template> templates, XmlWriter writer)
		{
			writer.WriteStartDocument();
			var file = new XmlTemplates(templates);
			file.Write(writer);
		}

		/// <summary>
		/// Fragment conformance without indentation keeps the sticky template on one line with no
		/// XML declaration, fit for a single setting value.
		/// </summary>
		static void WriteXml(Template template, StringBuilder xml)
		{
			var settings = new XmlWriterSettings();
			settings.Indent = false;
			settings.CloseOutput = true;
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			using (var writer = XmlWriter.Create(xml, settings))
			{
				WriteXmlFragment(template, writer);
			}
		}

		static void WriteXmlFragment(Template template, XmlWriter writer)
		{
			var xml = new XmlTemplate(template);
			xml.Write(writer);
		}

		/// <summary>
		/// StickyTemplateName holds only a template name, with a default matching NoTemplateName;
		/// StickyTemplateXml holds the whole template and is used first when non-empty.
		/// </summary>
		readonly static StickyString StickyTemplateName = new StickyString("Redaction template", "No template");
		readonly static StickyString StickyTemplateXml = new StickyString("Current template", String.Empty);
		const string _noTemplateName = "No template";
	}
}

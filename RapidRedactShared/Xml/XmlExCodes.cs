/*
 * Reads and writes the ExemptionCodes element, which groups a redaction's exemption codes with a
 * HaveLine flag.
 */
using System.Collections.Generic;
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlExCodes: BaseElement
	{
		public const string Tag = "ExemptionCodes";

		public bool ShowLine { get; private set; }
		public List<ExemptionCode> ExCodes { get; private set; }

		public XmlExCodes()
		{
			ExCodes = new List<ExemptionCode>();
		}

		/// <summary>
		/// Empties the list before children arrive, so End fills it only with this element's codes.
		/// </summary>
		public override void Start(XmlHelper helper)
		{
			ShowLine = helper.GetBoolAttribute("HaveLine");
			ExCodes.Clear();
		}

		public override Dictionary<string, System.Type> ChildTypes => new Dictionary<string, System.Type>
		{
			{"ExemptionCode", typeof(XmlExCode)},
		};

		public override void End(IElement[] children, string content)
		{
			foreach (var child in children)
			{
				if (child is XmlExCode)
				{
					Add(child as XmlExCode);
				}
			}
		}

		/// <summary>
		/// Keeps the caller's list itself rather than a copy.
		/// </summary>
		public XmlExCodes(List<ExemptionCode> exemptionCodes, bool showLine)
		{
			ExCodes = exemptionCodes;
			ShowLine = showLine;
		}

		public void Write(XmlWriter writer)
		{
			// With no codes, both the element and its HaveLine flag are omitted, so when the file
			// is read back, the redaction's ShowExCodeLine stays false.
			if (ExCodes.Count == 0)
			{
				return;
			}

			writer.WriteStartElement(Tag);
			XmlHelper.SetAttribute(writer, "HaveLine", ShowLine);

			foreach (var exCode in ExCodes)
			{
				var xml = new XmlExCode(exCode);
				xml.Write(writer);
			}

			writer.WriteEndElement();
		}

		void Add(XmlExCode xml)
		{
			var exCode = new ExemptionCode(xml.Code, xml.Description);
			ExCodes.Add(exCode);
		}
	}
}

/*
 * Maps one exemption code to an ExemptionCode element with Code and Description attributes, in
 * both directions.
 */
using System.Xml;
using OCL_Persist;

namespace RapidRedact
{
	public class XmlExCode: BaseElement
	{
		public const string Tag = "ExemptionCode";

		public string Code { get; private set; }
		public string Description { get; private set; }

		public XmlExCode()
		{
		}

		/// <summary>
		/// Runs on the opening tag; XmlExCodes turns the strings read here into an ExemptionCode
		/// when its own element closes.
		/// </summary>
		public override void Start(XmlHelper helper)
		{
			Code = helper.GetStringAttribute("Code");
			Description = helper.GetStringAttribute("Description");
		}

		public XmlExCode(ExemptionCode exCode)
		{
			Code = exCode.Code;
			Description = exCode.Description;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(Tag);
			XmlHelper.SetAttribute(writer, "Code", Code);
			XmlHelper.SetAttribute(writer, "Description", Description);
			writer.WriteEndElement();
		}
	}
}

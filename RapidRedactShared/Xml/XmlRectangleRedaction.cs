/*
 * Reads and writes a rectangle redaction as a RectangleRedaction element whose Top, Left, Right
 * and Bottom attributes share one Unit attribute. Name, pages and exemption codes come from
 * XmlRedactionBase, and XmlTemplate also accepts the OldTag name.
 */
using System.Xml;
using OCL_Persist;
using OCL_Trapeze;

namespace RapidRedact
{
	public class XmlRectangleRedaction: XmlRedactionBase
	{
		public const string Tag = "RectangleRedaction";
		public const string OldTag = "Region";

		public Distance Top { get; private set; }
		public Distance Left { get; private set; }
		public Distance Right { get; private set; }
		public Distance Bottom { get; private set; }

		public XmlRectangleRedaction()
		{
		}

		public override void Start(XmlHelper helper)
		{
			// The base call sets the name and resets pages and codes before the edges are read.
			base.Start(helper);

			var unitName = helper.GetStringAttribute("Unit");
			var unit = GetUnit(unitName);

			Top = GetDistance(helper, "Top", unit);
			Left = GetDistance(helper, "Left", unit);
			Right = GetDistance(helper, "Right", unit);
			Bottom = GetDistance(helper, "Bottom", unit);
		}

		public XmlRectangleRedaction(TemplateRedaction redaction)
			: base(redaction.Name, redaction.Pages, redaction.ShowExCodeLine, redaction.ExemptionCodes)
		{
			// Mirrors the check in XmlFullPageRedaction, so each kind of redaction is written only
			// by its own element class.
			if (redaction.IsFullPage)
			{
				throw new XmlException("Attempting to write a full-page redaction to XML as a rectangle redaction.");
			}

			Top = redaction.Top;
			Left = redaction.Left;
			Right = redaction.Right;
			Bottom = redaction.Bottom;
		}

		public void Write(XmlWriter writer)
		{
			// All four edges are written in Left's unit, with the others converted, so mixed units
			// collapse into one Unit attribute; a unit that GetUnitName cannot name, such as
			// pixels, throws.
			var unit = this.Left.Unit;

			writer.WriteStartElement(Tag);

			WriteAttributes(writer);
			XmlHelper.SetAttribute(writer, "Unit", GetUnitName(unit));
			XmlHelper.SetAttribute(writer, "Top", this.Top.ToUnit(unit));
			XmlHelper.SetAttribute(writer, "Left", this.Left.ToUnit(unit));
			XmlHelper.SetAttribute(writer, "Right", this.Right.ToUnit(unit));
			XmlHelper.SetAttribute(writer, "Bottom", this.Bottom.ToUnit(unit));

			WriteChildren(writer);
			writer.WriteEndElement();
		}

		Units GetUnit(string unitName)
		{
			// Matching ignores case: for example, "Inches" lowers to "inches" and gives
			// Units.Inches, which Write later names "inch". Any spelling not listed throws.
			switch (unitName.ToLower())
			{
				case "mm":
				case "millimetre":
				case "millimetres":
				case "millimeter":
				case "millimeters":
					return Units.Millimetres;

				case "cm":
				case "centimetre":
				case "centimetres":
				case "centimeter":
				case "centimeters":
					return Units.Centimetres;

				case "\"":
				case "in":
				case "in.":
				case "inch":
				case "inches":
					return Units.Inches;

				default:
					throw new XmlException(string.Format("Unknown unit \"{0}\" for template redaction", unitName));
			}
		}

		string GetUnitName(Units unit)
		{
			switch (unit)
			{
				case Units.Centimetres:
					return "cm";

				case Units.Inches:
					return "inch";

				case Units.Millimetres:
					return "mm";

				default:
					throw new XmlException(string.Format("Unknown unit \"{0}\" for template redaction", unit));
			}
		}

		/// <summary>
		/// Each edge is read as a double and tagged with the element's single unit.
		/// </summary>
		Distance GetDistance(XmlHelper helper, string attributeName, Units unit)
		{
			var value = helper.GetDoubleAttribute(attributeName);
			return new Distance(value, unit);
		}
	}
}

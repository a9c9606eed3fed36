using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using OCL_Trapeze;

namespace RapidRedact
{
	/// <summary>
	/// Represents a distance between two points in a particular unit of measurement.
	/// </summary>
	/// <seealso cref="RapidRedact.Template"/>
	public class Distance
	{

		//--- Class Methods ---

		/// <summary>
		/// Parses a string representation of a distance, consisting of a number
		/// plus a unit of measurement.  Recognizes a numerous unit variations.
		/// </summary>
		
		public static Distance Parse(string s)
		{
			return Parse(s, Units.None);
		}

		/// <summary>
		/// Parses a string representation of a distance.  If the string contains
		/// no unit, uses the specified <paramref name="defaultUnit"/>.
		/// </summary>

		public static Distance Parse(string s, Units defaultUnit)
		{
			Distance result;
			if (!TryParse(s, out result, defaultUnit))
			{
				throw new FormatException(String.Format("\"{0}\" is not a valid distance.", s));
			}

			return result;
		}

		/// <summary>
		/// Attempts to parse a string representation of a distance, consisting of
		/// a number plus units of measurement.  Accepts distances without units, if a
		/// default is specified by calling <see cref="TryParse(string, out Distance, Units)"/>.
		/// Defers a more specific description of any error to the caller.
		/// </summary>
		/// <returns>True if the string could be parsed, false otherwise.</returns>
		/// <remarks>Recognizes many variations on unit words, not just the abbreviations.</remarks>

		public static bool TryParse(string s, out Distance result)
		{
			return TryParse(s, out result, Units.None);
		}

		/// <summary>
		/// Attempts to parse a string representation of a distance, determining the
		/// unit according to all the variations of <paramref name="s"/> that we recognize.
		/// Such a string might spell the unit (e.g., "millimeters"), use an abbreviation
		/// (e.g., "mm."), or provide no unit information at all, in which case we use
		/// the caller's supplied <paramref name="defaultUnit"/>.
		/// </summary>
		/// <remarks>Recognizes many variations on unit words, not just the abbreviations.</remarks>

		public static bool TryParse(string s, out Distance result, Units defaultUnit)
		{
			// Each pattern is anchored at both ends and no name appears under two units, so at
			// most one pattern can match and the enumeration order does not matter. A null s
			// throws here at Trim.
			foreach (Regex r in unitsByNameRegex.Keys)
			{
				Match match = r.Match(s.Trim());
				if (match.Success)
				{
					// If a pattern matches but its number does not parse, as in "1.2.3 mm", this
					// returns false at once and the default unit is not tried.
					return TryParseValue(match.Groups[1].Value, unitsByNameRegex[r], out result);
				}
			}

			// Units.None means there is no default, so a bare number such as "12" fails. With a
			// default, the whole string goes to double.TryParse, whose Float style also accepts a
			// sign or exponent ("-3", "1e2") that the unit patterns reject.
			if (defaultUnit != Units.None)
			{
				return TryParseValue(s.Trim(), defaultUnit, out result);
			}

			result = null;
			return false;
		}

		//--- Constructor ---

		/// <summary>
		/// Constructs a distance with the specified value in the
		/// specified unit of measurement.
		/// </summary>

		public Distance(double value, Units unit)
		{
			Value = value;
			Unit = unit;
		}

		//--- Fields ---

		/// <summary>
		/// The value of this distance in its given <see cref="Unit"/>.
		/// </summary>

		public readonly double Value;

		/// <summary>
		/// The unit in which this distance is expressed.
		/// </summary>
		
		public readonly Units Unit;

		//--- Class Methods ---

		/// <summary>
		/// Subtracts <paramref name="rhs"/> from <paramref name="lhs"/>, and returns
		/// the result in the units of <paramref name="lhs"/>.
		/// </summary>

		public static Distance operator - (Distance lhs, Distance rhs)
		{
			// Convert both values to a known common unit, so we can subtract them...
			TiffDocument.Units lhsConvertUnit = TiffDocument.FromGenericUnit(lhs.Unit);
			TiffDocument.Units rhsConvertUnit = TiffDocument.FromGenericUnit(rhs.Unit);
			// rhs is converted into lhs's unit and the result keeps lhs's unit, so a + b and b + a
			// hold the same length in different units. A null operand throws.
			double rhsValue = TiffDocument.ChangeUnits(rhs.Value, rhsConvertUnit, lhsConvertUnit);

			// ...and return the result with the left-hand-side units.

			return new Distance(lhs.Value - rhsValue, lhs.Unit);
		}

		/// <summary>
		/// Adds <paramref name="rhs"/> to <paramref name="lhs"/>, and returns
		/// the result in the units of <paramref name="lhs"/>.
		/// </summary>

		public static Distance operator + (Distance lhs, Distance rhs)
		{
			// Convert both values to a known common unit, so we can add them...
			TiffDocument.Units lhsConvertUnit = TiffDocument.FromGenericUnit(lhs.Unit);
			TiffDocument.Units rhsConvertUnit = TiffDocument.FromGenericUnit(rhs.Unit);
			double rhsValue = TiffDocument.ChangeUnits(rhs.Value, rhsConvertUnit, lhsConvertUnit);

			// ...and return the result with the left-hand-side units.

			return new Distance(lhs.Value + rhsValue, lhs.Unit);
		}

		//--- Methods ---

		/// <summary>
		/// Expresses this distance as a number of pixels in the specified
		/// resolution and rounds to the nearest pixel.
		/// </summary>

		public int ToPixels(TiffDocument.ResolutionScale pageResolution)
		{
			TiffDocument.Units thisConvertUnit = TiffDocument.FromGenericUnit(Unit);
			TiffDocument.Units pageConvertUnit = TiffDocument.FromGenericUnit(pageResolution.unit);
			double pageUnits = TiffDocument.ChangeUnits(Value, thisConvertUnit, pageConvertUnit);
			// numerator/denominator give pixels per page unit. Math.Round rounds midpoints to
			// even: 0.5 in at 300/1 pixels per inch gives 150, and a result of exactly 2.5 pixels
			// gives 2.
			return (int)Math.Round(pageUnits * pageResolution.numerator / pageResolution.denominator);
		}

		public override string ToString()
		{
			return ToString(Unit);
		}

		/// <summary>
		/// Expresses this distance as a numeric value in a different unit.
		/// </summary>

		public double ToUnit(Units unit)
		{
			TiffDocument.Units thisConvertUnit = TiffDocument.FromGenericUnit(Unit);
			TiffDocument.Units unitsConvertUnit = TiffDocument.FromGenericUnit(unit);
			return TiffDocument.ChangeUnits(Value, thisConvertUnit, unitsConvertUnit);
		}

		/// <summary>
		/// Expresses the value of a this distance in the specified unit, in the
		/// form "(number) (unit abbreviation)," e.g., "1 in." or "12 rods."
		/// </summary>

		public string ToString(Units unit)
		{
			double v = ToUnit(unit);
			// G4 keeps four significant digits and uses the current culture, so 12.3456 mm prints
			// as "12.35 mm". Values of 10000 or more switch to exponent form, e.g. "1.235E+04".
			return String.Format("{0:G4} {1}", v, Name(unit));
		}

		//--- Class Methods ---

		/// <summary>
		/// Maps text patterns that might be unit names to unit identifiers.
		/// </summary>

		static Distance()
		{
			// The static constructor fills the table before any Parse or TryParse call can use it.
			// Keys are Regex instances compared by reference, so Add never rejects one here.
			unitsByNameRegex = new Dictionary<Regex, Units>();
			AddUnit(Units.Point,      "pt", "pt.", "point", "points");
			AddUnit(Units.Micrometre, "μm", "micrometre", "micrometres", "micrometer", "micrometers");
			AddUnit(Units.Millimetre, "mm", "millimetre", "millimetres", "millimeter", "millimeters");
			AddUnit(Units.Centimetre, "cm", "centimetre", "centimetres", "centimeter", "centimeters");
			AddUnit(Units.Decimetre,  "dm", "decimetre", "decimetres", "decimeter", "decimeters");
			AddUnit(Units.Metre,      "m", "metre", "metres", "meter", "meters");
			AddUnit(Units.Decametre,  "dam", "decametre", "decametres", "decameter", "decameters", "dekametre", "dekametres", "dekameter", "dekameters");
			AddUnit(Units.Kilometre,  "km", "kilometre", "kilometres", "kilometer", "kilometers");
			// The quote and apostrophe let 5" parse as inches and 3' as feet.
			AddUnit(Units.Inch,       "\"", "in", "in.", "inch", "inches");
			AddUnit(Units.Link,       "l", "li", "lnk", "l.", "li.", "lnk.", "link", "links");
			AddUnit(Units.Foot,       "'", "ft", "ft.", "foot", "feet");
			AddUnit(Units.Yard,       "yd", "yd.", "yard", "yards");
			AddUnit(Units.Rod,        "rod", "rods", "perch", "perches");
			AddUnit(Units.Chain,      "chain", "chains");
			AddUnit(Units.Furlong,    "furlong", "furlongs");
			AddUnit(Units.Mile,       "mile", "miles");
		}

		/// <summary>
		/// Adds a unit to the mapping of possible textual expressions to unit
		/// identifiers, from which we parse distances.
		/// </summary>

		static void AddUnit(Units unit, params string[] unitNames)
		{
			Regex nameRegex = MakePattern(unitNames);
			unitsByNameRegex.Add(nameRegex, unit);
		}

		/// <summary>
		/// Creates a case-insensitive regular expression that matches a number followed
		/// by any of the specified unit names, capturing the number.
		/// </summary>

		static Regex MakePattern(params string[] unitNames)
		{
			// Group 1 takes only digits and dots, so signs, exponents and thousands separators
			// never match a unit pattern. Whitespace before the unit is optional, so "5mm" and "5
			// mm" both match.
			StringBuilder pattern = new StringBuilder(@"^((?:\d|\.)+)\s*(?:");

			bool first = true;
			foreach (string n in unitNames)
			{
				if (first)
				{
					pattern.Append(n);
				}
				else
				{
					pattern.AppendFormat("|{0}", Regex.Escape(n));
				}

				first = false;
			}

			// Anchoring to the whole trimmed string stops "m" from matching inside "5mm" and
			// rejects trailing text. For points the result is
			// ^((?:\d|\.)+)\s*(?:pt|pt\.|point|points)$.
			pattern.Append(")$");
			// IgnoreCase makes "5 MM" millimetres and "5 L" a link.
			return new Regex(pattern.ToString(), RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Parses a string as a number of a specified unit.  At this point we've already removed any words expressing that unit.
		/// </summary>

		private static bool TryParseValue(string s, Units unit, out Distance result)
		{
			double v;
			// InvariantCulture makes "." the decimal separator whatever the system locale.
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
			{
				result = new Distance(v, unit);
				return true;
			}

			result = null;
			return false;
		}

		//--- Methods ---

		private string Name(Units unit)
		{
			switch (unit)
			{
			case Units.Point:      return "pt";
			case Units.Micrometre: return "μm";
			case Units.Millimetre: return "mm";
			case Units.Centimetre: return "cm";
			case Units.Decimetre:  return "decimeters";
			case Units.Metre:      return "m";
			case Units.Decametre:  return "dekameters";
			case Units.Kilometre:  return "km";
			case Units.Inch:       return "in.";
			case Units.Link:       return "links";
			case Units.Foot:       return "ft.";
			case Units.Yard:       return "yd.";
			case Units.Rod:        return "rods";
			case Units.Chain:      return "chains";
			case Units.Furlong:    return "furlongs";
			case Units.Mile:       return "miles";
			// Units.None and any unlisted value print as "?".
			default:               return "?";
			}
		}

		//--- Fields ---

		private static Dictionary<Regex, Units> unitsByNameRegex;
	}
}

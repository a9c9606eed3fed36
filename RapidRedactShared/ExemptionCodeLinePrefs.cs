/*
 * Wraps a binary preference block for exemption-code lines and exposes one colour, stored as RGB
 * bytes at offsets 8 to 10.
 */
using System.Drawing;

using OCL_Trapeze;

namespace RapidRedact
{
	public class ExemptionCodeLinePrefs : TrapezeBinaryPrefs
	{
        internal ExemptionCodeLinePrefs(byte[] rawData)
            : base(rawData)
        {
        }

        public Color Colour
        {
            get { return GetColour(8); }
            set { SetColour(value, 8); }
        }
    }
}

// Stand-in for OCL_Trapeze.TrapezeColour: a Windows COLORREF (0x00BBGGRR) with "no colour" as -1.
using System.Drawing;

namespace OCL_Trapeze
{
    public struct TrapezeColour
    {
        private readonly int colorRef;

        private TrapezeColour(int colorRef)
        {
            this.colorRef = colorRef;
        }

        public TrapezeColour(int red, int green, int blue)
        {
            colorRef = (red & 0xff) | ((green & 0xff) << 8) | ((blue & 0xff) << 16);
        }

        public TrapezeColour(Color colour) : this(colour.R, colour.G, colour.B)
        {
        }

        public static readonly TrapezeColour NoColour = new TrapezeColour(-1);
        public static readonly TrapezeColour Black = new TrapezeColour(0, 0, 0);

        public static explicit operator int(TrapezeColour colour) => colour.colorRef;
        public static explicit operator TrapezeColour(int colorRef) => new TrapezeColour(colorRef);

        internal bool IsNoColour => colorRef == -1;

        internal Color ToColor() => IsNoColour
            ? Color.Empty
            : Color.FromArgb(colorRef & 0xff, (colorRef >> 8) & 0xff, (colorRef >> 16) & 0xff);

        public override string ToString() => IsNoColour ? "NoColour" : $"0x{colorRef:x6}";
    }
}

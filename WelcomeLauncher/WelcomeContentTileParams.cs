/*
 * Plain settings holder. WelcomeContentTile's constructor reads each value once to build its
 * controls and run its first layout.
 */
using System.Drawing;

namespace WelcomeLauncher
{
    public class WelcomeContentTileParams
    {
        public string Name { get; set; }
        public WelcomeContentLayout Layout { get; set; }
        public Image Image { get; set; }
        public Size ImageSize { get; set; }
        public string Heading { get; set; }
        public string Description { get; set; }
        public string Footer { get; set; }
    }
}

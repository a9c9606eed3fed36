using System.Drawing;

namespace RapidRedactSharedUI
{
    /// <summary>
    /// Images shared by the programs' windows. The product's art is not in the source:
    /// each image is a blank placeholder of the size the windows expect.
    /// </summary>
    public static class SharedResources
    {
        /// <summary>
        /// Each property builds a new Bitmap on every read, so two reads never share an object and
        /// each caller owns the image it gets, including disposing it.
        /// </summary>
        public static Bitmap about_16 => new Bitmap(16, 16);
        public static Bitmap about_16_hot => new Bitmap(16, 16);
        public static Bitmap help_16 => new Bitmap(16, 16);
        public static Bitmap help_16_hot => new Bitmap(16, 16);
        public static Bitmap settings_gear_16 => new Bitmap(16, 16);
        public static Bitmap settings_gear_16_hot => new Bitmap(16, 16);
        public static Bitmap three_dots_16 => new Bitmap(16, 16);
        public static Bitmap three_dots_16_2 => new Bitmap(16, 16);
        public static Bitmap home_24 => new Bitmap(24, 24);
        public static Bitmap home_24_hot => new Bitmap(24, 24);
        public static Bitmap objective_redact_logo => new Bitmap(160, 32);
        public static Bitmap about_redact_logo => new Bitmap(240, 60);
        public static Bitmap about_redact_logo_2 => new Bitmap(240, 60);
    }
}

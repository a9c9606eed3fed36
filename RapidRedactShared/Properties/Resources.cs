using System.Drawing;

namespace RapidRedact.Properties
{
    /// <summary>
    /// The library's images. The product's own art is not in the source: the icon is the system's application icon.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Returns the shared system icon, so callers must not dispose it.
        /// </summary>
        internal static Icon Icon => SystemIcons.Application;
    }
}

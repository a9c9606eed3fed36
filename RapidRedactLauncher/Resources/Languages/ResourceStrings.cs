/*
 * Looks up the launcher's localised strings in the current UI culture, using one ResourceManager
 * that is created on first use and then reused.
 */
using System.Globalization;
using System.Resources;

namespace RapidRedact.Resources.Languages
{
    internal class ResourceStrings
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's name; otherwise GetString
                    // throws MissingManifestResourceException.
                    resourceMan = new ResourceManager("RapidRedact.Resources.Languages.ResourceStrings", typeof(ResourceStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Returns null if the resources have no entry with this name.
        /// </summary>
        internal static string ProductName => ResourceManager.GetString("ProductName", CultureInfo.CurrentUICulture);

        internal static string LauncherExe => ResourceManager.GetString("LauncherExe", CultureInfo.CurrentUICulture);
    }
}

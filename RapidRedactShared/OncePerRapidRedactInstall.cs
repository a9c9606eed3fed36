using System.IO;
using System.Windows.Forms;
using OCL_Logging;
using OCL_Persist;

namespace RapidRedact
{
    /// <summary>
    /// Tells the first run of an installed version of the product from the later ones: remembers the
    /// version in the registry (HKEY_CURRENT_USER\&lt;RapidRedact.RegistryRoot&gt;\Activities).
    /// </summary>
    public class OncePerRapidRedactInstall
    {
        private const string Activity = "First run of install";

        private static string KeyPath => Path.Combine(RapidRedact.RegistryRoot, "Activities");

        /// <summary>Logs (and remembers) the first run of this installed version.</summary>
        public void CheckForFirstRun(IWin32Window owner)
        {
            string install = RapidRedact.AssemblyVersion.ToString();
            // Any stored value other than the current version, including none at all, counts as a
            // first run.
            if (RegistryHelper.GetString(Activity, KeyPath, null) == install)
            {
                return;
            }
            // The version is stored before logging, so the next start of this version returns
            // early.
            RegistryHelper.SetString(install, Activity, KeyPath);
            Log.Info($"First run of {RapidRedact.ProductName} {install}");
        }
    }
}

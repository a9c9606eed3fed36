/*
 * Wraps the page numbering library and turns its integer return codes into dialog results, an out
 * flag, log entries or a RapidRedactException. The static constructor runs once, before any
 * wrapper method is first used. It moves stored settings from the V2 registry location to the
 * current one under both the current-user and local-machine hives, then initialises the library
 * with the current settings root. A non-zero code from initialisation throws inside the static
 * constructor, which reaches callers as a TypeInitializationException and leaves the class
 * unusable for the rest of the process. NumberPages and RecordPageNumbersUsed pass the plugin's
 * window handle to the library.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using RapidRedact;
using OCL_Page_Number;
using OCL_Trapeze;
using OCL_Logging;
using OCL_Persist;

namespace BrivoNex
{
    /// <summary>
    /// Provides access to Page Numbering interface available from custom plugins.
    /// </summary>
    public class PageNumberingLibWrapper
    {
        static PageNumberingLibWrapper()
        {
            // Each hive is migrated on its own, and both are done before the library is
            // initialised against the new root.
            UpgradeV2Settings(Microsoft.Win32.Registry.CurrentUser);
            UpgradeV2Settings(Microsoft.Win32.Registry.LocalMachine);

            int retVal = PageNumberingLib.InitPageNumberLib(
                            Settings.PageNumbersSettingsRoot,
                            "Objective Redact",
                            RR_Annotation.pageNumberGroup);

            if (retVal != 0)
            {
                throw new RapidRedactException("Failed to initialise Page Numbering library", retVal);
            }
        }

        private static void UpgradeV2Settings(RegistryKey rootKey)
        {
            string oldSubKeyName = Settings.V2PageNumbersSettingsRoot;
            string newSubKeyName = Settings.PageNumbersSettingsRoot;

            try
            {
                // If the new key already exists the old one is left alone, so current settings are
                // never overwritten and later runs do nothing here.
                if (RegistryHelper.Exists(newSubKeyName, rootKey))
                {
                    return;
                }

                if (!RegistryHelper.Exists(oldSubKeyName, rootKey))
                {
                    return;
                }

                // The copy comes before the delete, so if the copy throws the delete is skipped
                // and the old settings stay in place.
                RegistryHelper.CopyKey(oldSubKeyName, newSubKeyName, rootKey);
                RegistryHelper.DeleteSubKey(rootKey, oldSubKeyName);
            }
            catch (Exception e)
            {
                // Failures are only logged, so a migration problem never stops the static
                // constructor from initialising the library.
                Log.Warning("Failed to rename existing page numbering settings key: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Displays the Page Numbering settings dialog.
        /// </summary>
        /// <param name="parent">Parent of the dialog window.</param>
        /// <returns>The dialog result</returns>
        public static DialogResult EditSettings(Form parent)
        {
            Log.Verbose("Page numbering: editing page numbering settings", 1);
            int retVal = PageNumberingLib.EditSettings(parent);
            // Only codes 1 and 2 produce a result; every other code throws, and -2 is reported as
            // the library not being initialised.
            switch (retVal)
            {
                case 1:
                    Log.Info("Page numbering: edited page numbering settings successfully", 1);
                    return DialogResult.OK;

                case 2:
                    Log.Info("Page numbering: edit page numbering settings cancelled", 1);
                    return DialogResult.Cancel;

                case -1:
                    throw new RapidRedactException("Failed to edit Page Numbering settings");

                case -2:
                    throw new RapidRedactException("Library not initialized");

                default:
                    throw new RapidRedactException("Failed to edit Page Numbering settings", retVal);
            }
        }

        /// <summary>
        /// Numbers the selected pages.
        /// </summary>
        /// <param name="trapezePlugin">The Trapeze plugin instance.</param>
        /// <param name="cancelledByUser">Set to true when the user cancelled the operation.</param>
        public static void NumberPages(TrapezePlugin trapezePlugin, out bool cancelledByUser)
        {
            Log.Verbose("Page numbering: applying page numbering", 1);
            int retVal = PageNumberingLib.NumberPages(trapezePlugin.HWnd);
            switch (retVal)
            {
                case 0:
                    cancelledByUser = false;
                    Log.Info("Page numbering: applied page numbering successfully", 1);
                    break;

                // The out parameter is set on both paths that return normally, so callers can tell
                // success from a user cancel without catching anything.
                case 1223:/*ERROR_CANCELLED*/
                    cancelledByUser = true;
                    Log.Info("Page numbering: page numbering cancelled by user", 1);
                    break;

                default://General failure
                    throw new RapidRedactException("Failed to apply page numbers.", retVal);
            }
        }


        /// <summary>
        /// Asks the library to record which page numbers were used for the plugin's window; code 87
        /// is logged as not needed rather than treated as a failure.
        /// </summary>
        public static void RecordPageNumbersUsed(TrapezePlugin trapezePlugin)
        {
            Log.Verbose("Page numbering: recording use of page numbers", 1);
            int retVal = PageNumberingLib.RecordPageNumbersUsed(trapezePlugin.HWnd);
            switch (retVal)
            {
                case 0:
                    Log.Verbose("Page numbering: recorded use of page numbers successfully", 1);
                    break;

                case 87:
                    Log.Verbose("Page numbering: recording use of page numbers not needed", 1);
                    break;

                default:
                    throw new RapidRedactException("Failed to record which page numbers have been used.", retVal);
             }
        }
    }
}

// Stand-in for the outside native page-numbering library OCL_Page_Number (PageNumberingLib). That library is
// not part of this build, so page numbering is not available: the calls that would number pages or edit
// their settings log that and return a failure code (ERROR_NOT_SUPPORTED); no pages are ever numbered.
using System;
using System.Windows.Forms;
using OCL_Logging;

namespace OCL_Page_Number
{
    public static class PageNumberingLib
    {
        private const int Success = 0;
        private const int NotInitialised = -2;
        private const int NotSupported = 50;        // ERROR_NOT_SUPPORTED
        private const int NothingToRecord = 87;     // no page numbers were applied, so none to record

        private static bool initialised;

        /// <summary>Starts the library; returns 0 on success.</summary>
        public static int InitPageNumberLib(string settingsRoot, string productName, string annotationGroup)
        {
            initialised = true;
            Log.Info($"Page numbering library is not available in this build (settings '{settingsRoot}', product '{productName}'): page numbering can't be applied.");
            return Success;
        }

        /// <summary>Shows the page numbering settings; returns 1 (OK), 2 (cancelled), or an error code.</summary>
        public static int EditSettings(Form parent)
        {
            if (!initialised)
            {
                return NotInitialised;
            }
            Log.Warning("Page numbering settings can't be edited: the page numbering library is not available in this build.");
            return NotSupported;
        }

        /// <summary>Numbers the pages of the document in the given window; returns 0, 1223 (cancelled), or an error code.</summary>
        public static int NumberPages(IntPtr window)
        {
            if (!initialised)
            {
                return NotInitialised;
            }
            Log.Warning("Pages can't be numbered: the page numbering library is not available in this build.");
            return NotSupported;
        }

        /// <summary>Records which page numbers the document in the given window used; returns 0, 87 (nothing to record), or an error code.</summary>
        public static int RecordPageNumbersUsed(IntPtr window)
        {
            if (!initialised)
            {
                return NotInitialised;
            }
            return NothingToRecord;
        }
    }
}

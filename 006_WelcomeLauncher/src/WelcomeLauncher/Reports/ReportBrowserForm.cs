// PLACEHOLDER (issue 7, reports): only what MainWelcomeForm calls, so that the program builds.
using OCL_UI;

namespace RapidRedact.Reporting.Browser
{
    public class ReportBrowserForm : OdlForm
    {
        public ReportBrowserForm()
        {
            Text = "Reports";
        }
    }
}

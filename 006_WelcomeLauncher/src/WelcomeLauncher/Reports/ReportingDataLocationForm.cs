// PLACEHOLDER (issue 7, reports): only what MainWelcomeForm calls, so that the program builds.
using OCL_UI;

namespace RapidRedact
{
    public class ReportingDataLocationForm : OdlForm
    {
        public ReportingDataLocationForm()
        {
            Text = "Reporting Data Location";
        }
    }
}

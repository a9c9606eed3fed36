// PLACEHOLDER (issue 7, reports): only what MainWelcomeForm calls, so that the program builds.
using OCL_UI;

namespace WelcomeLauncher
{
    public class ReportingNotLicensedForm : OdlForm
    {
        public ReportingNotLicensedForm()
        {
            Text = "Reporting";
        }
    }
}

// PLACEHOLDER (issue 7, projects view): only what ProjectView calls, so that the program builds.
// The form that edits a project's search targets and template is written under that issue.
using System.Collections.Generic;
using OCL_Trapeze;
using OCL_UI;
using RapidRedact;

namespace WelcomeLauncher
{
    public class AutomaticRedactionsForm : OdlForm
    {
        public AutomaticRedactionsForm(TrapezePlugin trapezePlugin, Notifier notifier, Trapeze trapeze,
            DocumentManagerInvocation documentManager)
        {
            Text = "Automatic Redactions";
        }

        public List<SearchTarget> SearchTargets { get; } = new List<SearchTarget>();

        public Template Template { get; }
    }
}

using System;

namespace RapidRedact
{
    /// <summary>
    /// Represents the method used by the controller to open the help file.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">No event info provided.</param>
    public delegate void ShowHelpHandler(object sender, EventArgs e);
}

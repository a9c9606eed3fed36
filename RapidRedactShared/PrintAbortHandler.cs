using System;

namespace RapidRedact
{
    /// <summary>
    ///  Encapsulates the method the controller calls when printing of a file is canceled before it
    ///  completes, either by the user or because of an error.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The EventArgs that provides event info</param>
    public delegate void PrintAbortHandler(object sender, EventArgs e);
}

#region Using statements


#endregion

namespace RapidRedact
{
    /// <summary>
    /// Encapsulates the method called after a page is added to the project (before accepting the next
    /// page to add).
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The AddPageEventArgs that provides the document format</param>
    public delegate void AddPageHandler(object sender, AddPageEventArgs e);
}

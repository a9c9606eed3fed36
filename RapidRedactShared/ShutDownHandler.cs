namespace RapidRedact
{
    /// <summary>
    /// Represents the method that will carry out the shutdown after a restart.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The ShutDownEventArgs encapsulate the restart reason and optional additional information</param>
    public delegate void ShutDownHandler(object sender, ShutDownEventArgs e);
}

namespace RapidRedact
{
    /// <summary>Represents the method called when the printer monitor encounters a job it cannot handle.</summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The CancelPrinterJobEventArgs that report the job error</param>
    public delegate void CancelPrinterJobHandler(object sender, CancelPrinterJobEventArgs e);
}

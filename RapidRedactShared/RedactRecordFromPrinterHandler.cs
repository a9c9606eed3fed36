namespace RapidRedact
{
    /// <summary>
    /// Encapsulates the method the processor layer will call once a new file is to be added from the printer.
    /// </summary>
    /// <param name="sender">The RapidRedactController source of the event.</param>
    /// <param name="e">The RedactFileFromPrinterEventArgs encapsulte the event data.</param>
    public delegate void RedactRecordFromPrinterHandler(object sender, RedactRecordFromPrinterEventArgs e);
}

namespace RapidRedact
{
    /// <summary>
    /// Represents the method that will acknowledge the job id that was retrieved for a given file to be printed.
    /// </summary>
    /// <param name="sender">The RapidRedactView source of the event.</param>
    /// <param name="e">Args that contain the job id retrieved.</param>
    public delegate void GetJobIdHandler(object sender, GetJobIdEventArgs e);
}

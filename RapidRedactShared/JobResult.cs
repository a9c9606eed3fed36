namespace RapidRedact
{
    /// <summary>
    /// How a redaction job ended - succeeded or with an error. Errors are
    /// reported via events.
    /// </summary>
    public enum JobResult
    {
        /// <summary>There were no errors.</summary>
        Success = 0,
        /// <summary>User or system canceled.</summary>
        Cancelled = 1,
        /// <summary>Too long.</summary>
        TimedOut = 2,
        /// <summary>Need the password.</summary>
        PasswordRequired = 3,
        /// <summary>The job failed.</summary>
        Fail = 4
    }
}

using System;

namespace RapidRedact
{
  /// <summary>
  /// When printing is interrupted
  /// </summary>
  [Flags]
  public enum PrinterJobStatus
  {
    /// <summary>Blocked</summary>
    Blocked           = 0x00000200,
    /// <summary>Successful completion</summary>
    Complete          = 0x00001000,
    /// <summary>Deleted</summary>
    Deleted           = 0x00000100,
    /// <summary>Deleting</summary>
    Deleting          = 0x00000004,
    /// <summary>Print error</summary>
    Error             = 0x00000002,
    /// <summary>Offline</summary>
    Offline           = 0x00000020,
    /// <summary>Out of paper</summary>
    PaperOut          = 0x00000040,
    /// <summary>Paused</summary>
    Paused            = 0x00000001,
    /// <summary>Page was printed</summary>
    Printed           = 0x00000080,
    /// <summary>Printing</summary>
    Printing          = 0x00000010,
    /// <summary>Resuming periodic retry</summary>
    Restarted         = 0x00000800,
    /// <summary>Spooling</summary>
    Spooling          = 0x00000008,
    /// <summary>User intervention required</summary>
    UserIntervention  = 0x00000400,
  }
}

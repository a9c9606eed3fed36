/*
 * Processing states of a project item, including unsupported and error.
 */
namespace RapidRedact
{
  public enum ProjectItemStatus
  {
    Unprocessed,
    BeingProcessed,
    Processed,
    Unsupported,
    Error
  }
}

/*
 * Enumerates a source kind: none, a file, or a printer.
 */
namespace RapidRedact
{
  public enum Source { None, File, Printer }
}

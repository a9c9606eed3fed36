/*
 * INI-file or registry backing; only registry groups are editable.
 */
namespace RapidRedact.ExCodeGroups
{
  public enum ExCodeGroupStorage {IniFile, Registry}
}

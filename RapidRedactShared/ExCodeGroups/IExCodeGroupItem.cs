/*
 * Common view of menu items: name, description, and menu-or-leaf flag.
 */
namespace RapidRedact.ExCodeGroups
{
  public interface IExCodeGroupItem
  {
    string Name { get; }

    string Description { get; }

    bool IsMenu { get; }
  }
}

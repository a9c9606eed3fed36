/*
 * Exposes only whether the license is a trial license.
 */
namespace RapidRedact
{
  public interface IRedactLicense
  {
    bool IsTrialLicense { get; }
  }
}

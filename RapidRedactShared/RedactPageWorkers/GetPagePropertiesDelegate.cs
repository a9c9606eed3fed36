/*
 * Handler signature taking a sender and a GetPagePropertiesEventArgs.
 */
namespace RapidRedact.RedactPageWorkers
{
  public delegate void GetPagePropertiesDelegate(object sender, GetPagePropertiesEventArgs e);
}

/*
 * Signature for handlers that receive activated project items and their sender.
 */
namespace WelcomeLauncher.Events
{
    public delegate void ProjectItemActivatedHandler(object sender, ProjectItemActivatedEventArgs e);
}

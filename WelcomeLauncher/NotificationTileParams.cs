/*
 * Values that a NotificationTile is built from: name, layout, heading and description.
 */
namespace WelcomeLauncher
{
    public class NotificationTileParams
    {
        public string Name { get; set; }
        public WelcomeContentLayout Layout { get; set; }
        public string Heading { get; set; }
        public string Description { get; set; }
    }
}

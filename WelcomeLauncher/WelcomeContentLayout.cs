/*
 * Names a welcome content arrangement: none, or small, medium or large, each in landscape or
 * portrait.
 */
namespace WelcomeLauncher
{
    public enum WelcomeContentLayout
    {
        None = 0,
        LandscapeSmall = 1,
        LandscapeMedium = 2,
        LandscapeLarge = 3,
        PortraitSmall = 4,
        PortraitMedium = 5,
        PortraitLarge = 6,
    }
}

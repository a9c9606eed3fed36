namespace WelcomeLauncher
{
    /// <summary>Indexes of the sidebar button images in the main form's buttonImageList (normal, then hot).</summary>
    public enum ButtonImageIndex
    {
        /// <summary>
        /// Each hot image directly follows its normal one, so hot = normal + 1, e.g. Projects 2 and
        /// ProjectsHot 3.
        /// </summary>
        HamburgerMenu = 0,
        HamburgerMenuHot = 1,
        Projects = 2,
        ProjectsHot = 3,
        Reports = 4,
        ReportsHot = 5
    }
}

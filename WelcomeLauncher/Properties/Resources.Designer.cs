namespace WelcomeLauncher.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("WelcomeLauncher.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap objective_redact_sidebar
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("objective_redact_sidebar", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_default_folders
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_default_folders", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_default_folders_2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_default_folders_2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_drag_drop
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_drag_drop", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_quick_start
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_quick_start", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_quick_start_2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_quick_start_2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_scan
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_scan", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tile_scan_2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tile_scan_2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap welcome_lets_get_started
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("welcome_lets_get_started", resourceCulture); }
        }

        internal static System.Drawing.Bitmap welcome_lets_get_started_2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("welcome_lets_get_started_2", resourceCulture); }
        }

        internal static System.Drawing.Bitmap welcome_lets_get_started_small
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("welcome_lets_get_started_small", resourceCulture); }
        }

        internal static System.Drawing.Bitmap welcome_lets_get_started_small_2
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("welcome_lets_get_started_small_2", resourceCulture); }
        }
    }
}

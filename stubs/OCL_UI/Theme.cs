// Stand-in for the outside UI library OCL_UI: Theme (the colours and fonts of the current theme),
// and DefaultTheme (the built-in themes, chosen by name).
using System.Drawing;
using System.Windows.Forms;

namespace OCL_UI
{
    /// <summary>The built-in themes. The RapidRedact ones share the palettes of the plain ones.</summary>
    public enum DefaultTheme
    {
        Light,
        Dark,
        RapidRedactLight,
        RapidRedactDark
    }

    /// <summary>Colours and fonts of the theme in use; set once at start-up with Initialize.</summary>
    public class Theme
    {
        private static Theme _current;

        private Theme()
        {
        }

        /// <summary>The theme in use; the dark theme until Initialize is called.</summary>
        public static Theme Current
        {
            get
            {
                if (_current == null)
                {
                    _current = Create(DefaultTheme.Dark, Color.FromArgb(46, 191, 186), Color.FromArgb(14, 176, 170));
                }

                return _current;
            }
        }

        /// <summary>Makes one of the built-in themes current, with the given accent colours.</summary>
        public static void Initialize(DefaultTheme theme, Color brandColor1, Color brandColor2)
        {
            _current = Create(theme, brandColor1, brandColor2);
        }

        /// <summary>Background of windows and views.</summary>
        public Color Layer1BGC { get; private set; }

        /// <summary>Background of fields, lists and tiles.</summary>
        public Color FieldBGC { get; private set; }

        /// <summary>Background of the title bar and sidebar.</summary>
        public Color TitleBarBGC { get; private set; }

        /// <summary>Main text colour.</summary>
        public Color MainTC { get; private set; }

        /// <summary>Accent colour.</summary>
        public Color BrandColor1 { get; private set; }

        /// <summary>Second accent colour, used when the mouse is over an accented control.</summary>
        public Color BrandColor2 { get; private set; }

        public string FontName { get; private set; }

        public Font Heading1Font { get; private set; }

        private static Theme Create(DefaultTheme name, Color brandColor1, Color brandColor2)
        {
            var theme = new Theme
            {
                BrandColor1 = brandColor1,
                BrandColor2 = brandColor2,
                FontName = "Segoe UI"
            };
            theme.Heading1Font = new Font(theme.FontName, 16F, FontStyle.Bold);

            if (name == DefaultTheme.Light || name == DefaultTheme.RapidRedactLight)
            {
                theme.Layer1BGC = Color.FromArgb(243, 243, 243);
                theme.FieldBGC = Color.White;
                theme.TitleBarBGC = Color.FromArgb(90, 98, 108);
                theme.MainTC = Color.FromArgb(40, 40, 40);
            }
            else
            {
                theme.Layer1BGC = Color.FromArgb(70, 77, 86);
                theme.FieldBGC = Color.FromArgb(56, 62, 70);
                theme.TitleBarBGC = Color.FromArgb(36, 40, 46);
                theme.MainTC = Color.White;
            }

            return theme;
        }
    }
}

// Stand-in for the outside UI library OCL_UI: OdlButton, a flat Button coloured by the current
// theme according to its OdlButtonGroup, which can be shown as selected.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OCL_UI
{
    /// <summary>The kinds of button, each with its own look.</summary>
    public enum OdlButtonGroup
    {
        None,
        Primary,
        Secondary,
        ProjectView_ThreeDotButton,
        ProjectView_RedactButton
    }

    public class OdlButton : Button
    {
        private OdlButtonGroup _group;
        private bool _isSelected;
        private bool _isSidebarButton;
        private bool _mouseOver;
        private Image _normalImage;
        private Image _hotImage;

        public OdlButton()
        {
            FlatStyle = FlatStyle.Flat;
            ApplyStyle();
        }

        [DefaultValue(OdlButtonGroup.None)]
        public OdlButtonGroup OdlButtonGroup
        {
            get { return _group; }
            set
            {
                _group = value;
                ApplyStyle();
            }
        }

        /// <summary>True to show the button as the selected one (e.g. the sidebar button of the view shown).</summary>
        [DefaultValue(false)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                ApplyStyle();
            }
        }

        /// <summary>Gives the button the sidebar look, with an image that is highlighted
        /// while the mouse is over it or it is selected.</summary>
        internal void MakeSidebarButton(Image image, Image hotImage)
        {
            _isSidebarButton = true;
            _normalImage = image;
            _hotImage = hotImage;
            ImageAlign = ContentAlignment.MiddleCenter;
            ApplyStyle();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            UpdateImage();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            UpdateImage();
            base.OnMouseLeave(e);
        }

        private void UpdateImage()
        {
            if (!_isSidebarButton)
            {
                return;
            }

            Image = (_mouseOver || _isSelected) && _hotImage != null ? _hotImage : _normalImage;
        }

        private void ApplyStyle()
        {
            var theme = Theme.Current;
            FlatAppearance.BorderColor = theme.BrandColor1;

            if (_isSidebarButton)
            {
                BackColor = _isSelected ? theme.Layer1BGC : theme.TitleBarBGC;
                FlatAppearance.MouseOverBackColor = theme.Layer1BGC;
                FlatAppearance.BorderSize = 0;
                UpdateImage();
                return;
            }

            switch (_group)
            {
                case OdlButtonGroup.Primary:
                case OdlButtonGroup.ProjectView_RedactButton:
                    BackColor = theme.BrandColor1;
                    ForeColor = Color.White;
                    FlatAppearance.MouseOverBackColor = theme.BrandColor2;
                    FlatAppearance.BorderSize = 0;
                    break;
                case OdlButtonGroup.ProjectView_ThreeDotButton:
                    BackColor = theme.FieldBGC;
                    ForeColor = theme.MainTC;
                    FlatAppearance.MouseOverBackColor = theme.Layer1BGC;
                    FlatAppearance.BorderSize = 0;
                    break;
                default:
                    BackColor = theme.FieldBGC;
                    ForeColor = theme.MainTC;
                    FlatAppearance.MouseOverBackColor = theme.Layer1BGC;
                    FlatAppearance.BorderColor = _group == OdlButtonGroup.Secondary ? theme.BrandColor1 : theme.MainTC;
                    FlatAppearance.BorderSize = 1;
                    break;
            }

            if (_isSelected)
            {
                FlatAppearance.BorderColor = theme.BrandColor1;
                FlatAppearance.BorderSize = 2;
            }
        }
    }
}

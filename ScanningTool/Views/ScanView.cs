/*
 * A user control that hosts a Trapeze plugin in the space of a hidden placeholder panel and
 * exposes that panel and its two buttons to the owning form. SetTrapezePlugin must be called
 * before the control loads, because the plugin is added only in the Load handler. If no plugin has
 * been supplied, only the themed background is applied.
 */
using OCL_Trapeze;
using OCL_UI;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScanningTool.Views
{
    public partial class ScanView : UserControl, IOdlView
    {
        private TrapezePlugin _trapezePlugin;

        public ScanView()
        {
            InitializeComponent();
        }


        public void SetTrapezePlugin(TrapezePlugin trapezePlugin)
        {
            _trapezePlugin = trapezePlugin;
        }

        #region Event handling


        private void ScanView_Load(object sender, EventArgs e)
        {
            // Applied before the plugin check, so the background is themed even when no plugin is
            // hosted.
            BackColor = Theme.Current.Layer1BGC;

            if (_trapezePlugin == null) return; // none without a licence: the form shows "Scanning Not Licensed"
            // Only the size is copied from the placeholder, and the plugin is added to this
            // control rather than inside the panel.
            _trapezePlugin.Size = pluginPlaceholderPanel.Size;
            Controls.Add(_trapezePlugin);
        }

        #endregion

        #region Public properties

        public Panel PluginPlaceholderPanel { get { return pluginPlaceholderPanel; } }
        public OdlButton FinishedScanningButton { get { return finishedScanningButton; } }
        public OdlButton CloseButton { get { return closeButton; } }

        #endregion

    }
}

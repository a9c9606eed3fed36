namespace ScanningTool.Views
{
    partial class ScanView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pluginPlaceholderPanel = new System.Windows.Forms.Panel();
            this.pluginPlaceholderLabel = new System.Windows.Forms.Label();
            this.finishedScanningButton = new OCL_UI.OdlButton();
            this.closeButton = new OCL_UI.OdlButton();
            this.pluginPlaceholderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pluginPlaceholderPanel
            // 
            this.pluginPlaceholderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pluginPlaceholderPanel.BackColor = System.Drawing.Color.Transparent;
            this.pluginPlaceholderPanel.Controls.Add(this.pluginPlaceholderLabel);
            this.pluginPlaceholderPanel.Location = new System.Drawing.Point(0, 0);
            this.pluginPlaceholderPanel.Name = "pluginPlaceholderPanel";
            this.pluginPlaceholderPanel.Size = new System.Drawing.Size(700, 59);
            this.pluginPlaceholderPanel.TabIndex = 1;
            this.pluginPlaceholderPanel.Visible = false;
            // 
            // pluginPlaceholderLabel
            // 
            this.pluginPlaceholderLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pluginPlaceholderLabel.AutoSize = true;
            this.pluginPlaceholderLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pluginPlaceholderLabel.Location = new System.Drawing.Point(284, 23);
            this.pluginPlaceholderLabel.Name = "pluginPlaceholderLabel";
            this.pluginPlaceholderLabel.Size = new System.Drawing.Size(130, 13);
            this.pluginPlaceholderLabel.TabIndex = 0;
            this.pluginPlaceholderLabel.Text = "Trapeze plug-in goes here";
            this.pluginPlaceholderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // finishedScanningButton
            // 
            this.finishedScanningButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.finishedScanningButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.finishedScanningButton.IsSelected = false;
            this.finishedScanningButton.Location = new System.Drawing.Point(439, 73);
            this.finishedScanningButton.Name = "finishedScanningButton";
            this.finishedScanningButton.Size = new System.Drawing.Size(167, 23);
            this.finishedScanningButton.TabIndex = 8;
            this.finishedScanningButton.Text = "&Finished Scanning";
            this.finishedScanningButton.OdlButtonGroup = OCL_UI.OdlButtonGroup.Primary;
            this.finishedScanningButton.UseVisualStyleBackColor = true;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.closeButton.IsSelected = false;
            this.closeButton.Location = new System.Drawing.Point(612, 73);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 7;
            this.closeButton.Text = "&Close";
            this.closeButton.OdlButtonGroup = OCL_UI.OdlButtonGroup.Secondary;
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // ScanView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.finishedScanningButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.pluginPlaceholderPanel);
            this.Name = "ScanView";
            this.Size = new System.Drawing.Size(700, 108);
            this.Load += new System.EventHandler(this.ScanView_Load);
            this.pluginPlaceholderPanel.ResumeLayout(false);
            this.pluginPlaceholderPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pluginPlaceholderPanel;
        private System.Windows.Forms.Label pluginPlaceholderLabel;
        private OCL_UI.OdlButton finishedScanningButton;
        private OCL_UI.OdlButton closeButton;
    }
}

using System;
using RapidRedact.Processes;

namespace RapidRedact.Licence_dialogs
{
    public class FormLicenseWarning : OCL_UI.OdlForm
    {
        private readonly Notifier _notifier;
        readonly string _productUrl = RapidRedact.ContactUrl;

        private System.ComponentModel.IContainer components;
        private OCL_UI.OdlLinkLabel warningLinkLabel;
        private OCL_UI.OdlLinkLabel purchaseContactLinkLabel;
        private OCL_UI.OdlButton useCurrentLicenceButton;
        private OCL_UI.OdlButton newLicenceButton;

        public FormLicenseWarning(string title, string warning, Notifier notifier)
            : this(title, warning, notifier, null)
        {
        }

        /// <summary>
        /// Passing null for useCurrentLicenceButtonText keeps the designer text "Use &amp;current
        /// license".
        /// </summary>
        public FormLicenseWarning(string title, string warning, Notifier notifier, string useCurrentLicenceButtonText)
        {
            InitializeComponent();
            SetTitle(title);
            warningLinkLabel.Text = warning;
            // Relies on _productUrl already being set; field initializers run before the
            // constructor body, so it is.
            InitialisePurchaseLink();

            if (useCurrentLicenceButtonText != null)
                useCurrentLicenceButton.Text = useCurrentLicenceButtonText;

            _notifier = notifier;

            CustomisationHelper.Customise(this);
        }

        private void SetTitle(string title)
        {
            Text = title;
        }

        private void InitialisePurchaseLink()
        {
            var prefix = String.Format("To purchase a license for {0}, please visit our website ", RapidRedact.ProductName);
            purchaseContactLinkLabel.Text = String.Format("{0}{1}", prefix, _productUrl);
            // Only the URL after the prefix is clickable. For example, a 50-character prefix and a
            // 20-character URL give LinkArea(50, 20), which replaces the designer's (36, 21).
            purchaseContactLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(prefix.Length, _productUrl.Length);
        }

        private void purchaseContactLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ProcessLauncher.Browse(_productUrl, this);
        }

        private void newLicenceButton_Click(object sender, EventArgs e)
        {
            var displayText = new System.Text.StringBuilder();
            displayText.AppendLine("Please enter your license key information exactly as it appears in the email that was sent to you.");
            displayText.AppendLine();
            displayText.AppendFormat("Alternatively you can click the \"{0}\" button and select the license file that was attached to the email.", "I have a license file");

            var formEnterLicense = new FormEnterLicense("New License", displayText.ToString(), _notifier);
            // Cancelling the licence entry dialog leaves this warning open so the user can choose
            // again.
            if (formEnterLicense.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                Close();
        }
        
        private void useCurrentLicenceButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLicenseWarning));
            warningLinkLabel = new OCL_UI.OdlLinkLabel();
            purchaseContactLinkLabel = new OCL_UI.OdlLinkLabel();
            useCurrentLicenceButton = new OCL_UI.OdlButton();
            newLicenceButton = new OCL_UI.OdlButton();
            SuspendLayout();
            // 
            // warningLinkLabel
            // 
            warningLinkLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(46, 191, 186);
            warningLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            warningLinkLabel.BackColor = System.Drawing.Color.FromArgb(70, 77, 86);
            warningLinkLabel.ForeColor = System.Drawing.Color.White;
            warningLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            warningLinkLabel.LinkColor = System.Drawing.Color.FromArgb(46, 191, 186);
            warningLinkLabel.Location = new System.Drawing.Point(13, 39);
            warningLinkLabel.Name = "warningLinkLabel";
            warningLinkLabel.Size = new System.Drawing.Size(469, 39);
            warningLinkLabel.TabIndex = 0;
            warningLinkLabel.Text = "Warning goes here";
            warningLinkLabel.VisitedLinkColor = System.Drawing.Color.FromArgb(128, 226, 222);
            // 
            // purchaseContactLinkLabel
            // 
            purchaseContactLinkLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(46, 191, 186);
            purchaseContactLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            purchaseContactLinkLabel.BackColor = System.Drawing.Color.FromArgb(70, 77, 86);
            purchaseContactLinkLabel.ForeColor = System.Drawing.Color.White;
            purchaseContactLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(36, 21);
            purchaseContactLinkLabel.LinkColor = System.Drawing.Color.FromArgb(46, 191, 186);
            purchaseContactLinkLabel.Location = new System.Drawing.Point(13, 82);
            purchaseContactLinkLabel.Name = "purchaseContactLinkLabel";
            purchaseContactLinkLabel.Size = new System.Drawing.Size(469, 26);
            purchaseContactLinkLabel.TabIndex = 1;
            purchaseContactLinkLabel.Text = "Purchase email link goes here.";
            purchaseContactLinkLabel.UseCompatibleTextRendering = true;
            purchaseContactLinkLabel.VisitedLinkColor = System.Drawing.Color.FromArgb(128, 226, 222);
            purchaseContactLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(purchaseContactLinkLabel_LinkClicked);
            // 
            // useCurrentLicenceButton
            // 
            useCurrentLicenceButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            useCurrentLicenceButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            useCurrentLicenceButton.IsSelected = false;
            useCurrentLicenceButton.Location = new System.Drawing.Point(339, 139);
            useCurrentLicenceButton.Name = "useCurrentLicenceButton";
            useCurrentLicenceButton.Size = new System.Drawing.Size(142, 23);
            useCurrentLicenceButton.TabIndex = 4;
            useCurrentLicenceButton.Text = "Use &current license";
            useCurrentLicenceButton.OdlButtonGroup = OCL_UI.OdlButtonGroup.Secondary;
            useCurrentLicenceButton.UseVisualStyleBackColor = true;
            useCurrentLicenceButton.Click += new EventHandler(useCurrentLicenceButton_Click);
            // 
            // newLicenceButton
            // 
            newLicenceButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            newLicenceButton.IsSelected = false;
            newLicenceButton.Location = new System.Drawing.Point(191, 139);
            newLicenceButton.Name = "newLicenceButton";
            newLicenceButton.Size = new System.Drawing.Size(142, 23);
            newLicenceButton.TabIndex = 3;
            newLicenceButton.Text = "I have a &new license";
            newLicenceButton.OdlButtonGroup = OCL_UI.OdlButtonGroup.Primary;
            newLicenceButton.UseVisualStyleBackColor = true;
            newLicenceButton.Click += new EventHandler(newLicenceButton_Click);
            // 
            // FormLicenseWarning
            // 
            AcceptButton = newLicenceButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = useCurrentLicenceButton;
            ClientSize = new System.Drawing.Size(494, 174);
            Controls.Add(newLicenceButton);
            Controls.Add(useCurrentLicenceButton);
            Controls.Add(purchaseContactLinkLabel);
            Controls.Add(warningLinkLabel);
            Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormLicenseWarning";
            Sizable = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Title goes here";
            ResumeLayout(false);
        }
    }
}

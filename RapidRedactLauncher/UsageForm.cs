/*
 * Shows a fixed-layout dialog describing the launcher's command-line syntax and switches. Either
 * constructor builds the controls, sets the intro text, then passes the form to the customisation
 * helper twice: once on its own, and once with upper-cased executable and product names. The
 * stored intro text reaches its label only when the form loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OCL_UI;
using RapidRedact;
using RapidRedact.Resources.Languages;

namespace CommandLineLauncher
{
    public class UsageForm : OdlForm
    {
        /// <summary>
        /// Kept until Load, because the label is filled in only then; whichever constructor ran
        /// decides the value.
        /// </summary>
        private string introText;

        private IContainer components;
        private OdlLabel introLabel;
        private OdlLabel commandLineLabel;
        private OdlLabel targetFileLabel;
        private OdlLabel targetFileDescriptionLabel;
        private OdlLabel targetsSwitchLabel;
        private OdlLabel targetsSwitchDescriptionLabel;
        private OdlLabel deleteSwitchLabel;
        private OdlLabel deleteSwitchDescriptionLabel;
        private OdlLabel originSwitchLabel;
        private OdlLabel originSwitchDescriptionLabel;
        private OdlLabel passwordSwitchLabel;
        private OdlLabel helpSwitchLabel;
        private OdlLabel passwordSwitchDescriptionLabel;
        private OdlLabel helpSwitchDescriptionLabel;
        private OdlButton closeButton;

        public UsageForm()
        {
            InitializeComponent();
            introText = string.Format("{0} redacts document files ({1}).", ResourceStrings.ProductName, RapidRedact.RapidRedact.Version);
            CustomisationHelper.Customise(this);
            CustomiseExeName();
        }

        public UsageForm(string message)
        {
            InitializeComponent();
            introText = message;
            // Adds 26 pixels for a caller's message. introLabel is anchored on all four sides, so
            // it grows by the same amount, while the bottom-anchored rows move down with the
            // bottom edge.
            Height += 26;
            CustomisationHelper.Customise(this);
            CustomiseExeName();
        }

        /// <summary>
        /// Both names are upper-cased before being passed on, as is the command text shown in
        /// commandLineLabel.
        /// </summary>
        private void CustomiseExeName() // call once, before showing, when applicable
        {
            string originalExe = ResourceStrings.LauncherExe.ToUpper();
            string actualExe = ResourceStrings.ProductName.ToUpper();
            CustomisationHelper.Customise(this, originalExe, actualExe);
        }

        #region Event handlers

        private void UsageForm_Load(object sender, EventArgs e)
        {
            introLabel.Text = introText;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// closeButton is both AcceptButton and CancelButton, so Enter and Escape close the form as
        /// a click does.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UsageForm));
            introLabel = new OdlLabel();
            commandLineLabel = new OdlLabel();
            targetFileLabel = new OdlLabel();
            targetFileDescriptionLabel = new OdlLabel();
            targetsSwitchLabel = new OdlLabel();
            targetsSwitchDescriptionLabel = new OdlLabel();
            deleteSwitchLabel = new OdlLabel();
            deleteSwitchDescriptionLabel = new OdlLabel();
            originSwitchLabel = new OdlLabel();
            originSwitchDescriptionLabel = new OdlLabel();
            passwordSwitchLabel = new OdlLabel();
            helpSwitchLabel = new OdlLabel();
            passwordSwitchDescriptionLabel = new OdlLabel();
            helpSwitchDescriptionLabel = new OdlLabel();
            closeButton = new OdlButton();
            SuspendLayout();
            // 
            // introLabel
            // 
            introLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            introLabel.BackColor = Color.Transparent;
            introLabel.ForeColor = Color.White;
            introLabel.Location = new Point(13, 46);
            introLabel.Name = "introLabel";
            introLabel.Size = new Size(559, 26);
            introLabel.TabIndex = 0;
            introLabel.Text = "Product version and description goes here.";
            // 
            // commandLineLabel
            // 
            commandLineLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            commandLineLabel.BackColor = Color.Transparent;
            commandLineLabel.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            commandLineLabel.ForeColor = Color.White;
            commandLineLabel.Location = new Point(12, 76);
            commandLineLabel.Name = "commandLineLabel";
            commandLineLabel.Size = new Size(560, 52);
            commandLineLabel.TabIndex = 1;
            commandLineLabel.Text = "    CONTOSO REDACT filename [/targets targetsfile] [/pass password] [/delete]\r\nor  CONTOSO REDACT /origin code\r\nor  CONTOSO REDACT /help";
            // 
            // targetFileLabel
            // 
            targetFileLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            targetFileLabel.AutoSize = true;
            targetFileLabel.BackColor = Color.Transparent;
            targetFileLabel.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            targetFileLabel.ForeColor = Color.White;
            targetFileLabel.Location = new Point(27, 130);
            targetFileLabel.Name = "targetFileLabel";
            targetFileLabel.Size = new Size(61, 11);
            targetFileLabel.TabIndex = 2;
            targetFileLabel.Text = "filename";
            // 
            // targetFileDescriptionLabel
            // 
            targetFileDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            targetFileDescriptionLabel.BackColor = Color.Transparent;
            targetFileDescriptionLabel.ForeColor = Color.White;
            targetFileDescriptionLabel.Location = new Point(94, 130);
            targetFileDescriptionLabel.Name = "targetFileDescriptionLabel";
            targetFileDescriptionLabel.Size = new Size(478, 26);
            targetFileDescriptionLabel.TabIndex = 3;
            targetFileDescriptionLabel.Text = "The document file to be redacted.";
            // 
            // targetsSwitchLabel
            // 
            targetsSwitchLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            targetsSwitchLabel.AutoSize = true;
            targetsSwitchLabel.BackColor = Color.Transparent;
            targetsSwitchLabel.Font = new Font("Lucida Console", 8.25F);
            targetsSwitchLabel.ForeColor = Color.White;
            targetsSwitchLabel.Location = new Point(27, 159);
            targetsSwitchLabel.Name = "targetsSwitchLabel";
            targetsSwitchLabel.Size = new Size(61, 11);
            targetsSwitchLabel.TabIndex = 4;
            targetsSwitchLabel.Text = "/targets";
            // 
            // targetsSwitchDescriptionLabel
            // 
            targetsSwitchDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            targetsSwitchDescriptionLabel.BackColor = Color.Transparent;
            targetsSwitchDescriptionLabel.ForeColor = Color.White;
            targetsSwitchDescriptionLabel.Location = new Point(94, 159);
            targetsSwitchDescriptionLabel.Name = "targetsSwitchDescriptionLabel";
            targetsSwitchDescriptionLabel.Size = new Size(478, 26);
            targetsSwitchDescriptionLabel.TabIndex = 5;
            targetsSwitchDescriptionLabel.Text = "targetsfile is a file specifying text that will be redacted automatically (/t)";
            // 
            // deleteSwitchLabel
            // 
            deleteSwitchLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            deleteSwitchLabel.AutoSize = true;
            deleteSwitchLabel.BackColor = Color.Transparent;
            deleteSwitchLabel.Font = new Font("Lucida Console", 8.25F);
            deleteSwitchLabel.ForeColor = Color.White;
            deleteSwitchLabel.Location = new Point(27, 190);
            deleteSwitchLabel.Name = "deleteSwitchLabel";
            deleteSwitchLabel.Size = new Size(54, 11);
            deleteSwitchLabel.TabIndex = 6;
            deleteSwitchLabel.Text = "/delete";
            // 
            // deleteSwitchDescriptionLabel
            // 
            deleteSwitchDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            deleteSwitchDescriptionLabel.BackColor = Color.Transparent;
            deleteSwitchDescriptionLabel.ForeColor = Color.White;
            deleteSwitchDescriptionLabel.Location = new Point(94, 190);
            deleteSwitchDescriptionLabel.Name = "deleteSwitchDescriptionLabel";
            deleteSwitchDescriptionLabel.Size = new Size(478, 26);
            deleteSwitchDescriptionLabel.TabIndex = 7;
            deleteSwitchDescriptionLabel.Text = "Contoso Redact will create a redacted copy, then delete the document file (/d)";
            // 
            // originSwitchLabel
            // 
            originSwitchLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            originSwitchLabel.AutoSize = true;
            originSwitchLabel.BackColor = Color.Transparent;
            originSwitchLabel.Font = new Font("Lucida Console", 8.25F);
            originSwitchLabel.ForeColor = Color.White;
            originSwitchLabel.Location = new Point(27, 220);
            originSwitchLabel.Name = "originSwitchLabel";
            originSwitchLabel.Size = new Size(54, 11);
            originSwitchLabel.TabIndex = 8;
            originSwitchLabel.Text = "/origin";
            // 
            // originSwitchDescriptionLabel
            // 
            originSwitchDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            originSwitchDescriptionLabel.BackColor = Color.Transparent;
            originSwitchDescriptionLabel.ForeColor = Color.White;
            originSwitchDescriptionLabel.Location = new Point(94, 220);
            originSwitchDescriptionLabel.Name = "originSwitchDescriptionLabel";
            originSwitchDescriptionLabel.Size = new Size(478, 26);
            originSwitchDescriptionLabel.TabIndex = 9;
            originSwitchDescriptionLabel.Text = "code represents the location of the document in a document management system (/o)";
            // 
            // passwordSwitchLabel
            // 
            passwordSwitchLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            passwordSwitchLabel.AutoSize = true;
            passwordSwitchLabel.BackColor = Color.Transparent;
            passwordSwitchLabel.Font = new Font("Lucida Console", 8.25F);
            passwordSwitchLabel.ForeColor = Color.White;
            passwordSwitchLabel.Location = new Point(27, 250);
            passwordSwitchLabel.Name = "passwordSwitchLabel";
            passwordSwitchLabel.Size = new Size(40, 11);
            passwordSwitchLabel.TabIndex = 10;
            passwordSwitchLabel.Text = "/pass";
            // 
            // helpSwitchLabel
            // 
            helpSwitchLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            helpSwitchLabel.AutoSize = true;
            helpSwitchLabel.BackColor = Color.Transparent;
            helpSwitchLabel.Font = new Font("Lucida Console", 8.25F);
            helpSwitchLabel.ForeColor = Color.White;
            helpSwitchLabel.Location = new Point(27, 280);
            helpSwitchLabel.Name = "helpSwitchLabel";
            helpSwitchLabel.Size = new Size(40, 11);
            helpSwitchLabel.TabIndex = 12;
            helpSwitchLabel.Text = "/help";
            // 
            // passwordSwitchDescriptionLabel
            // 
            passwordSwitchDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            passwordSwitchDescriptionLabel.BackColor = Color.Transparent;
            passwordSwitchDescriptionLabel.ForeColor = Color.White;
            passwordSwitchDescriptionLabel.Location = new Point(94, 250);
            passwordSwitchDescriptionLabel.Name = "passwordSwitchDescriptionLabel";
            passwordSwitchDescriptionLabel.Size = new Size(478, 26);
            passwordSwitchDescriptionLabel.TabIndex = 11;
            passwordSwitchDescriptionLabel.Text = "password will be used to open targetfile, if it is a secure PDF (/p)";
            // 
            // helpSwitchDescriptionLabel
            // 
            helpSwitchDescriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            helpSwitchDescriptionLabel.BackColor = Color.Transparent;
            helpSwitchDescriptionLabel.ForeColor = Color.White;
            helpSwitchDescriptionLabel.Location = new Point(94, 280);
            helpSwitchDescriptionLabel.Name = "helpSwitchDescriptionLabel";
            helpSwitchDescriptionLabel.Size = new Size(478, 26);
            helpSwitchDescriptionLabel.TabIndex = 13;
            helpSwitchDescriptionLabel.Text = "Displays this message, listing command-line options (/?)";
            // 
            // closeButton
            // 
            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.IsSelected = false;
            closeButton.Location = new Point(497, 338);
            closeButton.Margin = new Padding(3, 4, 3, 4);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 22);
            closeButton.TabIndex = 14;
            closeButton.Text = "&Close";
            closeButton.OdlButtonGroup = OdlButtonGroup.None;
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += new EventHandler(closeButton_Click);
            // 
            // UsageForm
            // 
            AcceptButton = closeButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            ClientSize = new Size(592, 374);
            Controls.Add(closeButton);
            Controls.Add(helpSwitchLabel);
            Controls.Add(passwordSwitchLabel);
            Controls.Add(helpSwitchDescriptionLabel);
            Controls.Add(passwordSwitchDescriptionLabel);
            Controls.Add(originSwitchDescriptionLabel);
            Controls.Add(originSwitchLabel);
            Controls.Add(deleteSwitchDescriptionLabel);
            Controls.Add(deleteSwitchLabel);
            Controls.Add(targetsSwitchDescriptionLabel);
            Controls.Add(targetsSwitchLabel);
            Controls.Add(targetFileDescriptionLabel);
            Controls.Add(targetFileLabel);
            Controls.Add(commandLineLabel);
            Controls.Add(introLabel);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            this.MinimumSize = new Size(564, 374);
            Name = "UsageForm";
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Contoso Redact Command Line Usage";
            this.Load += new EventHandler(UsageForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}

/*
 * Shows a license response message in a dialog, turning each Markdown-style "[label](url)" in the
 * text into a clickable link that opens the url in a browser. The constructor sets the raw text on
 * the link label, then SetLinkMessage repeatedly calls GetNextLink, which finds the next
 * bracket-paren group, records a link area and url, and strips the Markdown syntax from the
 * working string through RemoveMarkdownURL. The label text is replaced with the stripped string
 * after each link. A link click passes the stored url to ProcessLauncher.Browse and logs any
 * failure instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OCL_Logging;

using RapidRedact.Processes;

namespace RapidRedact.Licence_dialogs
{
    public class FormMarkdownLicenseResponse : OCL_UI.OdlForm
    {
        private IContainer components;
        private OCL_UI.OdlLinkLabel instructionsLinkLabel;
        private OCL_UI.OdlButton okButton;
        private ErrorProvider errorProvider;
        private OpenFileDialog openFileDialog;

        public FormMarkdownLicenseResponse(string title, string message, Notifier notifier)
        {
            InitializeComponent();
            SetTitle(title);
            SetLinkMessage(instructionsLinkLabel, message);
            CustomisationHelper.Customise(this);
            okButton.Select();
        }

        /// <summary>
        /// Returns true only when '[', ']', '(' and ')' occur in that order; they need not be
        /// adjacent, so "a[b]c(d)" also counts. Each search starts just past the previous match,
        /// and IndexOf's -1 plus one gives 0 for "not found".
        /// </summary>
        public static bool MessageHasMarkdownLinks(string message)
        {
            int pos = 0;

            pos = message.IndexOf("[", pos) + 1;
            if (pos == 0) return false;

            pos = message.IndexOf("]", pos) + 1;
            if (pos == 0) return false;

            pos = message.IndexOf("(", pos) + 1;
            if (pos == 0) return false;

            pos = message.IndexOf(")", pos) + 1;
            if (pos == 0) return false;

            return true;
        }

        private void SetLinkMessage(LinkLabel label, string msg)
        {
            string url = "";
            string workingString;
            int areaStart;
            int areaLength;
            int labelPos = 0;
            bool gotNextLink = true;

            // The label first shows the raw message; if no link is found it stays that way.
            label.Text = msg;
            workingString = msg;

            while (gotNextLink)
            {
                // The loop ends at the first message with no further complete bracket-paren group;
                // labelPos carries on from the end of the last link's label in the
                // already-stripped string.
                gotNextLink = GetNextLink(ref workingString, ref labelPos, out url, out areaStart, out areaLength);
                // An empty label such as "[](url)" gives a length of 0, so no link is added, but
                // its Markdown is still removed from the working string.
                if (gotNextLink && areaLength >= 1)
                {
                    label.Links.Add(areaStart, areaLength, url);
                    label.Text = workingString;
                }
            }

        }

        private bool GetNextLink(ref string msg, ref int pos, out string url, out int areaStart, out int areaLength)
        {
            int markdownLabelStart;
            int markdownLabelEnd;
            int markdownURLStart = 0;
            int markdownURLEnd = 0;
           
            areaStart = 0;
            areaLength = 0;
            url = "";
            
            pos = msg.IndexOf("[", pos) + 1;
            if (pos == 0) return false;

            markdownLabelStart = pos;

            pos = msg.IndexOf("]", pos) + 1;
            if (pos == 0) return false;

            markdownLabelEnd = pos;

            pos = msg.IndexOf("(", pos) + 1;
            if (pos == 0) return false;

            // Unlike the other markers, this keeps the index of '(' itself rather than the index
            // after it.
            markdownURLStart = pos-1;

            pos = msg.IndexOf(")", pos) + 1;
            if (pos == 0) return false;

            markdownURLEnd = pos;
            
            areaStart = markdownLabelStart - 1;
            // Subtracting the extra 1 drops the ']' that labelEnd points past.
            areaLength = markdownLabelEnd - markdownLabelStart-1;

            url = msg.Substring(markdownURLStart + 1, markdownURLEnd - markdownURLStart - 2);
            // Continuing from the end of the label is valid because the string is shortened only
            // after this point, and the removed text lies beyond it.
            pos = areaStart + areaLength;
            msg = RemoveMarkdownURL(msg, markdownLabelStart, markdownLabelEnd, markdownURLStart, markdownURLEnd);
            return true;
        }

        /// <summary>
        /// Rebuilds msg from four pieces: the text before '[', the label, any text between ']' and
        /// '(', and the text after ')'. Each guard skips a zero-length piece.
        /// </summary>
        private string RemoveMarkdownURL(string msg, int labelPos, int labelEnd, int urlPos, int urlEnd)
        {
            string newres = "";
            
            if (labelPos > 0)
            { 
                // Cuts off the '[', which sits at labelPos - 1.
                newres = msg.Substring(0, labelPos-1);
            }
            if (labelEnd-labelPos-1 > 0)
            {
                newres = newres + msg.Substring(labelPos, labelEnd - labelPos-1);
            }
            if (urlPos - labelEnd > 0)
            {
                newres = newres + msg.Substring(labelEnd, urlPos - labelEnd) ;
            }
            if (msg.Length - urlEnd > 0)
            {
                newres = newres + msg.Substring(urlEnd, msg.Length - urlEnd);
            }
            return newres;
        }
             
        private void SetTitle(string title)
        {
            Text = title;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        
        private void OnLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only links added by SetLinkMessage carry a string; anything else is ignored.
            string url = e.Link.LinkData as string;
            if (url == null) return;

            try
            {
                // Browse restores the cursor itself, but any launch failure reaches this catch and
                // is only logged.
                ProcessLauncher.Browse(url, this);
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Unable to browse to address '{url}'");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMarkdownLicenseResponse));
            instructionsLinkLabel = new OCL_UI.OdlLinkLabel();
            okButton = new OCL_UI.OdlButton();
            errorProvider = new ErrorProvider(components);
            openFileDialog = new OpenFileDialog();
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // instructionsLinkLabel
            // 
            instructionsLinkLabel.ActiveLinkColor = Color.HotPink;
            instructionsLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            instructionsLinkLabel.BackColor = Color.Transparent;
            instructionsLinkLabel.Font = new Font("Segoe UI", 9F);
            instructionsLinkLabel.ForeColor = Color.White;
            instructionsLinkLabel.LinkArea = new LinkArea(0, 0);
            instructionsLinkLabel.LinkColor = Color.HotPink;
            instructionsLinkLabel.Location = new Point(12, 35);
            instructionsLinkLabel.Name = "instructionsLinkLabel";
            instructionsLinkLabel.Size = new Size(416, 132);
            instructionsLinkLabel.TabIndex = 0;
            instructionsLinkLabel.Text = "Instructions with links go here";
            instructionsLinkLabel.VisitedLinkColor = Color.DeepPink;
            instructionsLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(OnLinkClick);
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.IsSelected = false;
            okButton.Location = new Point(353, 170);
            okButton.Name = "okButton";
            okButton.OdlButtonGroup = OCL_UI.OdlButtonGroup.None;
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(OkButton_Click);
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            errorProvider.Icon = (Icon)resources.GetObject("errorProvider.Icon");
            // 
            // openFileDialog
            // 
            openFileDialog.Filter = "License files|*.rrl*|All files|*.*";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = "Select a License File";
            // 
            // FormMarkdownLicenseResponse
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(440, 205);
            Controls.Add(instructionsLinkLabel);
            Controls.Add(okButton);
            Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormMarkdownLicenseResponse";
            Sizable = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Title goes here";
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
        }
    }
}

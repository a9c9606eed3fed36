using System.Drawing;
using System.Windows.Forms;

using OCL_UI;
using OCL_Logging;

namespace RapidRedact
{
  /// <summary>
  /// Provides a form for message box messages, with an option to hide the message in future.
  /// </summary>
  /// <remarks>
  /// This form does NOT have Cancel or No buttons. That will probably have to change if this form
  /// gets used for question messages.
  /// </remarks>
  public class HideOptionForm : OdlForm
  {
    /// <summary>
    /// Creates and initialises instance of HideOptionForm
    /// </summary>
    /// <param name="title">Form title</param>
    /// <param name="text">The message text</param>
    /// <param name="level">The message importance level, which in this form is used only to
    /// determine the icon.</param>
    public HideOptionForm(string title, string text, LogLevels level)
    {
      // Must run first: the Set* calls below use messageLabel, iconPictureBox and the form size
      // that it creates.
      InitializeComponent();
      SetTitle(title);
      SetMessageText(text);
      SetIcon(level);

      // Called last, once the title, text and icon are in place.
      CustomisationHelper.Customise(this);
    }

    /// <summary>
    /// True if the form user has checked the box to hide future occurrences of this message.
    /// </summary>
    public bool HideMessage
    {
      get
      {
        return hideCheckBox.Checked;
      }
    }

    #region Private methods
    /// <summary>
    /// Sets the title of the form
    /// </summary>
    /// <param name="title">The title text</param>
    private void SetTitle(string title)
    {
      Text = title;
    }

    /// <summary>
    /// Sets the message text
    /// </summary>
    /// <param name="text">The message text</param>
    /// <remarks>Widens the form if the text needs it</remarks>
    private void SetMessageText(string text)
    {
      // Measures the height of everything except the label before the text changes. The label is
      // AutoSize, so setting Text resizes it. For example, a form 189 high with a label 13 high
      // gives 176.
      int buttonHeight = Height - messageLabel.Height;

      messageLabel.Text = text;

      // Keeps a right margin equal to the label's left offset. A 300-wide label at Left 59 needs
      // 418. The form is only ever widened here, never narrowed.
      int desiredFormWidth = messageLabel.Width + 2 * messageLabel.Left;
      if (desiredFormWidth > Width)
      {
        Width = desiredFormWidth;
      }
      // Grows or shrinks the height so the fixed space below the label is kept. For example, a
      // label of 39 with 176 below gives 215.
      Height = messageLabel.Height + buttonHeight;
    }

    /// <summary>
    /// Sets the form's icon to match the message level
    /// </summary>
    /// <param name="level">Message log level</param>
    private void SetIcon(LogLevels level)
    {
      Icon icon = GetSystemIcon(level);
      if (icon == null)
      {
        // A Verbose message leaves the picture box empty.
        return;
      }
      SetPictureBoxIcon(iconPictureBox, icon);
    }

    /// <summary>
    /// Returns a suitable system icon for the log level, if there is one
    /// </summary>
    /// <param name="level">Log level</param>
    /// <returns>Return a suitable icon or null</returns>
    private static Icon GetSystemIcon(LogLevels level)
    {
      // Audit shares the Error icon. Any unlisted level also falls back to Error. Only Verbose
      // gets no icon.
      switch (level)
      {
        case LogLevels.Audit:
        case LogLevels.Error:
          return SystemIcons.Error;

        case LogLevels.Warning:
          return SystemIcons.Warning;

        case LogLevels.Information:
          return SystemIcons.Information;

        case LogLevels.Verbose:
          return null;

        default:
          return SystemIcons.Error;
      }
    }
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HideOptionForm));
      this.okButton = new OCL_UI.OdlButton();
      this.cancelButton = new OCL_UI.OdlButton();
      this.iconPictureBox = new System.Windows.Forms.PictureBox();
      this.hideCheckBox = new OCL_UI.OdlCheckBox();
      this.messageLabel = new OCL_UI.OdlLabel();
      ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
      this.SuspendLayout();
      //
      // okButton
      //
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.IsSelected = false;
      this.okButton.Location = new System.Drawing.Point(189, 115);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 0;
      this.okButton.Text = "OK";
      this.okButton.OdlButtonGroup = default(OCL_UI.OdlButtonGroup);
      this.okButton.UseVisualStyleBackColor = true;
      //
      // cancelButton
      //
      this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.IsSelected = false;
      this.cancelButton.Location = new System.Drawing.Point(189, 115);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 1;
      this.cancelButton.TabStop = false;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.OdlButtonGroup = default(OCL_UI.OdlButtonGroup);
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Visible = false;
      //
      // iconPictureBox
      //
      this.iconPictureBox.BackColor = System.Drawing.Color.Transparent;
      this.iconPictureBox.Location = new System.Drawing.Point(12, 39);
      this.iconPictureBox.Name = "iconPictureBox";
      this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
      this.iconPictureBox.TabIndex = 2;
      this.iconPictureBox.TabStop = false;
      //
      // hideCheckBox
      //
      this.hideCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
      this.hideCheckBox.AutoSize = true;
      this.hideCheckBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(77)))), ((int)(((byte)(86)))));
      this.hideCheckBox.ForeColor = System.Drawing.Color.White;
      this.hideCheckBox.Location = new System.Drawing.Point(134, 92);
      this.hideCheckBox.Name = "hideCheckBox";
      this.hideCheckBox.Size = new System.Drawing.Size(203, 17);
      this.hideCheckBox.TabIndex = 2;
      this.hideCheckBox.Text = "&Do not show this message next time.";
      this.hideCheckBox.UseVisualStyleBackColor = true;
      //
      // messageLabel
      //
      this.messageLabel.AutoSize = true;
      this.messageLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(77)))), ((int)(((byte)(86)))));
      this.messageLabel.ForeColor = System.Drawing.Color.White;
      this.messageLabel.Location = new System.Drawing.Point(59, 39);
      this.messageLabel.Name = "messageLabel";
      this.messageLabel.Size = new System.Drawing.Size(100, 13);
      this.messageLabel.TabIndex = 3;
      this.messageLabel.Text = "Message goes here";
      //
      // HideOptionForm
      //
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(453, 150);
      this.Controls.Add(this.messageLabel);
      this.Controls.Add(this.hideCheckBox);
      this.Controls.Add(this.iconPictureBox);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.cancelButton);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "HideOptionForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Sizable = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Title goes here";
      ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #region Private members
    private System.ComponentModel.IContainer components;
    private OdlButton okButton;
    private OdlButton cancelButton;
    private PictureBox iconPictureBox;
    private OdlCheckBox hideCheckBox;
    private OdlLabel messageLabel;
    #endregion
  }
}

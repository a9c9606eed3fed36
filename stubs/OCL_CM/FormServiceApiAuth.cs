// Stand-in for the Service API sign-in form of the outside OCL_CM_UI library: asks for the workgroup server
// (a Content Manager store folder) and how to sign in, and connects (ServiceApiConnection) when OK is pressed.
// A store folder has no accounts, so no password is asked: access follows the folder's file permissions.
using System;
using System.Drawing;
using System.Windows.Forms;
using OCL_CM_Service_API;

namespace OCL_CM_UI
{
    public class FormServiceApiAuth : Form
    {
        private readonly TextBox serverBox = new TextBox();
        private readonly ComboBox methodBox = new ComboBox();
        private readonly TextBox userBox = new TextBox();

        public FormServiceApiAuth(Icon icon)
        {
            Text = "Sign in to Content Manager";
            if (icon != null)
            {
                Icon = icon;
            }
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 210);

            Controls.Add(new Label { Text = "Workgroup server:", Location = new Point(12, 15), Size = new Size(110, 20) });
            serverBox.Location = new Point(128, 12);
            serverBox.Size = new Size(280, 24);
            Controls.Add(serverBox);
            Controls.Add(new Label { Text = "Sign in with:", Location = new Point(12, 47), Size = new Size(110, 20) });
            methodBox.DropDownStyle = ComboBoxStyle.DropDownList;
            methodBox.Items.AddRange(new object[] { AuthMethod.Windows, AuthMethod.Basic });
            methodBox.SelectedItem = AuthMethod.Windows;
            methodBox.SelectedIndexChanged += (s, e) => userBox.Enabled = AuthMethod == AuthMethod.Basic;
            methodBox.Location = new Point(128, 44);
            methodBox.Size = new Size(280, 24);
            Controls.Add(methodBox);
            Controls.Add(new Label { Text = "User name:", Location = new Point(12, 79), Size = new Size(110, 20) });
            userBox.Location = new Point(128, 76);
            userBox.Size = new Size(280, 24);
            userBox.Enabled = false;
            Controls.Add(userBox);
            Controls.Add(new Label
            {
                Text = "The workgroup server is a Content Manager store folder: access follows its file permissions, " +
                    "so no password is asked. The user name is recorded on the revisions you make.",
                Location = new Point(12, 110),
                Size = new Size(396, 48)
            });

            var ok = new Button { Text = "OK", Location = new Point(252, 172), Size = new Size(75, 26) };
            ok.Click += OkClick;
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 172), Size = new Size(75, 26) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string WorkgroupServer
        {
            get => serverBox.Text.Trim();
            set => serverBox.Text = value ?? "";
        }

        public AuthMethod AuthMethod
        {
            get => methodBox.SelectedItem is AuthMethod method ? method : AuthMethod.Windows;
            set => methodBox.SelectedItem = value;
        }

        public string Username
        {
            get => userBox.Text.Trim();
            set => userBox.Text = value ?? "";
        }

        /// <summary>The connection made by the sign-in (set when the form closes with OK).</summary>
        public ContentManagerServiceApi ServiceApiConnection { get; private set; }

        private void OkClick(object sender, EventArgs e)
        {
            if (AuthMethod == AuthMethod.Basic && Username.Length == 0)
            {
                MessageBox.Show(this, "Please enter a user name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var connectParams = new ConnectParams
            {
                WorkgroupServer = WorkgroupServer,
                Username = AuthMethod == AuthMethod.Basic ? Username : null
            };
            var result = ContentManagerServiceApi.Connect(connectParams, out ContentManagerServiceApi connection);
            if (!result.Connected)
            {
                MessageBox.Show(this, result.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ServiceApiConnection = connection;
            DialogResult = DialogResult.OK;
        }
    }
}

using System;
using System.Windows.Forms;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;

namespace FileSyncAgent
{
    /// <summary>
    /// The login screen: server, user and password. OK saves them in the service's encrypted settings
    /// file and tells the service over the pipe to log in with them (it reads the password from the
    /// file).
    /// </summary>
    public class ConfigurationForm : Form
    {
        private readonly TextBox textBoxServer = new TextBox { Left = 100, Top = 12, Width = 300 };
        private readonly TextBox textBoxUser = new TextBox { Left = 100, Top = 44, Width = 300 };
        private readonly TextBox textBoxPassword = new TextBox { Left = 100, Top = 76, Width = 300, UseSystemPasswordChar = true };
        private readonly Button buttonOK = new Button { Text = "Login", Left = 244, Top = 112 };

        public AgentConfiguration AppContext { get; set; }
        public IPipeMessage PipeMessage { get; set; }

        public ConfigurationForm()
        {
            Text = Properties.Resources.TalveZo + " Credentials";
            ClientSize = new System.Drawing.Size(416, 148);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            var buttonCancel = new Button { Text = "Cancel", Left = 325, Top = 112, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Server:", Left = 12, Top = 15, AutoSize = true }, textBoxServer,
                new Label { Text = "User:", Left = 12, Top = 47, AutoSize = true }, textBoxUser,
                new Label { Text = "Password:", Left = 12, Top = 79, AutoSize = true }, textBoxPassword,
                buttonOK, buttonCancel
            });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            buttonOK.Click += buttonOK_Click;
            Load += ConfigurationForm_Load;
        }

        private void ConfigurationForm_Load(object sender, EventArgs e)
        {
            // No settings file yet leaves the fields empty.
            var settings = AppContext.ConfigSettings;
            textBoxServer.Text = settings?.Host;
            textBoxUser.Text = settings?.UserName;
            textBoxPassword.Text = settings?.Password;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            var settings = AppContext.ConfigSettings ?? new ConfigSettings();
            settings.Host = textBoxServer.Text.Trim();
            settings.UserName = textBoxUser.Text.Trim();
            settings.Password = textBoxPassword.Text;

            if (!AppContext.CommitConfigFile(settings))
            {
                MessageBox.Show("The settings could not be saved.", Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            LogHelper.Info($"Credentials saved for {settings.UserName} at {settings.Host}");
            AppContext.UpdateHttpAuth(settings);
            PipeMessage.SendMessage(NotifyMessage.Create(Guid.NewGuid().ToString(), NotifyMessageType.ReplyLogin, JsonUtils.Serialize(settings)));
            DialogResult = DialogResult.OK;
        }
    }
}

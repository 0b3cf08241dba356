/*
 * Shows a fixed-size modal dialog for a service account name and password. The OK button's click
 * handler copies both boxes into the public properties and checks the name with
 * ServiceInstallerHelper.UserExists, so callers read userService, password and isUserValid after
 * ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;
using CustomFormInstaller.Services;

namespace CustomFormInstaller.Forms
{
    /// <summary>
    /// Asks for the account the service runs under. isUserValid is true only after OK with an
    /// account that ServiceInstallerHelper.UserExists finds.
    /// </summary>
    public class ConfigUserServiceForm : Form
    {
        private readonly TextBox txtUser = new TextBox { Location = new Point(80, 12), Width = 200 };
        private readonly TextBox txtPassword = new TextBox { Location = new Point(80, 40), Width = 200, UseSystemPasswordChar = true };

        public string userService { get; private set; } = string.Empty;
        public string password { get; private set; } = string.Empty;
        public bool isUserValid { get; private set; }

        public ConfigUserServiceForm()
        {
            var ok = new Button { Text = "OK", Location = new Point(124, 72), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancelar", Location = new Point(205, 72), DialogResult = DialogResult.Cancel };
            // Runs before the dialog closes, so the properties are set by the time ShowDialog
            // returns OK; only the name is passed to UserExists, and after Cancel the properties
            // keep their empty defaults and false.
            ok.Click += (s, e) =>
            {
                userService = txtUser.Text;
                password = txtPassword.Text;
                isUserValid = ServiceInstallerHelper.UserExists(userService);
            };
            Controls.AddRange(new Control[] { new Label { Text = "Usuário:", Location = new Point(10, 15), AutoSize = true }, txtUser,
                new Label { Text = "Senha:", Location = new Point(10, 43), AutoSize = true }, txtPassword, ok, cancel });
            Text = "Usuário do Serviço";
            ClientSize = new Size(292, 106);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            // Enter triggers OK and Escape triggers Cancel, each also setting the DialogResult
            // that ShowDialog returns.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}

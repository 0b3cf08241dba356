/*
 * Drives the two installers' settings forms the way a user would: it writes a JSON settings file,
 * opens the form, edits its text boxes and clicks btnSalvar. It then reads the message boxes that
 * MessageBoxes recorded and reloads the file through each installer's AppSetting. Saves are
 * checked against a database at Conn's address, and the install path runs the service step under a
 * custom UI synchronization context. Each test gets its own temp file, which Dispose removes.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Beltaro.Erp.Equals.Domain.Util;
using Newtonsoft.Json.Linq;
using Xunit;
using Form001 = CustomFormInstaller;
using Wizard002 = CustomInstallWizard;

namespace Installers.Tests
{
    /// <summary>
    /// The installers' settings forms and their save (AppSetting) against the SQL Server stand-in
    /// (stubs/SqlServer/start, port SQLSTUB_PORT or 41433). Message boxes are answered by MessageBoxes.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// The Guid name gives every test instance its own settings file, so tests do not share
        /// state through the disk.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        /// <summary>
        /// Shown keeps the recorded texts in order, and the tests read them by position, so the
        /// order of the boxes matters.
        /// </summary>
        private readonly MessageBoxes _boxes = new MessageBoxes();

        /// <summary>
        /// The port comes from SQLSTUB_PORT and falls back to 41433. The app name defaults to the
        /// Services' name, and the wizard's derived PRD connection uses BeltaroErpReceptorApi
        /// instead.
        /// </summary>
        private static string Conn(string catalog, string app = "BeltaroEqualsServices") =>
            $"Data Source=127.0.0.1,{Environment.GetEnvironmentVariable("SQLSTUB_PORT") ?? "41433"}; Initial Catalog={catalog}; Uid=sa; pwd=beltaro; Application Name={app}; Timeout=15;";

        /// <summary>
        /// The search is recursive through nested containers, and indexing [0] throws if no control
        /// has that name.
        /// </summary>
        private static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

        /// <summary>
        /// PerformClick runs the same save handler as a user's click.
        /// </summary>
        private static void Salvar(Form form) => ((Button)Find(form, "btnSalvar")).PerformClick();

        /// <summary>The Services' settings file that CustomFormInstaller edits: a token, two numbers and the encrypted connection.</summary>
        private void WriteServicesSettings() => File.WriteAllText(_file, new JObject
        {
            ["AppSettings"] = new JObject { ["Token"] = "Basic tk", ["DiasMaximosIntegracao"] = 30, ["MilisengundosEspera"] = 1000 },
            ["ConnectionStrings"] = new JObject { ["MSSQLConnection"] = CryptoHelper.EncryptString(Conn("BELTARO")) },
        }.ToString());

        /// <summary>The API's settings file that CustomInstallWizard edits: URL, provider DEV, token and its connection.</summary>
        private void WriteApiSettings() => File.WriteAllText(_file, new JObject
        {
            ["Urls"] = "http://127.0.0.1:45080",
            ["AppSettings"] = new JObject { ["CURRENT_PROVIDER"] = "DEV", ["TokenSolicitarRelatorio"] = "Basic tk" },
            ["ConectionStrings"] = new JObject { ["DEV_DATABASE"] = Conn("BELTARO") },
        }.ToString());

        [Fact]
        public void FormInstallerOpensTheDecryptedSettingsAndSavesThemEncrypted()
        {
            WriteServicesSettings();
            using var form = new Form001.ConfigInstallForm(_file, null, "1.0", null);
            form.Show();
            // The form shows the database name taken from the decrypted connection string and the
            // token without its "Basic " prefix.
            Assert.Equal("BELTARO", Find(form, "txtDataBase").Text);
            Assert.Equal("tk", Find(form, "txtToken").Text);

            Find(form, "txtDiasMaximos").Text = "721";
            Salvar(form);
            // 721 is refused with a message, and the file still holds the original 30.
            Assert.StartsWith("Por favor, informar uma quantidade de dias menor que 720", _boxes.Shown[0]);
            Assert.Equal(30, new Form001.AppSetting(_file).GetAppConfigurations().AppSettings.DiasMaximosIntegracao);

            // 720 is accepted, so 720 is the highest value allowed.
            Find(form, "txtDiasMaximos").Text = "720";
            Salvar(form);
            Assert.Equal("Configurações Salvas com Sucesso!", _boxes.Shown[1]);
            var saved = new Form001.AppSetting(_file).GetAppConfigurations();
            Assert.Equal(720, saved.AppSettings.DiasMaximosIntegracao);
            // The saved file gains an endpoint that the input file never had, so saving writes
            // values beyond those shown on the form.
            Assert.Equal("https://app.equals.com.br/api-venda-interna/transacoes", saved.AppSettings.EndPointVendas);
            // The connection is stored encrypted, so no plaintext pwd= appears, and decrypting it
            // gives back the same string.
            Assert.DoesNotContain("pwd=", saved.ConnectionStrings.MSSQLConnection);
            Assert.Equal(Conn("BELTARO"), CryptoHelper.DecryptString(saved.ConnectionStrings.MSSQLConnection));
        }

        [Fact]
        public void InstallWizardChecksTheProviderAndSavesTheApiSettings()
        {
            WriteApiSettings();
            using var form = new Wizard002.ConfigInstallForm(_file, null, "1.0", null);
            form.Show();
            Assert.Equal("BELTARO", Find(form, "txtDataBase").Text);
            Assert.Equal("tk", Find(form, "txtToken").Text);

            Find(form, "txtProvider").Text = "HML";
            Salvar(form);
            // Only DEV or PRD is accepted, so HML is refused.
            Assert.Equal("Por favor, informar corretamente o Provider, com o valor: DEV ou PRD.", _boxes.Shown[0]);
            // After the refused save, the reloaded file has no Database value.
            Assert.Null(new Wizard002.AppSetting(_file).GetAppConfigurations().Database);

            Find(form, "txtProvider").Text = "PRD";
            Salvar(form);
            Assert.Equal("Configurações Salvas com Sucesso!", _boxes.Shown[1]);
            var saved = new Wizard002.AppSetting(_file).GetAppConfigurations();
            Assert.Equal("PRD", saved.AppSettings.CURRENT_PROVIDER);
            // The PRD connection is the DEV one with only the Application Name changed, and DEV is
            // kept as it was.
            Assert.Equal(Conn("BELTARO", "BeltaroErpReceptorApi"), saved.ConectionStrings.PRD_DATABASE);
            Assert.Equal(Conn("BELTARO"), saved.ConectionStrings.DEV_DATABASE);
            // TokenStatusRelatorio is filled with the same token as TokenSolicitarRelatorio.
            Assert.Equal("Basic tk", saved.AppSettings.TokenStatusRelatorio);
            Assert.Equal("https://app.equals.com.br/api/v2/estabelecimentos", saved.AppSettings.EndPointGetEstabelecimentos);
        }

        /// <summary>The program's UI thread: what escapes a posted callback (an async void handler) is kept.</summary>
        private sealed class UiThread : SynchronizationContext
        {
            private readonly WindowsFormsSynchronizationContext _ui = new WindowsFormsSynchronizationContext();
            public Exception Unhandled;

            /// <summary>
            /// Without this wrapper, an exception escaping an async void continuation would surface
            /// on the message loop. Here it is kept in Unhandled and later checked to be null.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) =>
                _ui.Post(s => { try { d(s); } catch (Exception e) { Unhandled = e; } }, state);
        }

        /// <summary>
        /// The service steps fail here (Mono's ServiceController has no services): each installer reports the
        /// failure, closes its status window and keeps running.
        /// </summary>
        [Fact]
        public void AFailedServiceInstallIsReportedAndClosesTheStatusWindow()
        {
            void Install(Form form)
            {
                var ui = new UiThread();
                var previous = SynchronizationContext.Current;
                // The context is set before Show and the click, so the handlers' awaits post back
                // through it. It is restored in finally even when the form throws.
                SynchronizationContext.SetSynchronizationContext(ui);
                try
                {
                    form.Show();
                    Salvar(form);
                    // The loop pumps messages for at most 400 × 25 ms, about 10 seconds, until two
                    // boxes have been recorded and no MessageBoxForm is still open.
                    for (var i = 0; i < 400 && (_boxes.Shown.Count < 2 || Open("MessageBoxForm")); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(25);
                    }
                    // The extra passes let the status window's close go through before it is
                    // checked.
                    Application.DoEvents();
                    Application.DoEvents();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }

                // Both installers report the failure twice, first from the service step and then
                // from the outer handler.
                Assert.Equal(new[] { "Erro ao instalar o serviço. Mensagem: The method or operation is not implemented.",
                    "Ocorreu um erro: The method or operation is not implemented." }, _boxes.Shown);
                Assert.Null(ui.Unhandled);
                Assert.False(Open("ConfigStatusBar"));
                // Clearing the list lets the second installer's messages start again at index 0.
                _boxes.Shown.Clear();
            }

            WriteServicesSettings();
            // Setting IsInstall and giving a service executable path make the save go on to the
            // service install step.
            using (var form = new Form001.ConfigInstallForm(_file, null, "1.0", "servico.exe") { IsInstall = true })
                Install(form);
            WriteApiSettings();
            using (var form = new Wizard002.ConfigInstallForm(_file, null, "1.0", "servico.exe") { IsInstall = true })
                Install(form);
        }

        /// <summary>
        /// Open forms are matched by type name only, whatever namespace they come from.
        /// </summary>
        private static bool Open(string form)
        {
            foreach (Form f in Application.OpenForms)
                if (f.GetType().Name == form) return true;
            return false;
        }

        [Fact]
        public void FormInstallerRefusesToSaveWhenTheDatabaseCannotBeReached()
        {
            var config = new Form001.Model.AppConfigurations
            {
                ConnectionStrings = new Form001.Model.ConnectionStrings { MSSQLConnection = CryptoHelper.EncryptString(Conn("NO_SUCH_DB")) },
            };
            // The catalog does not exist, so the save returns false.
            Assert.False(new Form001.AppSetting(_file).SaveAppConfigurations(config, false));

            // A failed connection check means the settings file is never created.
            Assert.False(File.Exists(_file));
            Assert.StartsWith("Credencias de conexão inválidas!", _boxes.Shown[0]);
            Assert.StartsWith("Necessário configurar uma conexão válida", _boxes.Shown[1]);
        }

        [Fact]
        public void InstallWizardRefusesToSaveWhenTheDatabaseCannotBeReached()
        {
            var config = new Wizard002.Model.AppConfigurations
            {
                Database = new Wizard002.Model.DatabaseConfig { ConnectionString = Conn("NO_SUCH_DB") },
            };
            Assert.False(new Wizard002.AppSetting(_file).SaveAppConfigurations(config, true));
            // SqlHelper confirms on its own that this connection cannot be opened.
            Assert.False(new Wizard002.SqlHelper(Conn("NO_SUCH_DB")).IsConnection);

            Assert.False(File.Exists(_file));
            Assert.StartsWith("Credencias de conexão inválidas!", _boxes.Shown[0]);
            Assert.StartsWith("Necessário configurar uma conexão válida", _boxes.Shown[1]);
        }

        public void Dispose()
        {
            // Dispose runs after every test. File.Delete does not throw when the save never
            // created the file.
            _boxes.Dispose();
            File.Delete(_file);
        }
    }
}

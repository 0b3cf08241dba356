/*
 * Lets a user edit a service's JSON settings file, plus a small XML side file, through a WinForms
 * dialog. On Load, LoadForm works out the settings path and fills the server list. GetConfig then
 * reads the settings through AppSetting and decrypts the stored connection string into the
 * connection boxes, and the XML side file supplies the version label when the caller passed none.
 * Saving runs ConfigureAppSetting, which checks the boxes, merges them with fixed defaults into
 * the loaded configuration, encrypts the connection string and saves. When IsInstall is set and
 * the save succeeded, the Windows service is then installed on a worker thread. The service
 * account values _userService and _pwService are set only by the service-user checkbox handler and
 * read only at install time.
 */
using CustomFormInstaller.Model;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace CustomFormInstaller
{
    public partial class ConfigInstallForm : Form
    {
        /// <summary>
        /// Executable path handed to the service installer; it stays empty when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly string _appServicePath = string.Empty;
        private string _userService = string.Empty;
        private string _pwService = string.Empty;
        /// <summary>
        /// Path of the JSON settings file that GetConfig reads and ConfigureAppSetting writes;
        /// LoadForm replaces an empty value with a derived default before either runs.
        /// </summary>
        private string _path;
        /// <summary>
        /// Path of the XML side file written after a successful save; when it is null or empty,
        /// WriteConfigurationForm is skipped.
        /// </summary>
        private readonly string _configFilePath;
        /// <summary>
        /// Version given by the caller or by SetVersion; when it is not empty, LoadForm prefers it
        /// over the version stored in the XML side file.
        /// </summary>
        private string _version;
        /// <summary>
        /// Passed to SaveAppConfigurations, written to the XML side file, and also decides whether
        /// saving is followed by the service installation.
        /// </summary>
        public bool IsInstall { get; set; }
        /// <summary>
        /// Set to true once the settings file has been saved; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool ReturnSaveResult { get; set; }
        /// <summary>
        /// With no arguments, _path is empty, so LoadForm derives the settings path and disables
        /// the service-user option, and no XML side file is written.
        /// </summary>
        public ConfigInstallForm()
        {
            InitializeComponent();
        }
        public ConfigInstallForm(string path, string appCustomConfigPath, string version, string appServicePath)
        {
            InitializeComponent();
            // Keeps the dialog above other windows, for example an installer window that opened
            // it.
            this.TopMost = true;
            _path = path;
            _configFilePath = appCustomConfigPath;
            _version = version;
            _appServicePath = appServicePath;
        }
        /// <summary>
        /// All loading is deferred to LoadForm so it runs once the controls exist and the form is
        /// about to appear.
        /// </summary>
        private void ConfigInstallForm_Load(object sender, EventArgs e)
        {
            LoadForm();
        }

        protected override void OnShown(EventArgs e)
        {
            // Activate and Focus run after the base Shown handling, so the dialog takes the
            // foreground and keyboard focus on first display.
            base.OnShown(e);
            this.Activate();
            this.Focus();
        }

        private void txtUser_TextChanged(object sender, EventArgs e)
        {
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the same connection string that ConfigureAppSetting builds, but only tests it and
        /// saves nothing; any exception from the test appears as an error box.
        /// </summary>
        private void TestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                AppSetting _appInstall = new AppSetting();
                var _connectionSetting = string.Empty;

                // With integrated security, user and password are left out and the bool prints as
                // "True". Example: server ".", database "Db", timeout 30 gives "Data Source=.;
                // Initial Catalog=Db; ...; Timeout=30; Trusted_Connection=True".
                if (checkTrusted_Connection.Checked)
                {
                    _connectionSetting = $@"Data Source={cbServer.Text}; Initial Catalog={txtDataBase.Text}; Application Name=BeltaroEqualsServices; " +
                                          $"Timeout={txtTimeOut.Text}; Trusted_Connection={checkTrusted_Connection.Checked}";
                }
                else
                {
                    _connectionSetting = $@"Data Source={cbServer.Text}; Initial Catalog={txtDataBase.Text}; Uid={txtUser.Text}; pwd={txtPassWord.Text}; Application Name=BeltaroEqualsServices; " +
                        $"Timeout={txtTimeOut.Text};";
                }

                // The settings object here is built without a file path, since only the connection
                // check is used.
                _appInstall.CheckConnection(_connectionSetting, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Being async void, the handler must catch everything itself; the await below keeps the UI
        /// thread free during installation.
        /// </summary>
        private async void BtnSalvar_Click(object sender, EventArgs e)
        {
            try
            {
                // ConfigureAppSetting shows its own error messages and returns false on any
                // failure, so nothing further runs when it fails.
                bool result = ConfigureAppSetting(_path);

                // The service is installed only in install mode after a successful save; in edit
                // mode the dialog stays open after saving.
                if (IsInstall && result)
                {

                    //Instalacao
                    CustomFormInstaller.Forms.ConfigStatusBar _statusBar = new Forms.ConfigStatusBar();
                    // The status form is shown modeless so the UI thread keeps handling messages
                    // while the install runs in the background.
                    _statusBar.Show();

                    try
                    {
                        // Task.Run moves the installation off the UI thread, and the await resumes
                        // on the UI thread, so the Close calls below run there. The account values
                        // stay empty unless they were entered through the service-user dialog.
                        result = await Task.Run(() =>
                        {
                            return Services.ServiceInstallerHelper.InstallService("BeltaroErpEqualsServices", _appServicePath, _userService, _pwService);
                        });
                    }
                    finally
                    {
                        // Closing in finally removes the status form even when the install throws;
                        // the exception then reaches the outer catch.
                        _statusBar.Close();
                    }

                    if (result)
                    {
                        // The dialog closes only when the installer reports success; otherwise it
                        // stays open for another attempt.
                        this.Close();
                    }
                }

            }
            catch (Exception ex)
            {

                // Shown only: a rethrow from this async void handler would end the application.
                MessageBox.Show("Ocorreu um erro: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void txtPassWord_TextChanged(object sender, EventArgs e)
        {
        }

        private void chkTrustCertificate_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The dialog object is created on every change, including unchecking, and the using
        /// declaration disposes it when the handler ends. It is shown modally only when the box
        /// becomes checked.
        /// </summary>
        private void checkUserService_CheckedChanged(object sender, EventArgs e)
        {
            using Forms.ConfigUserServiceForm configUserServiceForm = new Forms.ConfigUserServiceForm();
            if (checkUserService.Checked)
            {
                configUserServiceForm.Owner = this;
                this.Activate();
                configUserServiceForm.ShowDialog(this);

                // Credentials are copied before the validity check. When the user is invalid,
                // unchecking the box below re-enters this handler through the else branch, which
                // clears both values again.
                this._userService = configUserServiceForm.userService;
                this._pwService = configUserServiceForm.password;

                if (!configUserServiceForm.isUserValid)
                {
                    checkUserService.Checked = false;
                    return;
                }
            }
            else
            {
                this._userService = string.Empty;
                this._pwService = string.Empty;
            }
        }

        private void cbServer_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Checking the box clears and disables both credential boxes. Unchecking only re-enables
        /// them, so the cleared text is not restored.
        /// </summary>
        private void checkTrusted_Connection_CheckedChanged(object sender, EventArgs e)
        {
            if (checkTrusted_Connection.Checked)
            {
                txtUser.Text = string.Empty;
                txtPassWord.Text = string.Empty;
                txtUser.Enabled = false;
                txtPassWord.Enabled = false;
            }
            else
            {
                txtUser.Enabled = true;
                txtPassWord.Enabled = true;
            }

        }
        /// <summary>
        /// Checks the boxes in a fixed order and stops at the first problem with a message and
        /// false. Values are written into the loaded configuration object as the checks go, but
        /// nothing is persisted until SaveAppConfigurations at the end, so an early return discards
        /// them. It returns true only when that save succeeds; any exception is shown and gives
        /// false.
        /// </summary>
        private bool ConfigureAppSetting(string path)
        {
            try
            {
                var _connectionSetting = string.Empty;

                // Without a settings path there is nothing to load or save, so the method stops
                // before building anything.
                if (string.IsNullOrWhiteSpace(path))
                {
                    MessageBox.Show("Caminho do arquivo de configuração inválido", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Same connection string format as TestConnection_Click, so a string that tested
                // correctly is the one that gets stored.
                if (checkTrusted_Connection.Checked)
                {
                    _connectionSetting = $@"Data Source={cbServer.Text}; Initial Catalog={txtDataBase.Text}; " +
                                           $"Application Name=BeltaroEqualsServices; Timeout={txtTimeOut.Text}; Trusted_Connection={checkTrusted_Connection.Checked}";
                }
                else
                {
                    _connectionSetting = $@"Data Source={cbServer.Text}; Initial Catalog={txtDataBase.Text}; Uid={txtUser.Text}; pwd={txtPassWord.Text}; " +
                                          $"Application Name=BeltaroEqualsServices; Timeout={txtTimeOut.Text};";
                }


                AppSetting appInstall = new AppSetting(path);
                // The existing file is loaded and changed in place, so properties not set below
                // keep their stored values. A null result starts from an empty configuration.
                AppConfigurations configJson = appInstall.GetAppConfigurations() ?? new AppConfigurations();

                #region AppSettings
                if (configJson.AppSettings == null)
                {
                    configJson.AppSettings = new Model.AppSettings();
                }
                // The integration token is required only while the integration checkbox is
                // checked.
                if (checkIntegrarEquals.Checked && string.IsNullOrWhiteSpace(txtToken.Text))
                {
                    MessageBox.Show("Por favor, informar corretamente o Token da Equals.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The token is stored with a "Basic " prefix, which GetConfig strips when loading.
                // For example "abc" is stored as "Basic abc", and an empty box is stored as "Basic
                // ".
                var token = "Basic " + (txtToken.Text ?? string.Empty);
                configJson.AppSettings.Token = token;

                if (checkIntegrarQrBeltaro.Checked && string.IsNullOrWhiteSpace(txtPagarMe.Text))
                {
                    MessageBox.Show("Por favor, informar corretamente o Token da Pagar-Me.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                configJson.AppSettings.TokenPagarme = txtPagarMe.Text;

                // Endpoints and these tuning values are overwritten with fixed values on every
                // save, so hand edits to them in the file are lost the next time the form saves.
                configJson.AppSettings.EndPointSolicitarRelatorio = "https://app.equals.com.br/api/retornos/geracao";
                configJson.AppSettings.EndPointDownloadRelatorio = "https://app.equals.com.br/api/retornos/download";
                configJson.AppSettings.EndPointVendas = "https://app.equals.com.br/api-venda-interna/transacoes";
                configJson.AppSettings.EndPointStatusRelatorio = "https://app.equals.com.br/api/retornos";
                configJson.AppSettings.EndPointPagarme = "https://api.pagar.me/core/v5/orders";
                configJson.AppSettings.DiaMovimentoFilial = 1;
                configJson.AppSettings.SegundosIntervalo = 30;
                configJson.AppSettings.RegistroPagina = 100;
                configJson.AppSettings.Semaforo = "Semaforo.start";
                configJson.AppSettings.TransacoesRequestEquals = 100;

                configJson.AppSettings.ExecutaExtracaoEquals = checkIntegrarEquals.Checked;
                configJson.AppSettings.ExecutaPixPagarme = checkIntegrarQrBeltaro.Checked;

                // Both folders are required only while integration is checked, but whatever the
                // boxes hold is stored either way.
                if (checkIntegrarEquals.Checked)
                {
                    if (string.IsNullOrWhiteSpace(txtJson.Text))
                    {
                        MessageBox.Show("Por favor, informar corretamente o diretório da pasta de Jsons.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    else if (string.IsNullOrWhiteSpace(txtExpurgo.Text))
                    {
                        MessageBox.Show("Por favor, informar corretamente o diretório da pasta de Expurgo de Jsons.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                configJson.AppSettings.PastaSaida = txtJson.Text;
                configJson.AppSettings.PastaExpurgo = txtExpurgo.Text;

                // Checked whatever the checkboxes say. Non-numeric text, or a number outside the
                // Int32 range, makes Convert.ToInt32 throw, and the catch turns that into a
                // message.
                var diasMaximosIntegracao = 0;
                try
                {
                    diasMaximosIntegracao = Convert.ToInt32(txtDiasMaximos.Text);
                }
                catch
                {
                    MessageBox.Show("Por favor, informar corretamente a quantidade de dia máximo para Integração do histórico de vendas.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The accepted range is 2 to 720 inclusive: 1 is rejected and 720 is accepted.
                if (diasMaximosIntegracao < 2 || diasMaximosIntegracao > 720)
                {
                    MessageBox.Show("Por favor, informar uma quantidade de dias menor que 720 (Dois anos). E maior que 1 dia.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                configJson.AppSettings.DiasMaximosIntegracao = diasMaximosIntegracao;

                // Integration-only numbers are parsed only while integration is checked; otherwise
                // the fixed default is stored and the box content is ignored. Here the accepted
                // range is 3 to 10 inclusive, with a default of 3.
                if (checkIntegrarEquals.Checked)
                {
                    var _tentativasEnvioRelatorio = 0;
                    try
                    {
                        _tentativasEnvioRelatorio = Convert.ToInt32(txtQuantidadeTentativas.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Por favor, informar corretamente a Quantidade Total de envios de cabeçalhos,  para envio de cabeçalhos ao Equals.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    if (_tentativasEnvioRelatorio < 3 || _tentativasEnvioRelatorio > 10)
                    {
                        MessageBox.Show("Por favor, informar uma quantidade de tentativas maior que 3 e menor que 10, para envio de cabeçalhos ao Equals.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    configJson.AppSettings.TentativasEnvioRelatorio = _tentativasEnvioRelatorio;
                }
                else
                {
                    configJson.AppSettings.TentativasEnvioRelatorio = 3;
                }

                // Checked whatever the checkboxes say; the accepted range is 1000 to 5000
                // inclusive.
                var milisegundos = 0;
                try
                {
                    milisegundos = Convert.ToInt32(txtMilisegundos.Text);
                }
                catch
                {
                    MessageBox.Show("Por favor, informar corretamente o total de Milisegundos, para descanso de envio de api.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (milisegundos < 1000 || milisegundos > 5000)
                {
                    MessageBox.Show("Por favor, informar uma quantidade de milisegundos maior que 1000 e menor que 5000, para descanso de envio de api.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                configJson.AppSettings.MilisengundosEspera = milisegundos;

                // Accepted range 5 to 20 inclusive while integration is checked, otherwise 10 is
                // stored.
                if (checkIntegrarEquals.Checked)
                {
                    var diasExpurgoCabecalho = 0;
                    try
                    {
                        diasExpurgoCabecalho = Convert.ToInt32(txtExpurgoRelatorios.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Por favor, informar corretamente o total de dias para Expurgo de Relatórios, com processamento em atraso na Equals.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    if (diasExpurgoCabecalho < 5 || diasExpurgoCabecalho > 20)
                    {
                        MessageBox.Show("Por favor, informar uma quantidade de dias, maior que 5 e menor que 20, para o total de dias de Expurgo de Relatórios em atraso.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configJson.AppSettings.DiasExpurgoCabecalho = diasExpurgoCabecalho;
                }
                else
                {
                    configJson.AppSettings.DiasExpurgoCabecalho = 10;
                }


                // Accepted range 15 to 60 inclusive while integration is checked, otherwise 30 is
                // stored.
                if (checkIntegrarEquals.Checked)
                {
                    var diasExpurgoLog = 0;
                    try
                    {
                        diasExpurgoLog = Convert.ToInt32(txtDiasLogs.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Por favor, informar corretamente o total de dias para Expurgo de Logs no Banco de Dados.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    if (diasExpurgoLog < 15 || diasExpurgoLog > 60)
                    {
                        MessageBox.Show("Por favor, informar uma quantidade de dias, maior que 15 e menor que 60, para o total de dias de Expurgo de Logs no Banco de Dados.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configJson.AppSettings.DiasExpurgoLog = diasExpurgoLog;
                }
                else
                {
                    configJson.AppSettings.DiasExpurgoLog = 30;
                }


                // Accepted range 30 to 365 inclusive while integration is checked, otherwise 30 is
                // stored.
                if (checkIntegrarEquals.Checked)
                {
                    var diasGeracaoCabecalho = 0;
                    try
                    {
                        diasGeracaoCabecalho = Convert.ToInt32(txtDiasTotaisCabecalho.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Por favor, informar corretamente o total de dias para geração automática de cabeçalhos.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    if (diasGeracaoCabecalho < 30 || diasGeracaoCabecalho > 365)
                    {
                        MessageBox.Show("Por favor, informar uma quantidade de dias, maior que 30 e menor que 365, para o total de dias de geração automática de relatórios.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configJson.AppSettings.DiasGeracaoCabecalho = diasGeracaoCabecalho;
                }
                else
                {
                    configJson.AppSettings.DiasGeracaoCabecalho = 30;
                }


                // An hour of the day from 0 to 23 inclusive while integration is checked,
                // otherwise 6 is stored.
                if (checkIntegrarEquals.Checked)
                {
                    var horaGeracaoCabecalho = 0;
                    try
                    {
                        horaGeracaoCabecalho = Convert.ToInt32(txtHora.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Por favor, informar corretamente a Hora para geração automática de cabeçalhos.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    if (horaGeracaoCabecalho < 0 || horaGeracaoCabecalho > 23)
                    {
                        MessageBox.Show("Por favor, informar a Hora exata, maior que 0 e menor que 23, para a geração automática de relatórios.", "Erro",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    configJson.AppSettings.HoraGeracaoCabecalho = horaGeracaoCabecalho;
                }
                else
                {
                    configJson.AppSettings.HoraGeracaoCabecalho = 6;
                }

                #endregion

                #region Connections

                // Only the encrypted form of the connection string is written; GetConfig reverses
                // it with CryptoHelper.DecryptString.
                var connectionString = CryptoHelper.EncryptString(_connectionSetting);
                if (configJson.ConnectionStrings == null)
                {
                    configJson.ConnectionStrings = new ConnectionStrings();
                }
                configJson.ConnectionStrings.MSSQLConnection = connectionString;
                #endregion

                #region Logging
                // Missing logging sections are created, and both levels are set to Information on
                // every save.
                if (configJson.Logging == null)
                {
                    configJson.Logging = new Logging();
                }
                if (configJson.Logging.LogLevel == null)
                {
                    configJson.Logging.LogLevel = new LogLevel();
                }
                configJson.Logging.LogLevel.MicrosoftHostingLifetime = "Information";
                configJson.Logging.LogLevel.Default = "Information";
                #endregion

                // When SaveAppConfigurations returns false, no message is shown here and the
                // method falls through to return false.
                var appSettingReturn = appInstall.SaveAppConfigurations(configJson, IsInstall);

                if (appSettingReturn)
                {
                    ReturnSaveResult = true;
                    // The side file is written only after the settings file has been saved. If
                    // WriteConfigurationForm throws, its message is followed by the catch below
                    // and the method returns false, while the settings file stays saved and
                    // ReturnSaveResult stays true.
                    if (!string.IsNullOrEmpty(_configFilePath))
                    {
                        WriteConfigurationForm(_configFilePath, _path, IsInstall, _version);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show($"Ocorreu um erro ao configurar as configurações: {ex.Message}", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Disables every descendant of the given control, depth-first, through recursion into any
        /// child that has children of its own; the control passed in keeps its own Enabled state.
        /// </summary>
        private void DisableAllControls(Control control)
        {
            foreach (Control ctrl in control.Controls)
            {
                ctrl.Enabled = false;
                if (ctrl.HasChildren)
                {
                    DisableAllControls(ctrl); // Desabilita os controles filhos recursivamente
                }
            }
        }

        /// <summary>
        /// Creates the file with a configuration root when it is missing; otherwise it loads and
        /// updates the file in place. Each element is added on first write and overwritten
        /// afterwards. isInstall is written as "True" or "False", which bool.TryParse in
        /// ReadConfigurationForm accepts.
        /// </summary>
        private void WriteConfigurationForm(string arquivo, string urlPath, bool isInstall, string version)
        {
            try
            {
                XmlDocument xmld = new XmlDocument();
                // With no resolver, loading does not fetch external resources the file might refer
                // to.
                xmld.XmlResolver = null;
                // A new document gets a declaration and a configuration root. An existing file is
                // expected to contain that root, because xroot is used whenever one of the three
                // elements is missing.
                if (!File.Exists(arquivo))
                {
                    xmld.AppendChild(xmld.CreateXmlDeclaration("1.0", "utf-8", null));
                    xmld.AppendChild(xmld.CreateElement("configuration"));
                }
                else
                {
                    xmld.Load(arquivo);
                }

                var xroot = xmld.SelectSingleNode("configuration");

                XmlNode xUrlPath = xmld.SelectSingleNode("//configuration/urlPath");
                if (xUrlPath == null)
                {
                    xUrlPath = xmld.CreateElement("urlPath");
                    xroot.AppendChild(xUrlPath);
                }
                xUrlPath.InnerText = urlPath;

                XmlNode xIsInstall = xmld.SelectSingleNode("//configuration/isInstall");
                if (xIsInstall == null)
                {
                    xIsInstall = xmld.CreateElement("isInstall");
                    xroot.AppendChild(xIsInstall);
                }
                xIsInstall.InnerText = isInstall.ToString();

                XmlNode xVersion = xmld.SelectSingleNode("//configuration/version");
                if (xVersion == null)
                {
                    xVersion = xmld.CreateElement("version");
                    xroot.AppendChild(xVersion);
                }
                xVersion.InnerText = version;


                // The whole document is written back, so other elements already in an existing
                // file are kept.
                xmld.Save(arquivo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao configurar as configurações: {ex.Message}", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }

        }
        /// <summary>
        /// Outputs default to "", false and "" when the file is missing or an element is absent.
        /// Errors are shown and then rethrown, so a bad file also ends the caller.
        /// </summary>
        private void ReadConfigurationForm(string arquivo, out string urlPath, out bool isInstall, out string version)
        {
            try
            {
                // The fallback to _configFilePath applies only when the caller passes an empty
                // name; LoadForm always passes its own path.
                if (string.IsNullOrEmpty(arquivo))
                {
                    arquivo = _configFilePath;
                }

                urlPath = "";
                isInstall = false;
                version = "";

                if (File.Exists(arquivo))
                {
                    XmlDocument xmld = new XmlDocument();
                    xmld.XmlResolver = null;
                    xmld.Load(arquivo);

                    XmlNode xUrlPath = xmld.SelectSingleNode("//configuration/urlPath");
                    if (xUrlPath != null)
                    {
                        urlPath = xUrlPath.InnerText;
                    }

                    XmlNode xIsInstall = xmld.SelectSingleNode("//configuration/isInstall");
                    if (xIsInstall != null)
                    {
                        // TryParse leaves isInstall false when the text is not "True" or "False"
                        // (case ignored).
                        bool.TryParse(xIsInstall.InnerText, out isInstall);
                    }

                    XmlNode xVersion = xmld.SelectSingleNode("//configuration/version");
                    if (xVersion != null)
                    {
                        version = xVersion.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao configurar as configurações: {ex.Message}", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Fills the boxes from the settings file. A missing connection string or AppSettings
        /// section produces a message, but the rest is still loaded, and any exception is shown
        /// rather than rethrown.
        /// </summary>
        private void GetConfig(AppSetting appSetting)
        {
            try
            {
                AppConfigurations configJson = appSetting.GetAppConfigurations() ?? new AppConfigurations();
                Model.AppSettings appSettings = configJson.AppSettings;


                string token = appSettings?.Token ?? string.Empty;
                // Replace removes every "Basic " in the token, not only a leading prefix, undoing
                // the prefix that ConfigureAppSetting adds.
                txtToken.Text = token.Replace("Basic ", "");
                txtPagarMe.Text = appSettings?.TokenPagarme ?? string.Empty;


                if (configJson.ConnectionStrings != null && configJson.ConnectionStrings.MSSQLConnection != null)
                {
                    var _connectionSetting = string.Empty;
                    // An empty decrypted result leads to the invalid-connection message below and
                    // not to parsing.
                    _connectionSetting = CryptoHelper.DecryptString(configJson.ConnectionStrings.MSSQLConnection);

                    if (!string.IsNullOrEmpty(_connectionSetting))
                    {
                        // The builder accepts the keyword aliases ConfigureAppSetting writes: Uid,
                        // pwd, Timeout and Trusted_Connection map to UserID, Password,
                        // ConnectTimeout and IntegratedSecurity. Keywords that are absent read
                        // back as empty strings, or as the builder's default timeout.
                        SqlConnectionStringBuilder _connectionBuilder = new SqlConnectionStringBuilder(_connectionSetting);

                        // Setting the combo text replaces the default server selected in LoadForm.
                        cbServer.Text = _connectionBuilder.DataSource.ToString();
                        txtDataBase.Text = _connectionBuilder.InitialCatalog.ToString();
                        txtUser.Text = _connectionBuilder.UserID.ToString();
                        txtPassWord.Text = _connectionBuilder.Password.ToString();
                        txtTimeOut.Text = _connectionBuilder.ConnectTimeout.ToString();
                        // This is set after the user and password boxes are filled. When the
                        // change turns the box on, checkTrusted_Connection_CheckedChanged runs last and clears
                        // and disables both boxes.
                        checkTrusted_Connection.Checked = _connectionBuilder.IntegratedSecurity;
                    }
                    else
                    {
                        MessageBox.Show("A conection string inválida.", "Erro",
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("A configuração do banco de dados não foi encontrada.", "Erro",
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (configJson.AppSettings != null)
                {

                    #region AppSettings

                    // The integration-only boxes are filled even when integration is off; they are
                    // then disabled, and their content is ignored on save.
                    txtExpurgo.Text = configJson.AppSettings.PastaExpurgo;
                    txtJson.Text = configJson.AppSettings.PastaSaida;
                    txtDiasMaximos.Text = configJson.AppSettings.DiasMaximosIntegracao.ToString();
                    txtQuantidadeTentativas.Text = configJson.AppSettings.TentativasEnvioRelatorio.ToString();
                    txtMilisegundos.Text = configJson.AppSettings.MilisengundosEspera.ToString();
                    txtExpurgoRelatorios.Text = configJson.AppSettings.DiasExpurgoCabecalho.ToString();
                    txtDiasLogs.Text = configJson.AppSettings.DiasExpurgoLog.ToString();
                    txtDiasTotaisCabecalho.Text = configJson.AppSettings.DiasGeracaoCabecalho.ToString();
                    txtHora.Text = configJson.AppSettings.HoraGeracaoCabecalho.ToString();
                    // Setting Checked raises CheckedChanged only when the value changes. The
                    // Enabled states below are therefore set explicitly too, and must match
                    // checkIntegrarEquals_CheckedChanged.
                    checkIntegrarEquals.Checked = configJson.AppSettings.ExecutaExtracaoEquals;
                    // Like the line above, this raises its handler only on an actual change, so
                    // txtPagarMe's state is also set explicitly below.
                    checkIntegrarQrBeltaro.Checked = configJson.AppSettings.ExecutaPixPagarme;

                    if (configJson.AppSettings.ExecutaExtracaoEquals)
                    {
                        txtExpurgo.Enabled = true;
                        txtJson.Enabled = true;
                        txtQuantidadeTentativas.Enabled = true;
                        txtExpurgoRelatorios.Enabled = true;
                        txtDiasLogs.Enabled = true;
                        txtDiasTotaisCabecalho.Enabled = true;
                        txtHora.Enabled = true;
                        txtToken.Enabled = true;
                    }
                    else
                    {
                        txtExpurgo.Enabled = false;
                        txtJson.Enabled = false;
                        txtQuantidadeTentativas.Enabled = false;
                        txtExpurgoRelatorios.Enabled = false;
                        txtDiasLogs.Enabled = false;
                        txtDiasTotaisCabecalho.Enabled = false;
                        txtHora.Enabled = false;
                        txtToken.Enabled = false;

                    }

                    if (configJson.AppSettings.ExecutaPixPagarme)
                    {
                        txtPagarMe.Enabled = true;
                    }
                    else
                    {
                        txtPagarMe.Enabled = false;
                    }
                    #endregion
                }
                else
                {
                    MessageBox.Show("A configuração do App Settings não foi encontradaa.", "Erro",
                                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro: " + ex.Message, "Erro",
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Order matters: the server list and default selection come first so that GetConfig can
        /// replace them with the stored server, and the XML side file is read last only to set the
        /// version label.
        /// </summary>
        private void LoadForm()
        {

            // The side file is read from the application's base directory, not from
            // _configFilePath.
            string arquivoXml = Path.Combine(AppContext.BaseDirectory, "AppCustomPath.config");

            if (string.IsNullOrWhiteSpace(_path))
            {
                // Without a caller-supplied settings path, the service-user option is turned off.
                checkUserService.Enabled = false;

                // GetDirectoryName drops only the trailing separator, so GetParent climbs one
                // level. For example, C:\app\bin\ gives C:\app\bin, then C:\app, and the path
                // becomes C:\app\appsettings.json.
                var basePath = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                var dir = Directory.GetParent(basePath).FullName;
                _path = Path.Combine(dir, "appsettings.json");
            }
            else
            {
                checkUserService.Enabled = true;
            }
            AppSetting appSetting = new AppSetting(_path);

            // Masks the password box before stored credentials are loaded into it.
            txtPassWord.UseSystemPasswordChar = true;
            cbServer.Items.Add(".");
            cbServer.Items.Add("(local)");
            cbServer.Items.Add(".\\SQLEXPRESS");
            cbServer.Items.Add($"{Environment.MachineName}\\SQLEXPRESS");
            // Index 3 is the machine-name SQLEXPRESS entry added just above, used as the default
            // until GetConfig sets a stored server.
            cbServer.SelectedIndex = 3;
            GetConfig(appSetting);

            // Errors while reading the side file are shown and rethrown, so they leave this method
            // and the Load handler.
            ReadConfigurationForm(arquivoXml, out string urlPath, out bool isInstall, out string version);
            // A version from the caller wins; otherwise the stored version is trimmed. An absent
            // file gives an empty label.
            lblVersao.Text = string.IsNullOrEmpty(_version) ? version.Trim() : _version;
        }

        /// <summary>
        /// Updates both the label and the field; since LoadForm prefers _version, calling this
        /// before the form loads keeps that version on the label.
        /// </summary>
        public void SetVersion(string version)
        {
            lblVersao.Text = version;
            _version = version;
        }

        /// <summary>
        /// Enables or disables the integration-only boxes in step with the checkbox. txtDiasMaximos
        /// and txtMilisegundos stay enabled because ConfigureAppSetting checks them whatever the
        /// checkbox says. GetConfig repeats this same logic and must stay in line with it.
        /// </summary>
        private void checkIntegrarEquals_CheckedChanged(object sender, EventArgs e)
        {
            if (checkIntegrarEquals.Checked)
            {
                txtExpurgo.Enabled = true;
                txtJson.Enabled = true;
                txtQuantidadeTentativas.Enabled = true;
                txtExpurgoRelatorios.Enabled = true;
                txtDiasLogs.Enabled = true;
                txtDiasTotaisCabecalho.Enabled = true;
                txtHora.Enabled = true;
                txtToken.Enabled = true;
            }
            else
            {
                txtExpurgo.Enabled = false;
                txtJson.Enabled = false;
                txtQuantidadeTentativas.Enabled = false;
                txtExpurgoRelatorios.Enabled = false;
                txtDiasLogs.Enabled = false;
                txtDiasTotaisCabecalho.Enabled = false;
                txtHora.Enabled = false;
                txtToken.Enabled = false;
            }
        }

        /// <summary>
        /// The payment token box is editable only while its integration is checked, matching the
        /// rule that the token is required only in that case.
        /// </summary>
        private void checkIntegrarQrBeltaro_CheckedChanged(object sender, EventArgs e)
        {
            if (checkIntegrarQrBeltaro.Checked)
            {
                txtPagarMe.Enabled = true;
            }
            else
            {
                txtPagarMe.Enabled = false;
            }
        }
    }
}

/*
 * Runs a Windows Forms wizard that edits an application's settings file and, when IsInstall is
 * set, also installs its Windows service. On load it settles the settings path in _path, offers
 * default SQL Server names, fills the fields from the stored configuration, and shows a version
 * taken from the constructor or from AppCustomPath.config beside the executable. Saving builds a
 * connection string from the fields and merges it, with the provider, token, URL and fixed values,
 * into the loaded configuration. It saves that through AppSetting and then records the path,
 * install flag and version in an XML file. The install runs on a pool thread, only after a
 * successful save, with the service account chosen through the service-user check box.
 */
namespace CustomInstallWizard
{
    using System;
    using System.ComponentModel;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml;
    using CustomInstallWizard.Forms;
    using CustomInstallWizard.Model;
    using CustomInstallWizard.Services;
    using Newtonsoft.Json;

    /// <summary>
    /// Formulário de configuração de instalação personalizada.
    /// </summary>
    public class ConfigInstallForm : Form
    {
        /// <summary>
        /// Settings file path. It comes from the constructor or, when empty, is set by LoadForm.
        /// Loading and saving both read it, and it is also recorded as urlPath in the XML file.
        /// </summary>
        private string _path;
        /// <summary>
        /// Path of the XML record. Only the four-argument constructor sets it, so with the
        /// parameterless one it stays null and saving writes no record.
        /// </summary>
        private readonly string _configFilePath;
        /// <summary>
        /// Executable path handed to the service installer after a successful save with IsInstall
        /// set.
        /// </summary>
        private readonly string _appServicePath = string.Empty;
        /// <summary>
        /// Version from the constructor or SetVersion. When set, LoadForm shows it instead of the
        /// stored one, and every save writes it to the XML record.
        /// </summary>
        private string _version;
        /// <summary>
        /// Service account credentials, filled by the service-user dialog and emptied when the box
        /// is cleared. Both are passed unchanged to InstallService.
        /// </summary>
        private string _userService = string.Empty;
        private string _pwService = string.Empty;

        private IContainer components;
        private TextBox txtUser;
        private Label label1;
        private Label label2;
        private TextBox txtPassWord;
        private Label label3;
        private Label label4;
        private TextBox txtDataBase;
        private Label label5;
        private TextBox txtTimeOut;
        private GroupBox groupBox1;
        private Button TestConnection;
        private Button btnSalvar;
        private ComboBox cbServer;
        private Label lblVersao;
        private Label label7;
        /// <summary>
        /// Chooses which connection string form is built. GetConfig also sets it from the stored
        /// string, and that raises its CheckedChanged handler.
        /// </summary>
        private CheckBox checkTrusted_Connection;
        /// <summary>
        /// LoadForm enables this only when a settings path was given to the constructor.
        /// </summary>
        private CheckBox checkUserService;
        private Label label9;
        /// <summary>
        /// Must hold exactly DEV or PRD for a save to go through.
        /// </summary>
        private TextBox txtProvider;
        private Label label10;
        /// <summary>
        /// Holds the token without the "Basic " scheme. Saving adds the scheme and loading strips
        /// it.
        /// </summary>
        private TextBox txtToken;
        private Label label8;
        private TextBox txtUrl;

        /// <summary>
        /// Passed to SaveAppConfigurations and written as isInstall to the XML record. When true, a
        /// successful save is followed by the service install.
        /// </summary>
        public bool IsInstall { get; set; }

        /// <summary>
        /// Turns true after a successful save and is never reset here, so it tells whether at least
        /// one save succeeded while the form existed.
        /// </summary>
        public bool ReturnSaveResult { get; set; }

        /// <summary>
        /// Leaves _path, _configFilePath and _version null, so LoadForm derives the settings path
        /// itself and disables the service-user option.
        /// </summary>
        public ConfigInstallForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The readonly path fields can only be set here. TopMost keeps the wizard above other
        /// windows.
        /// </summary>
        public ConfigInstallForm(string path, string appCustomConfigPath, string version, string appServicePath)
        {
            this.InitializeComponent();
            this.TopMost = true;
            this._path = path;
            this._configFilePath = appCustomConfigPath;
            this._version = version;
            // The service path and the service user fields stay empty when the parameterless
            // constructor is used.
            this._appServicePath = appServicePath;
        }

        /// <summary>
        /// Wired to Load in InitializeComponent, so the fields are filled before the form first
        /// appears.
        /// </summary>
        private void ConfigInstallForm_Load(object sender, EventArgs e)
        {
            this.LoadForm();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // This brings the wizard to the foreground on first display.
            this.Activate();
            this.Focus();
        }

        /// <summary>
        /// Testa a conexão com o banco de dados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestConnection_Click(object sender, EventArgs e)
        {
            // Builds the connection string from the current fields and hands it to
            // AppSetting.CheckConnection. Nothing is saved.
            try
            {
                // An AppSetting built without a path is used here only for the check.
                AppSetting appSetting = new AppSetting();
                string connectionString = string.Empty;

                if (this.checkTrusted_Connection.Checked)
                {
                    // Keep this string identical to the one built in ConfigureAppSetting, so a
                    // successful test matches what gets saved. The boolean renders as "True".
                    connectionString = $"Data Source={this.cbServer.Text}; " +
                                       $"Initial Catalog={this.txtDataBase.Text}; " +
                                       "Application Name=BeltaroErpReceptorApi; " +
                                       $"Timeout={this.txtTimeOut.Text}; " +
                                       $"Trusted_Connection={this.checkTrusted_Connection.Checked}";
                }
                else
                {
                    // With server ".", database Db, user u, password p and timeout 30 this gives
                    // "Data Source=.; Initial Catalog=Db; Uid=u; pwd=p; Application Name=...;
                    // Timeout=30;". Each text field goes in exactly as typed.
                    connectionString = $"Data Source={this.cbServer.Text}; " +
                                       $"Initial Catalog={this.txtDataBase.Text}; " +
                                       $"Uid={this.txtUser.Text}; " +
                                       $"pwd={this.txtPassWord.Text}; " +
                                       "Application Name=BeltaroErpReceptorApi; " +
                                       $"Timeout={this.txtTimeOut.Text};";
                }

                // Any exception it throws reaches the catch below and is shown in a message box.
                appSetting.CheckConnection(connectionString, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void BtnSalvar_Click(object sender, EventArgs e)
        {
            try
            {
                // ConfigureAppSetting shows its own error messages and returns false, so this
                // handler adds none for a failed save.
                var result = this.ConfigureAppSetting(this._path);

                // Both flags are already computed, so the non-short-circuit operator behaves like
                // &&. When not installing, saving leaves the form open.
                if (this.IsInstall & result)
                {
                    // The status form is shown modeless, so this handler can go on to the await
                    // below.
                    ConfigStatusBar status;
                    status = new ConfigStatusBar();
                    status.Show();
                    // The install runs on a pool thread so the status form stays responsive. The
                    // wizard closes only if the install reports success.
                    bool serviceInstalled;
                    try
                    {
                        // The await resumes on the UI thread, so Close below runs there. An
                        // exception from the install passes through the finally and reaches the
                        // catch below.
                        serviceInstalled = await Task.Run(() => ServiceInstallerHelper.InstallService("BeltaroErpReceptorApiService", this._appServicePath, this._userService, this._pwService));
                    }
                    finally
                    {
                        // Runs on success and on failure, so the status form does not stay open
                        // after the install ends.
                        status.Close();
                    }

                    // On a false result the wizard stays open with its fields as they were.
                    if (serviceInstalled)
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Shown only: a rethrow from this async void handler would end the application.
                MessageBox.Show($"Ocorreu um erro: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Habilita usuario do serviço.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkUserService_CheckedChanged(object sender, EventArgs e)
        {
            // The using declaration disposes the dialog when the method returns, on every path.
            // The dialog is created even when the box is being cleared, though only the checked
            // branch shows it.
            using var userServiceForm = new ConfigUserServiceForm();

            if (this.checkUserService.Checked)
            {
                userServiceForm.Owner = this;
                this.Activate();
                // ShowDialog blocks until the dialog closes, so its fields are read only after the
                // user is done with it.
                userServiceForm.ShowDialog(this);
                // The credentials are copied before the validity check. Unchecking the box raises
                // this handler again with Checked false.
                this._userService = userServiceForm.userService;
                this._pwService = userServiceForm.password;

                if (!userServiceForm.isUserValid)
                {
                    // This raises the handler again with Checked false, and its else branch
                    // empties the credentials copied just above.
                    this.checkUserService.Checked = false;
                    return;
                }
            }
            else
            {
                this._userService = string.Empty;
                this._pwService = string.Empty;
            }
        }

        /// <summary>
        /// GetConfig sets Checked after filling user and password. A stored integrated-security
        /// string therefore also goes through this handler, which leaves both fields empty and
        /// disabled.
        /// </summary>
        private void checkTrusted_Connection_CheckedChanged(object sender, EventArgs e)
        {
            // The fields are cleared, not just disabled. Unticking again does not bring back
            // credentials loaded from the settings.
            if (this.checkTrusted_Connection.Checked)
            {
                this.txtUser.Text = string.Empty;
                this.txtPassWord.Text = string.Empty;
                this.txtUser.Enabled = false;
                this.txtPassWord.Enabled = false;
            }
            else
            {
                this.txtUser.Enabled = true;
                this.txtPassWord.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true only when the settings file is saved and, if _configFilePath is set, the
        /// XML record is also written. Validation failures and exceptions show a message and return
        /// false.
        /// </summary>
        private bool ConfigureAppSetting(string path)
        {
            try
            {
                string connectionString = string.Empty;

                if (string.IsNullOrWhiteSpace(path))
                {
                    MessageBox.Show("Caminho do arquivo de configuração inválido", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (this.checkTrusted_Connection.Checked)
                {
                    // The integrated-security form leaves out Uid and pwd. The other form carries
                    // the typed credentials. Both must stay parseable by
                    // SqlConnectionStringBuilder, because GetConfig reads them back.
                    connectionString = $"Data Source={this.cbServer.Text}; " +
                                       $"Initial Catalog={this.txtDataBase.Text}; " +
                                       "Application Name=BeltaroErpReceptorApi; " +
                                       $"Timeout={this.txtTimeOut.Text}; " +
                                       $"Trusted_Connection={this.checkTrusted_Connection.Checked}";
                }
                else
                {
                    connectionString = $"Data Source={this.cbServer.Text}; " +
                                       $"Initial Catalog={this.txtDataBase.Text}; " +
                                       $"Uid={this.txtUser.Text}; " +
                                       $"pwd={this.txtPassWord.Text}; " +
                                       "Application Name=BeltaroErpReceptorApi; " +
                                       $"Timeout={this.txtTimeOut.Text};";
                }

                // Loading first means any setting this method does not touch keeps its value from
                // the file. A null result starts from an empty configuration.
                var appSetting = new AppSetting(path);
                var config = appSetting.GetAppConfigurations() ?? new AppConfigurations();

                // ??= creates a section only when the file lacks it, so the other members of an
                // existing section are kept.
                config.AppSettings ??= new AppSettingsConfig();
                config.AppSettings.CURRENT_PROVIDER = this.txtProvider.Text;

                // The provider check is case-sensitive and accepts only DEV or PRD. Everything
                // before the save is in memory only, so returning false here, or at the token and
                // URL checks, writes nothing.
                if (config.AppSettings.CURRENT_PROVIDER != "DEV" && config.AppSettings.CURRENT_PROVIDER != "PRD")
                {
                    MessageBox.Show("Por favor, informar corretamente o Provider, com o valor: DEV ou PRD.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Whitespace-only tokens are rejected. Any other text is kept as typed,
                // surrounding spaces included.
                if (string.IsNullOrWhiteSpace(this.txtToken.Text))
                {
                    MessageBox.Show("Por favor, informar corretamente o Token da Equals.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The token field holds the credential without its scheme. Four endpoints get it
                // as "Basic <token>"; the line after the endpoint block stores it bare. For
                // example "abc" is saved as "Basic abc" four times and as "abc" once.
                var tokenBasic = "Basic " + this.txtToken.Text;

                // The endpoint addresses are fixed and, on every save, replace whatever the loaded
                // file held.
                config.AppSettings.TokenDownloadRelatorio = tokenBasic;
                config.AppSettings.EndPointDownloadRelatorio = "https://app.equals.com.br/api/retornos/download";

                config.AppSettings.TokenExcluirRelatorio = tokenBasic;
                config.AppSettings.EndPointExcluirRelatorio = "https://app.equals.com.br/api/retornos";

                config.AppSettings.TokenSolicitarRelatorio = tokenBasic;
                config.AppSettings.EndPointSolicitarRelatorio = "https://app.equals.com.br/api/retornos/geracao";

                config.AppSettings.TokenStatusRelatorio = tokenBasic;
                config.AppSettings.EndPointStatusRelatorio = "https://app.equals.com.br/api/retornos";

                config.AppSettings.TokenSolicitarRelatorioNovo = this.txtToken.Text;
                config.AppSettings.EndPointGetEstabelecimentos = "https://app.equals.com.br/api/v2/estabelecimentos";

                // The Database section receives the same connection string as the provider key
                // below, with a fixed provider name.
                config.Database ??= new DatabaseConfig();
                config.Database.ConnectionString = connectionString;
                config.Database.Provider = "SqlServer";

                config.ConectionStrings ??= new ConectionStrings();
                // Only the key for the chosen provider is overwritten. The other key keeps
                // whatever the loaded file had.
                if (config.AppSettings.CURRENT_PROVIDER == "DEV")
                {
                    config.ConectionStrings.DEV_DATABASE = connectionString;
                }
                else
                {
                    config.ConectionStrings.PRD_DATABASE = connectionString;
                }

                if (string.IsNullOrWhiteSpace(this.txtUrl.Text))
                {
                    MessageBox.Show("Por favor, informar corretamente a URL da API.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                config.Urls = this.txtUrl.Text;
                // AllowedHosts, the authentication token and the Application Insights values below
                // are written with the same fixed values on every save, replacing what was loaded.
                config.AllowedHosts = "*";

                config.Authentication ??= new AuthenticationConfig();
                config.Authentication.FixedProvider ??= new FixedProviderConfig();
                config.Authentication.FixedProvider.Token = "YOUR_FIXED_PROVIDER_TOKEN";

                config.ApplicationInsights ??= new ApplicationInsightsConfig();
                config.ApplicationInsights.EnableHeartbeat = true;
                config.ApplicationInsights.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";

                config.Logging ??= new Logging();
                config.Logging.LogLevel ??= new LogLevel();
                // Null here replaces any loaded value for this level.
                config.Logging.LogLevel.MicrosoftHostingLifetime = null;
                config.Logging.LogLevel.Microsoft = "Warning";
                config.Logging.LogLevel.Default = "Information";

                // The XML record is written only after the settings file was saved. If writing the
                // record throws, the catch below returns false even though the settings file is
                // already saved.
                if (appSetting.SaveAppConfigurations(config, this.IsInstall))
                {
                    // Set only on a successful save. Nothing in this form resets it to false.
                    this.ReturnSaveResult = true;

                    if (!string.IsNullOrEmpty(this._configFilePath))
                    {
                        // _path, not the XML file's own path, is written as urlPath, so the record
                        // points at the settings file just saved.
                        this.WriteConfigurationForm(this._configFilePath, this._path, this.IsInstall, this._version);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // This catch also receives the rethrow from WriteConfigurationForm, so a failed
                // record write shows two messages in a row.
                MessageBox.Show($"Ocorreu um erro ao aplicar as configurações: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        private void DisableAllControls(Control control)
        {
            // Recurses so controls inside containers such as the group box are disabled too.
            foreach (Control myControls in control.Controls)
            {
                myControls.Enabled = false;

                if (myControls.HasChildren)
                {
                    this.DisableAllControls(myControls);
                }
            }
        }

        /// <summary>
        /// Writes urlPath, isInstall and version under &lt;configuration&gt; and saves the file in
        /// place. Errors are shown and then rethrown, so the caller's catch decides the result.
        /// </summary>
        private void WriteConfigurationForm(string arquivo, string urlPath, bool isInstall, string version)
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                // Carrega ou cria o arquivo de configuração
                if (File.Exists(arquivo))
                {
                    // A loaded file whose root is not <configuration> leaves root null. Appending
                    // a missing node then throws, and the catch below shows and rethrows that.
                    doc.Load(arquivo);
                }
                else
                {
                    // A new file gets a declaration and a <configuration> root, which the lookups
                    // below depend on.
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                    doc.AppendChild(doc.CreateElement("configuration"));
                }

                // Obter o elemento raiz
                XmlNode root = doc.SelectSingleNode("configuration");

                // Verificar se o elemento <urlPath> existe
                XmlNode existingNode = doc.SelectSingleNode("//configuration/urlPath");

                // Each node is created only when absent and updated in place otherwise, so
                // repeated saves never duplicate elements.
                if (existingNode == null)
                {
                    // Se o nó não existir, cria e insere dentro da tag <configuration>
                    existingNode = doc.CreateElement("urlPath");
                    root.AppendChild(existingNode);
                }

                // Atualizar o texto do nó
                existingNode.InnerText = urlPath;

                // 🔁 Repetir o mesmo processo para <isInstall>
                XmlNode isInstallNode = doc.SelectSingleNode("//configuration/isInstall");

                if (isInstallNode == null)
                {
                    isInstallNode = doc.CreateElement("isInstall");
                    root.AppendChild(isInstallNode);
                }

                // bool.ToString writes True or False, which ReadConfigurationForm parses back with
                // bool.TryParse.
                isInstallNode.InnerText = isInstall.ToString();

                // Verificar e criar o nó <version> (Ex: 1.0.0.0)
                XmlNode versionNode = doc.SelectSingleNode("//configuration/version");
                if (versionNode == null)
                {
                    versionNode = doc.CreateElement("version");
                    root.AppendChild(versionNode);
                }

                versionNode.InnerText = version;

                // Salvar o documento XML
                doc.Save(arquivo);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao configurar as configurações: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads urlPath, isInstall and version from the XML record through out parameters. Errors
        /// are shown and rethrown, and LoadForm has no catch around its call, so such an exception
        /// leaves the Load handler.
        /// </summary>
        private void ReadConfigurationForm(string arquivo, out string urlPath, out bool isInstall, out string version)
        {
            try
            {
                // An empty path falls back to the path given to the constructor.
                if (string.IsNullOrEmpty(arquivo))
                {
                    arquivo = this._configFilePath;
                }

                // The outputs default to empty and false when the file or a node is missing.
                urlPath = "";
                // The outputs are set before the file check because every out parameter must be
                // assigned before a normal return.
                isInstall = false;
                version = "";

                // Carregar o arquivo XML
                if (File.Exists(arquivo))
                {
                    XmlDocument doc = new XmlDocument();
                    // Load throws an XmlException on malformed content, which reaches the catch
                    // below.
                    doc.Load(arquivo);

                    // Obter o valor do nó <urlPath> dentro de <configuration>
                    XmlNode urlPathNode = doc.SelectSingleNode("//configuration/urlPath");
                    if (urlPathNode != null)
                    {
                        urlPath = urlPathNode.InnerText;
                    }

                    // Obter o valor do nó <isInstall> dentro de <configuration>
                    XmlNode isInstallNode = doc.SelectSingleNode("//configuration/isInstall");
                    if (isInstallNode != null)
                    {
                        // TryParse yields false for text that is not "True" or "False", in any
                        // case.
                        bool.TryParse(isInstallNode.InnerText, out isInstall);
                    }

                    // Obter o valor do nó <version> dentro de <configuration>
                    XmlNode versionNode = doc.SelectSingleNode("//configuration/version");
                    if (versionNode != null)
                    {
                        version = versionNode.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro ao configurar as configurações: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Fills the fields from the stored configuration: provider and token first, then the
        /// connection string for that provider, then the URL. A missing part shows a message and
        /// loading goes on. An exception shows one message and leaves the later fields untouched.
        /// </summary>
        private void GetConfig(AppSetting appSetting)
        {
            try
            {
                var config = appSetting.GetAppConfigurations() ?? new AppConfigurations();

                var appSettings = config.AppSettings;
                // A missing AppSettings section gives null, which the text box shows as empty.
                this.txtProvider.Text = appSettings?.CURRENT_PROVIDER;

                // Takes the first non-null of the five stored tokens. The "Basic " prefix is
                // stripped so the field shows the same bare value that saving will prefix again,
                // e.g. "Basic abc" shows as "abc".
                string token = appSettings?.TokenSolicitarRelatorio ?? appSettings?.TokenDownloadRelatorio ?? appSettings?.TokenStatusRelatorio ?? appSettings?.TokenExcluirRelatorio ?? appSettings?.TokenSolicitarRelatorioNovo ?? string.Empty;

                // Replace removes the text wherever it occurs, not only at the start.
                this.txtToken.Text = token.Replace("Basic ", "");

                // Only fails when neither provider key is present. For example, provider DEV with
                // only PRD_DATABASE stored passes here, picks a null string below and ends in the
                // invalid-string message.
                if (config.ConectionStrings != null && (config.ConectionStrings.DEV_DATABASE != null || config.ConectionStrings.PRD_DATABASE != null))
                {
                    string connectionString = string.Empty;

                    // Any provider other than DEV selects the PRD string.
                    if (config.AppSettings?.CURRENT_PROVIDER == "DEV")
                    {
                        connectionString = config.ConectionStrings.DEV_DATABASE;
                    }
                    else
                    {
                        connectionString = config.ConectionStrings.PRD_DATABASE;
                    }

                    if (!string.IsNullOrEmpty(connectionString))
                    {
                        // The builder accepts the keywords written by saving: Uid, pwd, Timeout
                        // and Trusted_Connection map to UserID, Password, ConnectTimeout and
                        // IntegratedSecurity. An unknown keyword or a malformed string throws, and
                        // the catch below shows it.
                        var conexao = new SqlConnectionStringBuilder(connectionString);

                        this.cbServer.Text = conexao.DataSource.ToString();
                        this.txtDataBase.Text = conexao.InitialCatalog.ToString();
                        // UserID and Password come back empty when their keys are absent, as in
                        // the integrated-security form.
                        this.txtUser.Text = conexao.UserID.ToString();
                        this.txtPassWord.Text = conexao.Password.ToString();
                        // The timeout is read back from the builder's ConnectTimeout, which the
                        // "Timeout" keyword sets.
                        this.txtTimeOut.Text = conexao.ConnectTimeout.ToString();
                        this.checkTrusted_Connection.Checked = conexao.IntegratedSecurity;
                    }
                    else
                    {
                        MessageBox.Show("A conection string inválida.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("A configuração do banco de dados não foi encontrada.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // A null URL and an empty one produce different messages.
                if (config.Urls != null)
                {
                    var url = config.Urls;

                    if (!string.IsNullOrEmpty(url))
                    {
                        // Relative or malformed text makes the Uri constructor throw a
                        // UriFormatException, which the outer catch shows.
                        Uri myUri = new Uri(url);

                        this.txtUrl.Text = myUri.AbsoluteUri;
                    }
                    else
                    {
                        MessageBox.Show("A configuração do campo URL não foi encontrada.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("A configuração da URL não foi encontrada.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Carrega as configurações do formulário.
        /// </summary>
        private void LoadForm()
        {
            // The XML record read for the version sits next to the executable, whatever
            // _configFilePath holds.
            var AppConfigPath = Path.Combine(System.AppContext.BaseDirectory, "AppCustomPath.config");

            if (string.IsNullOrWhiteSpace(this._path))
            {
                this.checkUserService.Enabled = false;
                // With no path given, as when started from Program, the settings file is taken one
                // level above the executable's folder. For example, an exe in C:\App\Wizard\ uses
                // C:\App\appsettings.json. Installing with a service user is unavailable in this
                // mode.
                string parent = Directory.GetParent(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)).FullName;
                this._path = Path.Combine(parent, "appsettings.json");
            }
            else
            {
                this.checkUserService.Enabled = true;
            }

            // Created only after _path is final, so loading reads the same file that saving later
            // writes.
            var setting = new AppSetting(this._path);

            this.txtPassWord.UseSystemPasswordChar = true;

            // These entries are added once per form, since Load runs only on first display.
            this.cbServer.Items.Add(".");
            this.cbServer.Items.Add("(local)");
            this.cbServer.Items.Add(@".\SQLEXPRESS");
            this.cbServer.Items.Add($@"{Environment.MachineName}\SQLEXPRESS");
            // Index 3 is the machine-name SQLEXPRESS entry. GetConfig runs afterwards and
            // overwrites the server text when a stored connection string exists, so this is only
            // the fallback.
            this.cbServer.SelectedIndex = 3;

            // GetConfig shows its own errors and returns normally, while ReadConfigurationForm can
            // throw.
            this.GetConfig(setting);
            // AppConfigPath is never empty here, so ReadConfigurationForm does not fall back to
            // _configFilePath. A missing file gives an empty version, and the label then ends up
            // empty unless a version was passed in.
            this.ReadConfigurationForm(AppConfigPath, out _, out _, out var version);
            // A version given to the constructor wins. Otherwise the one recorded in
            // AppCustomPath.config next to the executable is shown.
            this.lblVersao.Text = string.IsNullOrEmpty(this._version) ? version.Trim() : this._version;
        }

        /// <summary>
        /// Called before the form loads, this value wins over the stored version in LoadForm.
        /// Called after, it replaces the label text directly.
        /// </summary>
        public void SetVersion(string version)
        {
            this.lblVersao.Text = version;
            this._version = version;
        }

        /// <summary>
        /// Releases components only on explicit disposal, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Inicializa os componentes do formulário.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigInstallForm));
            this.txtUser = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtPassWord = new TextBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.txtDataBase = new TextBox();
            this.label5 = new Label();
            this.txtTimeOut = new TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblVersao = new System.Windows.Forms.Label();
            this.checkTrusted_Connection = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.TestConnection = new System.Windows.Forms.Button();
            this.btnSalvar = new System.Windows.Forms.Button();
            this.cbServer = new System.Windows.Forms.ComboBox();
            this.checkUserService = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtProvider = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtToken = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(57, 33);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(284, 20);
            this.txtUser.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Usuário:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Senha:";
            // 
            // txtPassWord
            // 
            this.txtPassWord.Location = new System.Drawing.Point(57, 58);
            this.txtPassWord.Name = "txtPassWord";
            this.txtPassWord.Size = new System.Drawing.Size(284, 20);
            this.txtPassWord.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Servidor:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(5, 86);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Banco:";
            // 
            // txtDataBase
            // 
            this.txtDataBase.Location = new System.Drawing.Point(57, 82);
            this.txtDataBase.Name = "txtDataBase";
            this.txtDataBase.Size = new System.Drawing.Size(284, 20);
            this.txtDataBase.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(362, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "TimeOut (ms):";
            // 
            // txtTimeOut
            // 
            this.txtTimeOut.Location = new System.Drawing.Point(451, 10);
            this.txtTimeOut.Name = "txtTimeOut";
            this.txtTimeOut.Size = new System.Drawing.Size(192, 20);
            this.txtTimeOut.TabIndex = 4;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.txtToken);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.txtUrl);
            this.groupBox1.Controls.Add(this.lblVersao);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.checkUserService);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupBox1.Location = new System.Drawing.Point(3, 141);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(648, 118);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Avançado";
            // 
            // lblVersao
            // 
            this.lblVersao.AutoSize = true;
            this.lblVersao.Location = new System.Drawing.Point(600, 96);
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new System.Drawing.Size(10, 13);
            this.lblVersao.TabIndex = 6;
            this.lblVersao.Text = ".";
            // 
            // checkTrusted_Connection
            // 
            this.checkTrusted_Connection.AutoSize = true;
            this.checkTrusted_Connection.Location = new System.Drawing.Point(365, 62);
            this.checkTrusted_Connection.Name = "checkTrusted_Connection";
            this.checkTrusted_Connection.Size = new System.Drawing.Size(122, 17);
            this.checkTrusted_Connection.TabIndex = 2;
            this.checkTrusted_Connection.Text = "Trusted_Connection";
            this.checkTrusted_Connection.UseVisualStyleBackColor = true;
            this.checkTrusted_Connection.CheckedChanged += new System.EventHandler(this.checkTrusted_Connection_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(536, 96);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(61, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "Versão Api:";
            // 
            // TestConnection
            // 
            this.TestConnection.Location = new System.Drawing.Point(452, 105);
            this.TestConnection.Name = "TestConnection";
            this.TestConnection.Size = new System.Drawing.Size(98, 25);
            this.TestConnection.TabIndex = 7;
            this.TestConnection.Text = "Testar Conexão";
            this.TestConnection.UseVisualStyleBackColor = true;
            this.TestConnection.Click += new System.EventHandler(this.TestConnection_Click);
            // 
            // btnSalvar
            // 
            this.btnSalvar.Location = new System.Drawing.Point(556, 105);
            this.btnSalvar.Name = "btnSalvar";
            this.btnSalvar.Size = new System.Drawing.Size(89, 25);
            this.btnSalvar.TabIndex = 8;
            this.btnSalvar.Text = "Salvar";
            this.btnSalvar.UseVisualStyleBackColor = true;
            this.btnSalvar.Click += new System.EventHandler(this.BtnSalvar_Click);
            // 
            // cbServer
            // 
            this.cbServer.FormattingEnabled = true;
            this.cbServer.Location = new System.Drawing.Point(57, 7);
            this.cbServer.Margin = new System.Windows.Forms.Padding(2);
            this.cbServer.Name = "cbServer";
            this.cbServer.Size = new System.Drawing.Size(284, 21);
            this.cbServer.TabIndex = 0;
            // 
            // checkUserService
            // 
            this.checkUserService.AutoSize = true;
            this.checkUserService.Location = new System.Drawing.Point(6, 96);
            this.checkUserService.Name = "checkUserService";
            this.checkUserService.Size = new System.Drawing.Size(175, 17);
            this.checkUserService.TabIndex = 6;
            this.checkUserService.Text = "Instalar com usuário de serviço ";
            this.checkUserService.UseVisualStyleBackColor = true;
            this.checkUserService.CheckedChanged += new System.EventHandler(this.checkUserService_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(362, 39);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(49, 13);
            this.label9.TabIndex = 21;
            this.label9.Text = "Provider:";
            // 
            // txtProvider
            // 
            this.txtProvider.Location = new System.Drawing.Point(452, 36);
            this.txtProvider.Name = "txtProvider";
            this.txtProvider.Size = new System.Drawing.Size(191, 20);
            this.txtProvider.TabIndex = 20;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 27);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 13);
            this.label10.TabIndex = 23;
            this.label10.Text = "Token Equals:";
            // 
            // txtToken
            // 
            this.txtToken.Location = new System.Drawing.Point(85, 24);
            this.txtToken.Name = "txtToken";
            this.txtToken.Size = new System.Drawing.Size(555, 20);
            this.txtToken.TabIndex = 22;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 62);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "Url da API:";
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(85, 62);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(555, 20);
            this.txtUrl.TabIndex = 20;
            // 
            // ConfigInstallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(664, 262);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txtProvider);
            this.Controls.Add(this.checkTrusted_Connection);
            this.Controls.Add(this.TestConnection);
            this.Controls.Add(this.cbServer);
            this.Controls.Add(this.btnSalvar);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtTimeOut);
            this.Controls.Add(this.txtDataBase);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPassWord);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtUser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigInstallForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurar Instalador";
            this.Load += new System.EventHandler(this.ConfigInstallForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Runs custom steps while Windows Installer sets up a service, and reads and writes the service's
 * JSON settings. AppInstaller.Install lets the base installer act first. Then, if the run carries
 * an "install" parameter and an appsettings.json sits one folder above the installed assembly, it
 * shows a modal configuration form and turns a confirmed cancel into an InstallException. Any
 * exception shows an error box unless it came from that cancel, and is then rolled back and
 * rethrown. AppSetting loads and saves that JSON with Newtonsoft.Json, and writes only after a SQL
 * Server connection test passes within five seconds.
 */
using CustomInstallWizard.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomInstallWizard.Wrapper;
using System.IO;
using Newtonsoft.Json;
using CustomInstallWizard.Model;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace CustomInstallWizard
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling such as InstallUtil or an installer custom action
    /// find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class AppInstaller : Installer
    {
        private IContainer components;

        public AppInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // Set just before the cancel exception is thrown, so the catch block can skip the
            // error box for a user cancel while still rolling back and rethrowing.
            bool isCancelledInstallation = false;

            try
            {
                // Chama a implementação base primeiro para garantir que o serviço é instalado.
                base.Install(stateSaver);

                // Verifica se esse fluxo corrresponde a uma instalação
                bool isInstall = Context.Parameters.ContainsKey("install");

                // Obtém o caminho onde o serviço será instalado
                string serviceMainPath = Context.Parameters["assemblypath"];

                // Obtém o caminho onde o arquivo appsettings.json será salvo
                string jsonFilePath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(serviceMainPath)).FullName, "appsettings.json");

                // Obtém o caminho onde o arquivo AppCustomPath.config será salvo
                string appCustomPath = Path.Combine(Path.GetDirectoryName(serviceMainPath), "AppCustomPath.config");

                // obtém o path do serviço do ecommerce
                string ecommerceMainPath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(serviceMainPath)).FullName, "Beltaro.Erp.Receptor.Vendas.Api.exe");

                // Obtém a versão do instalador
                string version = GetInstallerVersion();

                // If assemblypath is C:\App\Svc\svc.exe, the file checked here is
                // C:\App\appsettings.json. If that file is absent, no form is shown and the
                // install completes without a configuration step.
                if (File.Exists(jsonFilePath))
                {
                    // Runs without the "install" parameter also skip the form.
                    if (isInstall)
                    {
                        // Cria o formulário de configuração de instalação
                        var installForm = new ConfigInstallForm(jsonFilePath, appCustomPath, version, ecommerceMainPath)
                        {
                            IsInstall = true
                        };

                        installForm.SetVersion(version);

                        // Captured by the closing handler. It records a confirmed cancel so the
                        // code after ShowDialog can act on it, and it keeps the question from
                        // being asked twice.
                        bool cancelInstall = false;
                        installForm.FormClosing += (sender, e) =>
                        {
                            // The question appears only when the form closes without OK, no cancel
                            // has been confirmed yet, and ReturnSaveResult is false. When
                            // ReturnSaveResult is true, the form closes without asking.
                            if (installForm.DialogResult != DialogResult.OK && !cancelInstall && !installForm.ReturnSaveResult)
                            {
                                var result = MessageBox.Show(
                                    "Você realmente deseja cancelar a instalação?",
                                    "Cancelar Instalação",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question
                                );

                                if (result == DialogResult.Yes)
                                {
                                    cancelInstall = true;
                                }
                                else
                                {
                                    // Answering No cancels the close, so the form stays open and
                                    // ShowDialog keeps blocking.
                                    e.Cancel = true;
                                }
                            }
                        };

                        // Encontrar o processo do instalador
                        var installerProcess = Process.GetProcessesByName("msiexec").FirstOrDefault(p => p.MainWindowTitle == "Beltaro.Erp.Receptor.Api");
                        // When an msiexec process has a main window with exactly this title, that
                        // window owns the dialog, so the form opens in front of the installer.
                        // Otherwise the form opens with no owner.
                        if (installerProcess != null)
                        {
                            // Obter uma referência ao processo do instalador
                            IntPtr processHandle = installerProcess.MainWindowHandle;
                            installForm.ShowDialog(new WindowWrapper(processHandle));
                        }
                        else
                        {
                            installForm.ShowDialog();
                        }

                        // Checked only after the dialog closes. The throw goes to the catch below,
                        // which rolls back and rethrows, so the installation fails.
                        if (cancelInstall)
                        {
                            isCancelledInstallation = true;
                            throw new InstallException("A instalação foi cancelada pelo usuário.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!isCancelledInstallation)
                {
                    // Reached for any exception other than a user cancel, including failures in
                    // base.Install and in building the paths.
                    MessageBox.Show($"Erro ao Instalar o serviço. Código de saída: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Calls the base Rollback directly, so this class's Rollback override and its
                // message box do not run on this path.
                base.Rollback(stateSaver);
                // A bare throw keeps the original exception and its stack trace, which tells the
                // installer that this step failed.
                throw;
            }
        }

        private string GetInstallerVersion()
        {
            // Reads the file version that the assembly's AssemblyFileVersion attribute declares;
            // this is the value passed to the form.
            var versionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(GetType().Assembly, typeof(AssemblyFileVersionAttribute));
            return versionAttribute.Version;
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // Parar e remover o serviço usando o método auxiliar

                ServiceInstallerHelper.UninstallService("BeltaroErpReceptorApiService");

            }
            catch (Exception ex)
            {
                // A failure while removing the service is only written to the console. The finally
                // block still runs base.Uninstall, so the rest of the uninstall continues.
                Console.WriteLine($"Erro ao desinstalar o serviço: {ex.Message}");
            }
            finally
            {
                // Chama o método base para garantir a desinstalação completa
                base.Uninstall(savedState);

            }
        }

        public override void Rollback(IDictionary savedState)
        {

            // The base rollback runs first, so the message box appears only after it returns
            // without throwing.
            base.Rollback(savedState);

            MessageBox.Show("Rollback executado com sucesso.", "Rollback", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
        }
    }

    public class AppSetting
    {
        private readonly string _jsonFilePath;

        public AppSetting(string jsonFilePath)
        {
            _jsonFilePath = jsonFilePath;
        }

        // Construtor para CustomAction (sem argumentos)
        public AppSetting()
        {
        }

        /// <summary>
        /// Any read or parse error shows the exception message and returns null, so callers must
        /// check for null.
        /// </summary>
        public AppConfigurations GetAppConfigurations()
        {
            try
            {
                var json = File.ReadAllText(_jsonFilePath);
                return JsonConvert.DeserializeObject<AppConfigurations>(json);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// The connection test comes before the write, so a connection string that cannot open is
        /// never saved. Passing true for isSave suppresses the test's own success message. When
        /// isInstall is true, the "saved" message is also suppressed, and a successful save is
        /// silent.
        /// </summary>
        public bool SaveAppConfigurations(AppConfigurations appConfig, bool isInstall)
        {
            try
            {
                if (!CheckConnection(appConfig.Database.ConnectionString, true))
                {
                    MessageBox.Show("Necessário configurar uma conexão válida para instalação do serviço! Confira as credenciais informadas!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                var json = JsonConvert.SerializeObject(appConfig, Formatting.Indented);
                File.WriteAllText(_jsonFilePath, json);

                if (!isInstall)
                {
                    MessageBox.Show("Configurações Salvas com Sucesso!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }

        /// <summary>
        /// Opens the connection inside a thread-pool task and waits up to 5000 ms. There are three
        /// outcomes: it opens (returns true, with a message only when isSave is false), Open throws
        /// (error box, false), or time runs out (timeout box, false).
        /// </summary>
        public bool CheckConnection(string connectionString, bool isSave)
        {
            int timeoutMilliseconds = 5000; // Tempo limite de 5 segundos.
            CancellationTokenSource cts = new CancellationTokenSource(timeoutMilliseconds);
            CancellationToken cancellationToken = cts.Token;

            try
            {
                var connectTask = Task.Run(() =>
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        try
                        {
                            // Any exception from Open, such as bad credentials or an unknown
                            // server, is caught here and becomes false instead of escaping the
                            // task.
                            connection.Open();
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                });

                // Wait returns false once 5000 ms pass. It throws OperationCanceledException if
                // the token's own 5000 ms timer fires first. Both outcomes show the same timeout
                // message.
                if (connectTask.Wait(timeoutMilliseconds, cancellationToken))
                {
                    if (connectTask.Result)
                    {
                        if (!isSave)
                        {
                            MessageBox.Show("Conexão realizada com sucesso!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        return true;
                    }
                    else
                    {

                        MessageBox.Show("Credencias de conexão inválidas! Nâo foi possível acessar base de dados.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("Tempo limite excedido ao tentar estabelecer a conexão.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                MessageBox.Show("Tempo limite excedido ao tentar estabelecer a conexão.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            finally
            {
                // Disposing the source releases the timer started in its constructor. This runs on
                // every return path.
                cts.Dispose();
            }
        }
    }
}

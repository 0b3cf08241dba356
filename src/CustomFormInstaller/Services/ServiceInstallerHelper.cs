/*
 * Installs and removes Windows services by running sc.exe hidden and checking the result through
 * ServiceController. InstallService first removes any service with the same name, drops
 * credentials for accounts not found on the local machine, runs sc create with automatic start,
 * then starts the service and waits for it to run. UninstallService stops the service, waits,
 * deletes it and polls until it is gone. Errors are shown in message boxes; InstallService
 * rethrows them, while UninstallService and UserExists absorb them.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.ServiceProcess;
using System.Windows.Forms;

namespace CustomFormInstaller.Services
{
    public class ServiceInstallerHelper
    {
        public static bool InstallService(string nomeServico, string caminhoExe, string username = null, string password = null)
        {
            try
            {
                if (ServiceExists(nomeServico))
                {
                    // UninstallService shows its own errors and does not throw, so a failed
                    // removal surfaces only when the create below exits with a nonzero code.
                    UninstallService(nomeServico);
                }

                // An unknown account falls back to no account at all. The service is then created
                // without obj=, and sc uses its default account.
                if (!string.IsNullOrEmpty(username) && !UserExists(username))
                {
                    username = null;
                    password = null;
                }

                string command = $"create {QuoteArgument(nomeServico)} binPath= {QuoteArgument(caminhoExe)} start= auto";
                // Credentials are added only when both username and password are non-empty, so a
                // username without a password is dropped.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    command += $" obj= {QuoteArgument(username)} password= {QuoteArgument(password)}";
                }
                ExecuteCommand(command);

                using (var sc = new ServiceController(nomeServico))
                {
                    sc.Start();
                    // A service that fails or stops while starting never reports Running: after 30
                    // seconds the wait throws a TimeoutException, which the catch below reports.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao instalar o serviço. Mensagem: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The rethrow passes the exception to the caller after the message, so the caller
                // gets both the box and the exception.
                throw;
            }
        }

        private static bool ServiceExists(string serviceName)
        {
            try
            {
                using (var sc = new ServiceController(serviceName))
                {
                    // ServiceController does not look up the service until Status is read, and a
                    // missing service makes that read throw InvalidOperationException.
                    var status = sc.Status;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static bool UserExists(string username)
        {
            try
            {
                // Only the local machine's account store is searched, by SAM account name.
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
                {
                    UserPrincipal user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username);
                    return user != null;
                }
            }
            catch (Exception ex)
            {
                // A lookup error is shown and counts as not found, so InstallService then drops
                // the credentials.
                MessageBox.Show($"Erro ao verificar a existência do usuário. Mensagem: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private static string QuoteArgument(string value)
        {
            // Wraps the value in double quotes and escapes inner quotes with a backslash. For
            // example, my"svc becomes "my\"svc", and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        private static void ExecuteCommand(string command)
        {
            using (var process = new Process())
            {
                process.StartInfo.FileName = "sc.exe";
                process.StartInfo.Arguments = command;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();

                // Any nonzero exit code from sc.exe becomes an exception, which InstallService
                // reports and rethrows.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"Erro ao executar comando. Código de saída: {process.ExitCode}");
                }
            }
        }

        public static void UninstallService(string nomeServico)
        {
            try
            {
                // This is the exit code sc stop gives for a service that is not running, and it is
                // treated as success.
                const int ERROR_SERVICE_NOT_ACTIVE = 1062;

                // Verifique se o serviço existe antes de tentar pará-lo e desinstalá-lo
                if (!ServiceExists(nomeServico))
                {
                    return;
                }
                // Parar o serviço
                string stopCommand = $"stop {QuoteArgument(nomeServico)}";

                using (var stopProcess = new Process())
                {
                    stopProcess.StartInfo.FileName = "sc.exe";
                    stopProcess.StartInfo.Arguments = stopCommand;
                    stopProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    stopProcess.Start();
                    stopProcess.WaitForExit();

                    // Verifica se o comando foi bem-sucedido ou se o erro é aceitável
                    if (stopProcess.ExitCode != 0 && stopProcess.ExitCode != ERROR_SERVICE_NOT_ACTIVE)
                    {
                        MessageBox.Show(
                            $"Erro ao parar o serviço. Código de saída: {stopProcess.ExitCode}",
                            "Erro",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                        return; // Interrompe a execução caso haja um erro crítico
                    }
                }

                // sc stop only asks the service to stop; the delete waits until it has stopped.
                using (var sc = new ServiceController(nomeServico))
                {
                    // If the service has not reached Stopped within 30 seconds, this throws a
                    // TimeoutException that the outer catch shows, and the delete is skipped.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }

                // Desinstalar o serviço
                string deleteCommand = $"delete {QuoteArgument(nomeServico)}";

                using (var deleteProcess = new Process())
                {
                    deleteProcess.StartInfo.FileName = "sc.exe";
                    deleteProcess.StartInfo.Arguments = deleteCommand;
                    deleteProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    deleteProcess.Start();
                    deleteProcess.WaitForExit();

                    // Verifique o código de saída para garantir que o serviço foi excluído com sucesso
                    if (deleteProcess.ExitCode != 0)
                    {
                        // A failed delete is only reported. The polling below still runs and shows
                        // a second message if the service remains.
                        MessageBox.Show(
                            $"Erro ao desinstalar o serviço. Código de saída: {deleteProcess.ExitCode}",
                            "Erro",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }

                    // sc delete only marks the service for deletion; it is removed once its last
                    // handle is closed, so the check waits for that before reporting it.
                    for (int i = 0; i < 30 && ServiceExists(nomeServico); i++)
                    {
                        // The loop waits at most 30 seconds, checking once per second, before the
                        // final check.
                        System.Threading.Thread.Sleep(1000);
                    }

                    // Reconfere se o serviço foi realmente removido
                    if (ServiceExists(nomeServico))
                    {
                        MessageBox.Show(
                            "O serviço ainda existe após a tentativa de desinstalação.",
                            "Erro",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Erro ao desinstalar o serviço. Mensagem: {ex.Message}",
                    "Erro",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

    }
}

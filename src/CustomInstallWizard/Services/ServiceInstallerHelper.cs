/*
 * Installs and removes a Windows service by running sc.exe in a hidden process and watching the
 * result through ServiceController. InstallService returns early when the service already exists.
 * Otherwise it uses the local system account when UserExists cannot find the given user, creates
 * the service with automatic start, then starts it and waits for Running. UninstallService stops
 * the service, waits for Stopped, deletes it, and then polls until it is gone. Errors are shown in
 * message boxes; install rethrows them, while uninstall swallows them.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.ServiceProcess;
using System.Windows.Forms;

namespace CustomInstallWizard.Services
{
    public class ServiceInstallerHelper
    {
        /// <summary>
        /// Returns true both when the service already existed and when it was created and reached
        /// Running; every failure shows a message and rethrows, so it never returns false. An
        /// existing service is left as it is, even if its path or account differ.
        /// </summary>
        public static bool InstallService(string nomeServico, string caminhoExe, string username = null, string password = null)
        {
            try
            {
                if (ServiceExists(nomeServico))
                {
                    return true;
                }

                // A user the machine does not know is dropped together with its password, so sc
                // gets no obj= argument; UserExists also returns false when the lookup itself
                // fails.
                if (!string.IsNullOrEmpty(username))
                {
                    if (!UserExists(username))
                    {
                        // O usuário não existe, usar a conta de sistema local
                        username = null;
                        password = null;
                    }
                }

                // sc.exe expects a space after each option's equals sign, as in binPath=
                // "C:\app\svc.exe"; quoting the name and path keeps any spaces in them intact.
                string command = $"create \"{nomeServico}\" binPath= \"{caminhoExe}\" start= auto";

                // The account is passed only when both user name and password are non-empty, so a
                // user with an empty password still installs under the default account.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    command += $" obj= \"{username}\" password= \"{password}\"";
                }

                // A non-zero sc exit code throws here, which skips the start step and goes
                // straight to the catch.
                ExecuteCommand(command);

                // Start the service
                using (ServiceController serviceController = new ServiceController(nomeServico))
                {
                    serviceController.Start();
                    // A service that fails or stops while starting never reaches Running: after 30
                    // seconds the wait throws a TimeoutException, which the catch below reports.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Erro ao instalar o serviço. Mensagem: {e.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Reading Status forces a lookup of the service, and a missing service makes it throw
        /// InvalidOperationException, which becomes false; any other exception reaches the caller.
        /// </summary>
        private static bool ServiceExists(string serviceName)
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(serviceName))
                {
                    var status = serviceController.Status; // Tentar obter o status para verificar se o serviço existe
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false; // O serviço não existe
            }
        }

        /// <summary>
        /// Looks the name up as a SAM account name in the local machine's account store. Any
        /// failure is shown and reported as false, which InstallService treats like a missing user.
        /// </summary>
        public static bool UserExists(string username)
        {
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine))
                {
                    UserPrincipal user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, username);
                    return user != null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao verificar a existência do usuário. Mensagem: {ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs sc.exe synchronously; ExitCode is read only after WaitForExit, because it is not
        /// available until the process ends.
        /// </summary>
        private static void ExecuteCommand(string command)
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "sc.exe";
                process.StartInfo.Arguments = command;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"Erro ao executar comando. Código de saída: {process.ExitCode}");
                }
            }
        }

        /// <summary>
        /// Does nothing when the service is absent, and every problem ends in a message box rather
        /// than reaching the caller. A stop failure other than code 1062 ends the method before the
        /// delete.
        /// </summary>
        public static void UninstallService(string nomeServico)
        {
            try
            {
                if (!ServiceExists(nomeServico))
                {
                    return;
                }

                // Primeiro, parar o serviço
                string stopCommand = $"stop \"{nomeServico}\"";
                using Process stopProcess = new Process();
                stopProcess.StartInfo.FileName = "sc.exe";
                stopProcess.StartInfo.Arguments = stopCommand;
                stopProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                stopProcess.Start();
                stopProcess.WaitForExit();

                if (stopProcess.ExitCode != 0 && stopProcess.ExitCode != 1062) // Código 1062 indica que o serviço não está em execução
                {
                    MessageBox.Show($"Erro ao parar o serviço. Código de saída: {stopProcess.ExitCode}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // sc stop only asks the service to stop; the delete waits until it has stopped.
                using (ServiceController serviceController = new ServiceController(nomeServico))
                {
                    // If the service is not Stopped within 30 seconds this throws
                    // TimeoutException; the outer catch reports it, and the delete never runs.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }

                // Depois, remover o serviço
                string deleteCommand = $"delete \"{nomeServico}\"";
                using Process deleteProcess = new Process();
                deleteProcess.StartInfo.FileName = "sc.exe";
                deleteProcess.StartInfo.Arguments = deleteCommand;
                deleteProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                deleteProcess.Start();
                deleteProcess.WaitForExit();

                // A failed delete is shown, but the method goes on to the wait and check below, so
                // the service is then also reported as still present.
                if (deleteProcess.ExitCode != 0)
                {
                    MessageBox.Show($"Erro ao desinstalar o serviço. Código de saída: {deleteProcess.ExitCode}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // sc delete only marks the service for deletion; it is removed once its last
                // handle is closed, so the check waits for that before reporting it.
                for (int i = 0; i < 30 && ServiceExists(nomeServico); i++)
                {
                    // Polls at most 30 times, one second apart, ending after about 30 seconds or
                    // as soon as ServiceExists returns false.
                    System.Threading.Thread.Sleep(1000);
                }

                // Verificar se o serviço ainda existe
                if (ServiceExists(nomeServico))
                {
                    MessageBox.Show("O serviço ainda existe após a tentativa de desinstalação.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Erro ao desinstalar o serviço. Mensagem: {e.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}

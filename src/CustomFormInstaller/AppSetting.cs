/*
 * Reads and writes an AppConfigurations object as indented JSON at a path given on construction,
 * and tests a SQL Server connection string before saving. SaveAppConfigurations decrypts the
 * stored connection string, tests it through CheckConnection and writes the file only if that test
 * passes. Every failure is shown to the user in a message box and turned into a null or false
 * result instead of an exception.
 */
using CustomFormInstaller.Model;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CustomFormInstaller
{
    public class AppSetting
    {
        /// <summary>
        /// Both load and save use this path. The parameterless constructor leaves it null, so load
        /// and save then fail inside File and end in their catch blocks.
        /// </summary>
        private readonly string _jsonFilePath;

        public AppSetting(string jsonFilePath)
        {
            _jsonFilePath = jsonFilePath;
        }

        public AppSetting() 
        {

        }

        public AppConfigurations GetAppConfigurations()
        {
            try
            {
                // Any read or parse error is shown and yields null, so callers must check the
                // result before using it.
                string jsonContent = File.ReadAllText(_jsonFilePath);
                return JsonConvert.DeserializeObject<AppConfigurations>(jsonContent);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return null;
            }
        }

        public bool SaveAppConfigurations(AppConfigurations appConfig, bool isInstall)
        {
            try
            {
                // The model holds the connection string encrypted. Only the decrypted copy is
                // tested, and appConfig itself is serialized unchanged.
                string conn = CryptoHelper.DecryptString(appConfig.ConnectionStrings.MSSQLConnection);

                // Passing true only hides CheckConnection's success box. On failure it has already
                // shown its own error before this second message.
                if (!this.CheckConnection(conn, true))
                {
                    MessageBox.Show("Necessário configurar uma conexão válida para instalação do serviço! Confira as credenciais informadas!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                string json = JsonConvert.SerializeObject(appConfig, Formatting.Indented);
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

        public bool CheckConnection(string connectionString, bool isSave)
        {
            int timeout = 5000;
            // The token fires after the same 5000 ms as the wait below, so either the wait times
            // out or the token cancels it; both paths show the same timeout message.
            var cts = new CancellationTokenSource(timeout);
            var token = cts.Token;

            try
            {
                // Open runs on the thread pool so that the wait can be bounded, and any error
                // while opening becomes false instead of an exception.
                var task = Task.Run(() =>
                {
                    using var connection = new SqlConnection(connectionString);
                    try
                    {
                        connection.Open();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                });

                // On a timeout the background Open keeps running until it ends by itself, and its
                // result is ignored.
                if (task.Wait(timeout, token))
                {
                    if (task.Result)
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
                cts.Dispose();
            }
        }
    }
}

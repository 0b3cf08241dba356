namespace CustomInstallWizard
{
    using System.Data.SqlClient;

    public class SqlHelper
    {
        private SqlConnection sqlConnection;

        public SqlHelper(string connectionString)
        {
            this.sqlConnection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// Verifica se há conexão com a instência SQL.
        /// </summary>
        public bool IsConnection
        {
            get
            {
                // Reading this opens the connection and leaves it open. A failed Open returns
                // false.
                try
                {
                    if (this.sqlConnection.State == System.Data.ConnectionState.Closed)
                    {
                        this.sqlConnection.Open();
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }

                return true;
            }
        }
    }
}

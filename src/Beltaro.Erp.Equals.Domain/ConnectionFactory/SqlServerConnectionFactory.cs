/*
 * Supplies unopened SQL Server connections from the MSSQLConnection entry. That entry is passed
 * through CryptoHelper.DecryptString once, at construction, and the result is reused for every
 * connection.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Util;
using Microsoft.Extensions.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Beltaro.Erp.Equals.Domain.ConnectionFactory
{
	public class SqlServerConnectionFactory : IConnectionFactory
    {
		private readonly string connectionString;

		public SqlServerConnectionFactory(IConfiguration configuration)
		{
			connectionString = configuration.GetConnectionString("MSSQLConnection")!;
			connectionString = CryptoHelper.DecryptString(connectionString);
		}

		public IDbConnection Connection()
		{
			// An empty or missing string fails here, on each call, not in the constructor.
			if (String.IsNullOrEmpty(connectionString))
				throw new ArgumentException("Connection String não encontrada.");

			return new SqlConnection(connectionString);
		}
	}
}

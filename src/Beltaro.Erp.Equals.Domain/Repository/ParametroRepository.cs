/*
 * Reads single settings from the PARAMETROS table, each by a fixed PARAMETRO key, and returns
 * VALOR_ATUAL as raw text for callers to parse. Each call opens its own connection.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;

namespace Beltaro.Erp.Equals.Domain.Repository
{
	public class ParametroRepository(IConnectionFactory connectionFactory) : IParametroRepository
	{
		private readonly IConnectionFactory connectionFactory = connectionFactory;

		public async Task<string> GetDataIniEquals()
		{
			var query = @"  SELECT VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'DATA_INI_EQUALS' ";

			using var connection = connectionFactory.Connection();
			// Dapper's QuerySingleOrDefaultAsync returns null when the key has no row and throws
			// when more than one row matches. The other two methods behave the same way.
			return await connection.QuerySingleOrDefaultAsync<string>(query);
		}

		public async Task<string> GetIdRelatorioFinanceiro()
		{
			var query = @"  SELECT VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'EQUALS_ID_RELATORIO_FIN' ";

			using var connection = connectionFactory.Connection();
			return await connection.QuerySingleOrDefaultAsync<string>(query);
		}

		public async Task<string> GetIdRelatorioVendas()
		{
			var query = @"  SELECT VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'EQUALS_ID_RELATORIO_VEN' ";

			using var connection = connectionFactory.Connection();
			return await connection.QuerySingleOrDefaultAsync<string>(query);
		}
	}
}

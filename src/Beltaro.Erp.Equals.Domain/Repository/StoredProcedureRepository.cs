/*
 * Runs two stored procedures through Dapper. LxGerarCartoesEquals calls LX_GERAR_CARTOES_EQUALS
 * for a branch and date range and returns the procedure's return value as a long.
 * LxConsultaCartoesEqualsJson reads rows from LX_CONSULTA_CARTOES_EQUALS_JSON for the id passed as
 * @ID_CABECALHO, one page at a time. Each call uses its own connection.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;
using System.Data;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class StoredProcedureRepository(IConnectionFactory connectionFactory) : IStoredProcedureRepository
    {
        private readonly IConnectionFactory connectionFactory = connectionFactory;

        public async Task<List<ExtratorVendaEO>> LxConsultaCartoesEqualsJson(long idCabecalho, int pagina, int registros)
        {

            DynamicParameters parameters = new();
            parameters.Add("@ID_CABECALHO", idCabecalho);
            // The procedure decides how PAGINA and REGISTROS select rows; this method only passes
            // them on.
            parameters.Add("@PAGINA", pagina);
            parameters.Add("@REGISTROS", registros);

            string query = "dbo.LX_CONSULTA_CARTOES_EQUALS_JSON";
            using var connection = connectionFactory.Connection();
            return (await connection.QueryAsync<ExtratorVendaEO>(query, parameters, commandType: CommandType.StoredProcedure)).ToList();
        }

        public async Task<long> LxGerarCartoesEquals(string codFilial, DateTime dataInicial, DateTime dataFinal)
        {

            DynamicParameters parameters = new();
            parameters.Add("@COD_FILIAL", codFilial);
            parameters.Add("@DATA_INICIAL", dataInicial);
            parameters.Add("@DATA_FINAL", dataFinal);
            // A ReturnValue parameter captures the procedure's RETURN value. It can be read only
            // after ExecuteAsync completes, which is why Get comes after that call.
            parameters.Add("@ID_CABECALHO", dbType: DbType.Int64, direction: ParameterDirection.ReturnValue);

            string query = "dbo.LX_GERAR_CARTOES_EQUALS";
            using var connection = connectionFactory.Connection();
            await connection.ExecuteAsync(query, parameters, commandType: CommandType.StoredProcedure);
            return Convert.ToInt64(parameters.Get<dynamic>("@ID_CABECALHO"));
        }
    }
}

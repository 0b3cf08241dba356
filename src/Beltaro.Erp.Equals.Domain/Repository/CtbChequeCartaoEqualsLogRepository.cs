/*
 * Reads and writes rows of CTB_CHEQUE_CARTAO_EQUALS_LOG through Dapper. Each method gets its own
 * connection from the injected factory and disposes it when its statement finishes, so calls share
 * nothing but the factory. Rows go in through two identical parameterized inserts and are purged
 * by age in days. One lookup finds a marker row whose four id columns are null and whose ERRO text
 * mentions a version.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class CtbChequeCartaoEqualsLogRepository : ICtbChequeCartaoEqualsLogRepository
    {

        #region CONSTRUTOR
        private IConnectionFactory _connectionFactory;
        public CtbChequeCartaoEqualsLogRepository(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }
        #endregion


        #region MÉTODOS
        public async Task ExpurgarLogsAntigos(int qtde)
        {
            // GETDATE includes the time of day, so the cutoff is exact to the moment. With qtde =
            // 30 it removes rows logged at or before this same moment 30 days ago, and with qtde =
            // 0 it removes every row up to now.
            string sql = "  DELETE FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE DATA_LOG <= DATEADD(DAY,-@Qtde,GETDATE())";
            using (var connection = _connectionFactory.Connection())
                await connection.ExecuteAsync(sql, new { Qtde = qtde });
        }
        public async Task<CtbChequeCartaoEqualsLog> GetLogVersao()
        {
            // TOP 1 has no ORDER BY, so when several rows match, the server picks which one comes
            // back. When none match, FirstOrDefault below returns null.
            string sql = @" SELECT TOP 1 ID_CARTAO_LOG, ID_CARTAO, ID_CABECALHO, ID_CONTROLE_RELATORIO, COD_FILIAL, DATA_LOG, ERRO FROM CTB_CHEQUE_CARTAO_EQUALS_LOG 
                               WHERE ID_CARTAO IS NULL AND ID_CABECALHO IS NULL AND ID_CONTROLE_RELATORIO IS NULL AND COD_FILIAL IS NULL 
                               AND ERRO LIKE '%Subida da versão 1.9.2%' ";
            using (var connection = _connectionFactory.Connection())
            {
                var logs = await connection.QueryAsync<CtbChequeCartaoEqualsLog>(sql);
                return logs.FirstOrDefault();
            }
        }
        public async Task Inserir(CtbChequeCartaoEqualsLog log)
        {
            // Dapper binds each @name to the same-named property of log, so DATA_LOG holds the
            // caller's DataLog, not the server clock. ID_CARTAO_LOG is not listed and is left to
            // the database.
            string sql = $"  INSERT INTO CTB_CHEQUE_CARTAO_EQUALS_LOG \r\n" +
                                    $"                                    (ID_CARTAO, ID_CABECALHO, ID_CONTROLE_RELATORIO, COD_FILIAL, DATA_LOG, ERRO)\r\n" +
                                    $"                                    VALUES\r\n" +
                                    $"                                    (@IdCartao, @IdCabecalho, @IdControleRelatorio, @CodFilial, @DataLog, @Erro)";

            using (var connection = _connectionFactory.Connection())
                await connection.ExecuteAsync(sql, log);
        }
        public async Task InserirLogVersao(CtbChequeCartaoEqualsLog log)
        {
            // The statement is the same as in Inserir. A row is found later by GetLogVersao only
            // if the caller leaves the four ids null and puts matching text in Erro.
            string sql = $"  INSERT INTO CTB_CHEQUE_CARTAO_EQUALS_LOG \r\n" +
                                    $"                                    (ID_CARTAO, ID_CABECALHO, ID_CONTROLE_RELATORIO, COD_FILIAL, DATA_LOG, ERRO)\r\n" +
                                    $"                                    VALUES\r\n" +
                                    $"                                    (@IdCartao, @IdCabecalho, @IdControleRelatorio, @CodFilial, @DataLog, @Erro)";

            using (var connection = _connectionFactory.Connection())
                await connection.ExecuteAsync(sql, log);
        }
        #endregion
    }
}

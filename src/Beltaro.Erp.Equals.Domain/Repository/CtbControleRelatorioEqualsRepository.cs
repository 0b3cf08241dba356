/*
 * Reads and maintains report control rows in dbo.CTB_CONTROLE_RELATORIO_EQUALS through Dapper, and
 * opens a fresh connection from the injected factory for every call. Reads append an AND filter to
 * a fixed base query that already excludes rows whose ID_GERACAO_EXCLUIDO is not 0, and the column
 * aliases map each row onto RelatorioEqualsEO. Each operation has a full form and a "Compativel"
 * form that leaves out QUANTIDADE_TENTATIVAS and DATA_CRIACAO, so the second set still works on a
 * table without those columns. The two VerificaCampo methods report whether each column exists,
 * which lets a caller pick between the two forms.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;
using System.Data;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class CtbControleRelatorioEqualsRepository : ICtbControleRelatorioEqualsRepository
    {
        IConnectionFactory _connectionFactory;
        readonly string _baseQuery = "";
        readonly string _baseQueryCompativel = "";
        public CtbControleRelatorioEqualsRepository(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;

            // The aliases match RelatorioEqualsEO property names, and that is how Dapper fills the
            // objects. The WHERE clause ends with no trailing space or semicolon, so every filter
            // appended by GetList must start with whitespace and AND.
            _baseQuery = @"  SELECT 
                                    ID_CONTROLE_RELATORIO IdControleRelatorio, ID_RELATORIO IdRelatorio,
                                    DATA_INI DataIni, DATA_FIM DataFim, ID_GERACAO IdGeracao, 
                                    STATUS_GERACAO StatusGeracao, QUANTIDADE_PAGINAS QuantidadePaginas,
                                    ID_GERACAO_EXCLUIDO IdGeracaoExcluido,
                                    QUANTIDADE_TENTATIVAS QuantidadeTentativas,
                                    DATA_CRIACAO DataCriacao
		                        FROM 
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                WHERE 
                                    ID_GERACAO_EXCLUIDO = 0";

            // This is the same projection without QUANTIDADE_TENTATIVAS and DATA_CRIACAO, so it
            // still runs when those columns are absent. Those properties then keep their default
            // values in the returned objects.
            _baseQueryCompativel = @"  SELECT 
                                    ID_CONTROLE_RELATORIO IdControleRelatorio, ID_RELATORIO IdRelatorio,
                                    DATA_INI DataIni, DATA_FIM DataFim, ID_GERACAO IdGeracao, 
                                    STATUS_GERACAO StatusGeracao, QUANTIDADE_PAGINAS QuantidadePaginas,
                                    ID_GERACAO_EXCLUIDO IdGeracaoExcluido
		                        FROM 
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                WHERE 
                                    ID_GERACAO_EXCLUIDO = 0";
        }

        public async Task AlterarStatus(RelatorioEqualsEO relatorioEqualsEO)
        {
            // Dapper binds every @ placeholder from the entity property of the same name, so the
            // status, page count, Obs, attempt count and id must all be set before the call. The
            // statement needs the QUANTIDADE_TENTATIVAS column to exist.
            string command = @"  UPDATE 
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                SET 
                                    STATUS_GERACAO = @StatusGeracao, 
                                    QUANTIDADE_PAGINAS = @QuantidadePaginas,
                                    OBS = @Obs,
                                    QUANTIDADE_TENTATIVAS = @QuantidadeTentativas
                                WHERE 
                                    ID_CONTROLE_RELATORIO = @IdControleRelatorio";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteScalarAsync(command, relatorioEqualsEO);
        }

        public async Task AlterarStatusCompativel(RelatorioEqualsEO relatorioEqualsEO)
        {
            // This is the same update without QUANTIDADE_TENTATIVAS, for tables that lack that
            // column; any attempt count on the entity is ignored.
            string command = @"  UPDATE 
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                SET 
                                    STATUS_GERACAO = @StatusGeracao, 
                                    QUANTIDADE_PAGINAS = @QuantidadePaginas,
                                    OBS = @Obs
                                WHERE 
                                    ID_CONTROLE_RELATORIO = @IdControleRelatorio";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteScalarAsync(command, relatorioEqualsEO);
        }

        public async Task<List<RelatorioEqualsEO>> ObterParaDownload()
        {
            // Selects rows in status 3 or 4 that already have a generation id, on top of the base
            // filter ID_GERACAO_EXCLUIDO = 0.
            string sqlCommand = @"  AND STATUS_GERACAO IN(3, 4)  AND ID_GERACAO IS NOT NULL";

            return await GetList(sqlCommand);
        }

        public async Task<List<RelatorioEqualsEO>> ObterParaDownloadCompativel()
        {
            string sqlCommand = @"  AND STATUS_GERACAO IN(3, 4)  AND ID_GERACAO IS NOT NULL";

            return await GetListCompativel(sqlCommand);
        }

        public async Task<List<RelatorioEqualsEO>> ObterParaAtualizacaoStatus()
        {
            // Takes statuses 0, 1 and 2 that have a generation id. Rows without ID_GERACAO appear
            // neither here nor in ObterParaDownload.
            string sqlCommand = @"  AND STATUS_GERACAO IN(0, 1, 2) AND ID_GERACAO IS NOT NULL";

            return await GetList(sqlCommand);
        }

        public async Task<List<RelatorioEqualsEO>> ObterParaAtualizacaoStatusCompativel()
        {
            string sqlCommand = @"  AND STATUS_GERACAO IN(0, 1, 2) AND ID_GERACAO IS NOT NULL";

            return await GetListCompativel(sqlCommand);
        }

        private async Task<List<RelatorioEqualsEO>> GetList(string sqlCommand)
        {
            using IDbConnection connection = _connectionFactory.Connection();
            // ToList reads all rows before the connection is disposed at the end of the method; an
            // empty result gives an empty list, not null.
            return (await connection.QueryAsync<RelatorioEqualsEO>(_baseQuery + sqlCommand)).ToList();

        }

        private async Task<List<RelatorioEqualsEO>> GetListCompativel(string sqlCommand)
        {
            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<RelatorioEqualsEO>(_baseQueryCompativel + sqlCommand)).ToList();

        }

        public async Task ExcluirRelatorio(RelatorioEqualsEO relatorioEqualsEO)
        {
            // Removes the row by id whatever its status or deletion flag; only IdControleRelatorio
            // is read from the entity.
            string command = @"  DELETE FROM  
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                WHERE 
                                    ID_CONTROLE_RELATORIO = @IdControleRelatorio";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteScalarAsync(command, relatorioEqualsEO);
        }

        public async Task LimpezaRelatorios(int qtdeDias)
        {
            // Rows in status 3 are never removed here. DATEDIFF(day) counts the midnight
            // boundaries crossed, so with qtdeDias = 30 a row 31 boundaries old is deleted and one
            // 30 boundaries old is kept. A NULL DATA_CRIACAO makes DATEDIFF NULL, so that row is
            // kept.
            string command = @"  DELETE FROM  
                                    dbo.CTB_CONTROLE_RELATORIO_EQUALS
                                WHERE 
									STATUS_GERACAO IN (0,1,2,4)
									AND
                                    DATEDIFF(day, DATA_CRIACAO, GETDATE()) > @qtdeDias";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteScalarAsync(command, new { qtdeDias = qtdeDias });
        }

        public async Task<bool> VerificaCampoQtdeTentativas()
        {
            // The query returns one row holding 1 when the column exists, and Dapper turns that 1
            // into true. FirstOrDefault gives false when no row comes back. The match is on the
            // table name only, not the schema.
            string sqlCommand = @"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CONTROLE_RELATORIO_EQUALS'
                                  AND COLUMN_NAME = 'QUANTIDADE_TENTATIVAS' ";


            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<bool>(sqlCommand)).FirstOrDefault();
        }
        public async Task<bool> VerificaCampoDataCriacao()
        {
            // Runs the same existence check for DATA_CRIACAO, which the base query and
            // LimpezaRelatorios rely on.
            string sqlCommand = @"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CONTROLE_RELATORIO_EQUALS'
                                  AND COLUMN_NAME = 'DATA_CRIACAO' ";


            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<bool>(sqlCommand)).FirstOrDefault();
        }
    }
}

/*
 * Reads per-day progress counts from the sent cheque/card header table and the Equals report
 * control table, lists the days those tables hold, and writes a row to the control table for a
 * generated report. Every method takes a fresh connection from the injected factory and disposes
 * it when the method returns, so nothing is shared between calls. The day filters pass the date as
 * a yyyyMMdd string, while the insert passes the DateTime itself. The insert's column list is
 * chosen by two flags the caller supplies.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class CtbControleRelatorioEqualsGeracaoRepository : ICtbControleRelatorioEqualsGeracaoRepository
    {
        /// <summary>
        /// Set once by the constructor and read by every method to open its own connection.
        /// </summary>
        private IConnectionFactory _connectionFactory;

        /// <summary>
        /// Método construtor da classe de repositório CtbControleRelatorioEqualsGeracaoRepository
        /// </summary>
        /// <param name="connectionFactory"></param>
        public CtbControleRelatorioEqualsGeracaoRepository(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public async Task<long> GetCabecalhos(DateTime data)
        {
            // Formata a data para o formato "yyyyMMdd"
            string dataFormatada = data.ToString("yyyyMMdd");

            // Both bounds use the same day, so a header matches only when DATA_INICIAL is not
            // before it and DATA_FINAL is not after it; a header starting and ending on that day
            // counts, one starting the day before does not.
            string sqlCommand = "  SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE DATA_INICIAL >= @dataFormatada AND DATA_FINAL <= @dataFormatada ";

            using var con = _connectionFactory.Connection();

            var result = await con.QueryAsync<long>(sqlCommand,
                  new
                  {
                      dataFormatada = dataFormatada
                  });

            // COUNT(*) returns exactly one row, so this is the count itself; the default 0 would
            // only apply if no row came back.
            return result.FirstOrDefault();
        }

        public async Task<long> GetCabecalhosExtraidos(DateTime data)
        {
            // Formata a data para o formato "yyyyMMdd"
            string dataFormatada = data.ToString("yyyyMMdd");

            // Same single-day filter as GetCabecalhos, narrowed to headers whose JSON was
            // generated and that were extracted, so the result never exceeds GetCabecalhos for the
            // same day.
            string sqlCommand = @"  SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE DATA_INICIAL >= @dataFormatada AND DATA_FINAL <= @dataFormatada 
                                    AND GERADOJSON = 1 AND EXTRAIDOEQUALS = 1  ";

            using var con = _connectionFactory.Connection();

            var result = await con.QueryAsync<long>(sqlCommand,
                  new
                  {
                      dataFormatada = dataFormatada
                  });

            return result.FirstOrDefault();
        }

        public async Task<List<DateTime>> GetDatas()
        {
            // Distinct start dates of headers with both flags set; there is no ORDER BY, so the
            // list order is whatever the database returns.
            string sqlCommand = "  SELECT distinct DATA_INICIAL FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE GERADOJSON = 1 AND EXTRAIDOEQUALS = 1 ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<DateTime>(sqlCommand, null);

            //Atribui para o Objeto
            return result.ToList();
        }

        public async Task<List<string>> GetDatasVendas()
        {
            // Reads DATA from the sent cheque/card rows rather than the headers, mapped to
            // strings, and sorted descending by the database.
            string sqlCommand = "  SELECT distinct DATA FROM CTB_CHEQUE_CARTAO_ENVIADO order by DATA DESC ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<string>(sqlCommand, null);

            //Atribui para o Objeto
            return result.ToList();
        }

        public async Task<long> GetRelatoriosGerados(DateTime data)
        {
            // Formata a data para o formato "yyyyMMdd"
            string dataFormatada = data.ToString("yyyyMMdd");

            // Applies the same single-day bound logic to DATA_INI and DATA_FIM of the control
            // table; rows written by InsertRelatorioGerado set both columns to the same value,
            // which lets this filter match them.
            string sqlCommand = "  SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE DATA_INI >= @dataFormatada AND DATA_FIM <= @dataFormatada ";

            using var con = _connectionFactory.Connection();

            var result = await con.QueryAsync<long>(sqlCommand,
                  new
                  {
                      dataFormatada = dataFormatada
                  });

            return result.FirstOrDefault();
        }

        /// <summary>
        /// Inserts one control row with fixed STATUS_GERACAO 1, QUANTIDADE_PAGINAS 0,
        /// ID_GERACAO_EXCLUIDO 0 and null OBS, using data for both DATA_INI and DATA_FIM. campoData
        /// adds DATA_CRIACAO from the server clock, and campoQtde adds QUANTIDADE_TENTATIVAS
        /// starting at 0. Passing true for a column the table lacks makes the INSERT fail.
        /// </summary>
        public async Task InsertRelatorioGerado(DateTime data, long idGeracao, long idRelatorio, bool campoData, bool campoQtde)
        {
            //Descrição do comando SQL
            string sqlCommand = string.Empty;

            //Caso ambos os campos existam
            if (campoData && campoQtde)
            {
                sqlCommand = @" INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS 
                                       (ID_RELATORIO 
                                       ,DATA_INI 
                                       ,DATA_FIM 
                                       ,ID_GERACAO 
                                       ,STATUS_GERACAO 
                                       ,QUANTIDADE_PAGINAS 
                                       ,ID_GERACAO_EXCLUIDO 
                                       ,OBS 
                                       ,QUANTIDADE_TENTATIVAS 
                                       ,DATA_CRIACAO)
                                 VALUES
                                       (@idRelatorio 
                                       ,@data 
                                       ,@data 
                                       ,@idGeracao 
                                       ,1 
                                       ,0 
                                       ,0 
                                       ,null 
                                       ,0 
                                       ,getDate()) ";
            }
            else if (campoData && !campoQtde)
            {
                // Chosen when campoData is true and campoQtde is false: nine columns, with
                // QUANTIDADE_TENTATIVAS omitted and DATA_CRIACAO still set.
                sqlCommand = @" INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS 
                                       (ID_RELATORIO 
                                       ,DATA_INI 
                                       ,DATA_FIM 
                                       ,ID_GERACAO 
                                       ,STATUS_GERACAO 
                                       ,QUANTIDADE_PAGINAS 
                                       ,ID_GERACAO_EXCLUIDO 
                                       ,OBS 
                                       ,DATA_CRIACAO)
                                 VALUES
                                       (@idRelatorio 
                                       ,@data 
                                       ,@data 
                                       ,@idGeracao 
                                       ,1 
                                       ,0 
                                       ,0 
                                       ,null 
                                       ,getDate()) ";
            }
            else if (!campoData && campoQtde)
            {
                // Chosen when only campoQtde is true: QUANTIDADE_TENTATIVAS is written as 0 and
                // DATA_CRIACAO is left out.
                sqlCommand = @" INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS 
                                       (ID_RELATORIO 
                                       ,DATA_INI 
                                       ,DATA_FIM 
                                       ,ID_GERACAO 
                                       ,STATUS_GERACAO 
                                       ,QUANTIDADE_PAGINAS 
                                       ,ID_GERACAO_EXCLUIDO 
                                       ,OBS 
                                       ,QUANTIDADE_TENTATIVAS)
                                 VALUES
                                       (@idRelatorio 
                                       ,@data 
                                       ,@data 
                                       ,@idGeracao 
                                       ,1 
                                       ,0 
                                       ,0 
                                       ,null 
                                       ,0) ";
            }
            else
            {
                // Chosen when both flags are false: only the eight base columns.
                sqlCommand = @" INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS 
                                       (ID_RELATORIO 
                                       ,DATA_INI 
                                       ,DATA_FIM 
                                       ,ID_GERACAO 
                                       ,STATUS_GERACAO 
                                       ,QUANTIDADE_PAGINAS 
                                       ,ID_GERACAO_EXCLUIDO 
                                       ,OBS)
                                 VALUES
                                       (@idRelatorio 
                                       ,@data 
                                       ,@data 
                                       ,@idGeracao 
                                       ,1 
                                       ,0 
                                       ,0 
                                       ,null) ";
            }

            using var con = _connectionFactory.Connection();

            // Only three values are bound; every other value sits as a constant in the SQL text,
            // so the same parameter object serves all four branches.
            await con.ExecuteAsync(sqlCommand,
                  new
                  {
                      idRelatorio = idRelatorio,
                      data = data,
                      idGeracao = idGeracao
                  });
        }
    }
}

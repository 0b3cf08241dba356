/*
 * Drives PIX request processing against CTB_QR_BELTARO_ENVIADO and its child tables through
 * Dapper, with a new connection from the injected factory for each call. ObterFilialEmissao lists
 * branch and date pairs that still need generating, and LxGerarPixPagarme runs the stored
 * procedure for one branch code and date. ObterPendentesEnvio returns the ids in STATUS_ENVIO 1,
 * and the ObterQrBeltaro methods load the header, consumer, item and payment rows for one id. The
 * Alterar methods record an outcome on the header row by id; each sets status 2 or 3, so the row
 * drops out of the pending list.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    /// <summary>
    /// Reads and updates PIX requests in CTB_QR_BELTARO_ENVIADO. STATUS_ENVIO 1 marks a pending
    /// request, 2 a request that was sent and 3 a failed one.
    /// </summary>
    public class EnvioPixPagarMeRepository : IEnvioPixPagarMeRepository
    {
        IConnectionFactory _connectionFactory;
        public EnvioPixPagarMeRepository(IConnectionFactory connectionFactory, IConfiguration configuration)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Marks the request as sent with status 2, stores the return code and clears ERRO, so an
        /// error saved by an earlier attempt does not stay on a successful row. An id with no row
        /// updates nothing and raises no error.
        /// </summary>
        public async Task AlterarEnviado(long idQrBeltaro, string code)
        {
            string command = @"  UPDATE 
                                    CTB_QR_BELTARO_ENVIADO
                                SET 
                                    STATUS_ENVIO = 2,
                                    STATUS_RETORNO = @code,
                                    ERRO = null
                                WHERE 
                                    ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            // The anonymous object's property names match the @ placeholders, and Dapper binds
            // them by name.
            await connection.ExecuteAsync(command, new
            {
                idQrBeltaro = idQrBeltaro,
                code = code
            });
        }

        /// <summary>
        /// Also sets status 2, so the row counts as sent and leaves ObterPendentesEnvio, but it
        /// keeps the given error text next to the return code.
        /// </summary>
        public async Task AlterarEnviadoErro(long idQrBeltaro, string code, string erro)
        {
            string command = @"  UPDATE 
                                    CTB_QR_BELTARO_ENVIADO
                                SET 
                                    STATUS_ENVIO = 2,
                                    STATUS_RETORNO = @code,
                                    ERRO = @erro
                                WHERE 
                                    ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteAsync(command, new
            {
                idQrBeltaro = idQrBeltaro,
                code = code,
                erro = erro
            });
        }

        /// <summary>
        /// Sets status 3 and stores both the return code and the error text, so the row leaves the
        /// pending list.
        /// </summary>
        public async Task AlterarErroEnvio(long idQrBeltaro, string code, string erro)
        {
            string command = @"  UPDATE 
                                    CTB_QR_BELTARO_ENVIADO
                                SET 
                                    STATUS_ENVIO = 3,
                                    STATUS_RETORNO = @code,
                                    ERRO = @erro
                                WHERE 
                                    ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteAsync(command, new
            {
                idQrBeltaro = idQrBeltaro,
                code = code,
                erro = erro
            });
        }

        /// <summary>
        /// Sets status 3 without touching STATUS_RETORNO, so any return code already stored is kept
        /// and only the error text changes.
        /// </summary>
        public async Task AlterarErroEstrutura(long idQrBeltaro, string erro)
        {
            string command = @"  UPDATE 
                                    CTB_QR_BELTARO_ENVIADO
                                SET 
                                    STATUS_ENVIO = 3,
                                    ERRO = @erro
                                WHERE 
                                    ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteAsync(command, new
            {
                idQrBeltaro = idQrBeltaro,
                erro = erro
            });
        }

        public async Task<bool> LxGerarPixPagarme(string codFilial, DateTime data)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@COD_FILIAL", codFilial);
            parameters.Add("@DATA", data);
            // @EXECUCAO is declared as the procedure's RETURN value, not as an input, so nothing
            // is sent for it.
            parameters.Add("@EXECUCAO", dbType: DbType.Boolean, direction: ParameterDirection.ReturnValue);

            string sqlCommand = "dbo.LX_GERAR_PIX_PAGARME";

            using var connection = _connectionFactory.Connection();
            // CommandType.StoredProcedure makes sqlCommand a procedure name rather than SQL text.
            await connection.ExecuteAsync(sqlCommand, parameters, commandType: CommandType.StoredProcedure);
            
            // The return value is filled only once ExecuteAsync has finished, so it has to be read
            // afterwards. Convert.ToBoolean turns a non-zero result into true and 0 into false.
            return Convert.ToBoolean(parameters.Get<dynamic>("@EXECUCAO"));
        }

        /// <summary>
        /// Lists each branch and issue date that has card receipts of QR modality 4, with no
        /// ID_QR_BELTARO yet and a consumer code, meaning work still to be generated. BETWEEN
        /// includes both ends, so a dataFinal with a time part cuts off later rows that day.
        /// </summary>
        public async Task<List<ExtratorEO>> ObterFilialEmissao(DateTime dataInicial, DateTime dataFinal)
        {
            // The inner query collapses card receipts to one row per branch and date. The joins
            // keep only branches found in both FILIAIS and LOJAS_VAREJO, and a branch that matches
            // several LOJAS_VAREJO rows repeats its pairs. CodFilial comes back with surrounding
            // spaces removed, and rows are sorted by branch, then date.
            string command = @"  SELECT 
                                    RTRIM(LTRIM(a.COD_FILIAL)) AS CodFilial, c.DATA_EMISSAO AS DataEmissao
                                FROM dbo.FILIAIS a 
                                    INNER JOIN dbo.LOJAS_VAREJO b ON (a.FILIAL = b.FILIAL) 
                                    INNER JOIN ( 
                                                    SELECT 
                                                        a.COD_FILIAL, a.DATA_EMISSAO 
                                                    FROM 
                                                        dbo.CTB_CHEQUE_CARTAO a 
                                                    JOIN ADMINISTRADORAS_CARTAO ac on A.CODIGO_ADMINISTRADORA = ac.CODIGO_ADMINISTRADORA
							                            WHERE 
                                                        a.DATA_EMISSAO BETWEEN @dataInicial AND @dataFinal
                                                        AND a.INDICA_CARTAO = 1
                                                        AND ac.MODALIDADE_QR = 4
                                                        AND a.ID_QR_BELTARO is NULL
                                                        AND a.CODIGO_CONSUMIDOR is not null
                                                    GROUP BY 
                                                        a.COD_FILIAL, a.DATA_EMISSAO 
                                                ) c ON (a.COD_FILIAL = c.COD_FILIAL) 
                                ORDER BY 
                                    a.COD_FILIAL, c.DATA_EMISSAO  ";
            
            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<ExtratorEO>(command, new
            {
                dataInicial = dataInicial,
                dataFinal = dataFinal
            })).ToList();
        }
        public async Task<List<long>> ObterPendentesEnvio()
        {
            // There is no ORDER BY, so the ids come in whatever order the database returns them;
            // an empty list means nothing is pending.
            string command = @"  SELECT ID_QR_BELTARO FROM CTB_QR_BELTARO_ENVIADO WHERE STATUS_ENVIO = 1  ";

            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<long>(command)).ToList();
        }
        public async Task<CtbQrBeltaroEnviado> ObterQrBeltaro(long idQrBeltaro)
        {
            // The columns carry no aliases, so Dapper fills CtbQrBeltaroEnviado by matching these
            // column names against its members. FirstOrDefault gives the type's default when the
            // id has no row.
            string command = @" SELECT 
                                   ID_QR_BELTARO
                                  ,DATA_EMISSAO 
                                  ,STATUS_ENVIO
                                  ,CNPJ_LOJA
                                  ,PEDIDO_FECHADO
                                  ,IP_LOJA
                                  ,SESSION_ID_LOJA
                                  ,ANTI_FRAUDE
                                  ,ERRO
                                  ,STATUS_RETORNO
                                  ,COD_FILIAL
                                  ,LOJA_LANCAMENTO_CAIXA
                                  ,LOJA_TERMINAL
                                  ,LANCAMENTO
                                  ,ITEM
                                  ,VENDA_DOCUMENTO
                                  ,LOJA_PARCELA
                                  ,FILIAL
                               FROM dbo.CTB_QR_BELTARO_ENVIADO
                               WHERE ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<CtbQrBeltaroEnviado>(command, new
            {
                idQrBeltaro= idQrBeltaro
            })).FirstOrDefault();
        }
        public async Task<CtbQrBeltaroEnviadoConsumidor> ObterQrBeltaroConsumidor(long idQrBeltaro)
        {
            // If several consumer rows share the id, only the first is kept, and with no ORDER BY
            // which one comes first is not fixed.
            string command = @" SELECT 
                                   ID_QR_BELTARO_CONSUMIDOR
                                  ,ID_QR_BELTARO
                                  ,NOME
                                  ,TIPO
                                  ,EMAIL
                                  ,CODIGO_LOJA
                                  ,DOCUMENTO
                                  ,TIPO_DOCUMENTO
                                  ,GENERO
                                  ,PAIS
                                  ,ESTADO
                                  ,CIDADE
                                  ,CEP
                                  ,LOGRADOURO
                                  ,COMPLEMENTO
                                  ,DDI_TELEFONE
                                  ,DDD_TELEFONE
                                  ,TELEFONE
                                  ,DDI_CELULAR
                                  ,DDD_CELULAR
                                  ,CELULAR
                                  ,DATA_NASCIMENTO
                               FROM dbo.CTB_QR_BELTARO_ENVIADO_CONSUMIDOR
                               WHERE ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<CtbQrBeltaroEnviadoConsumidor>(command, new
            {
                idQrBeltaro = idQrBeltaro
            })).FirstOrDefault();
        }
        public async Task<List<CtbQrBeltaroEnviadoItens>> ObterQrBeltaroItens(long idQrBeltaro)
        {
            // Returns every item row for the id, or an empty list when there are none.
            string command = @" SELECT 
                                   ID_QR_BELTARO_ITEM
                                  ,ID_QR_BELTARO
                                  ,VALOR
                                  ,DESCRICAO
                                  ,QTDE
                                  ,CODIGO_LOJA
                               FROM dbo.CTB_QR_BELTARO_ENVIADO_ITENS
                               WHERE ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<CtbQrBeltaroEnviadoItens>(command, new
            {
                idQrBeltaro = idQrBeltaro
            })).ToList();
        }
        public async Task<CtbQrBeltaroEnviadoPagamento> ObterQrBeltaroPagamento(long idQrBeltaro)
        {
            // Follows the same single-row rule as the consumer lookup, so any extra payment rows
            // for the id are dropped.
            string command = @" SELECT 
                                   ID_QR_BELTARO_PAGAMENTO
                                  ,ID_QR_BELTARO
                                  ,VALOR
                                  ,METODO_PAGAMENTO
                                  ,EXPIRA_EM
                                  ,EXPIRA_ATE
                                  ,INF_ADD_VALOR
                                  ,INF_ADD_NOME
                               FROM dbo.CTB_QR_BELTARO_ENVIADO_PAGAMENTO
                               WHERE ID_QR_BELTARO = @idQrBeltaro  ";

            using IDbConnection connection = _connectionFactory.Connection();
            return (await connection.QueryAsync<CtbQrBeltaroEnviadoPagamento>(command, new
            {
                idQrBeltaro = idQrBeltaro
            })).FirstOrDefault();
        }
    }
}

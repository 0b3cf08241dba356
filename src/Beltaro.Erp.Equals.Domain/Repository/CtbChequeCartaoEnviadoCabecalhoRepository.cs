using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    /// <summary>
    /// Classe de repositório CtbChequeCartaoEnviadoCabecalhoRepository
    /// </summary>
    public class CtbChequeCartaoEnviadoCabecalhoRepository : ICtbChequeCartaoEnviadoCabecalhoRepository
    {
        #region Atributos privados da classe de repositório

        private IConnectionFactory _connectionFactory;
        private readonly string queryCabecalho;
        #endregion

        #region Métodos construtores da classe de repositório
        /// <summary>
        /// Método construtor da classe de repositório CtbChequeCartaoEnviadoCabecalhoRepository
        /// </summary>
        /// <param name="connectionFactory"></param>
        public CtbChequeCartaoEnviadoCabecalhoRepository(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;

            // Shared SELECT with aliases that match the CabecalhoEO property names for Dapper
            // mapping; every query here appends its own JOIN or WHERE to it, so it must end just
            // after the table alias.
            queryCabecalho = $@" SELECT 
                                                    a.ID_CABECALHO IdCabecalho, a.COD_FILIAL CodFilial, 
                                                    a.DATA_INICIAL DataInicial, a.DATA_FINAL DataFinal, 
                                                    a.REGERAR ReGerar, a.DATA_SOLICITACAO DataSolicitacao,
                                                    a.INICIO_PROCESSO InicioProcesso, a.FINAL_PROCESSO FinalProcesso,
                                                    a.QTDE_CHEQUE_CARTAO QtdeChequeCartao, a.VALIDO Valido, 
                                                    a.GERADOEXTRACT GeradoExtract, a.GERADOJSON GeradoJSon,
                                                    a.EXTRAIDOEQUALS ExtraidoEquals, a.ERRO Erro
                                                FROM 
                                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO a ";
        }
        #endregion

        #region Métodos públicos da classe de repositório

        /// <summary>
        /// Alteração do registro de um cabecalho
        /// </summary>
        /// <param name="cabecalhoEO"></param>
        /// <returns></returns>
        public async Task Alterar(CabecalhoEO cabecalhoEO)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  UPDATE 
                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO
                                SET 
                                    VALIDO = @Valido,
                                    GERADOEXTRACT = @GeradoExtract,
                                    GERADOJSON = @GeradoJSon,
                                    EXTRAIDOEQUALS = @ExtraidoEquals,
                                    ERRO = @Erro
                                WHERE 
                                    ID_CABECALHO = @IdCabecalho";

            using var con = _connectionFactory.Connection();

            // Parameters bind by name to CabecalhoEO properties, so renaming a property breaks
            // this statement.
            await con.ExecuteAsync(sqlCommand, cabecalhoEO);
        }

        /// <summary>
        /// Método que obtém dados CtbChequeCartaoEnviadoCabecalho
        /// </summary>
        /// <param name="codFilial"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<CabecalhoEO> Obter(string codFilial, DateTime data)
        {
            // A header belongs to one branch and one day, with start and end both equal to that
            // day.
            var sqlCommand = $@"  WHERE 
                                    a.COD_FILIAL = @codFilial
                                    AND a.DATA_INICIAL = @data
                                    AND a.DATA_FINAL = @data";

            // QueryFirstAsync throws when no header matches instead of returning null.
            return await GetFirstAsync(sqlCommand, new { codFilial, data });
        }

        /// <summary>
        /// Método que obtém dados CtbChequeCartaoEnviadoCabecalho
        /// </summary>
        /// <param name="dataInicial"></param>
        /// <param name="dataFinal"></param>
        /// <returns></returns>
        public async Task<List<CabecalhoEO>> ObterEstornado(DateTime dataInicial, DateTime dataFinal)
        {
            // Joins after the shared FROM, so this text must start with JOIN, not WHERE; the
            // subquery turns the issue date into yyyyMMdd text (style 112) to match the header
            // date columns.
            var sqlCommand = $@"
                                INNER JOIN
                                (
                                    SELECT 
                                        A.COD_FILIAL, DATA_EMISSAO = CONVERT(VARCHAR(08), DATA_EMISSAO, 112), ID_CARTAO
                                    FROM 
                                        CTB_CHEQUE_CARTAO AS A 
                                        INNER JOIN FILIAIS F ON F.COD_FILIAL = A.COD_FILIAL
                                        INNER JOIN LOJAS_VAREJO L ON L.FILIAL = F.FILIAL
                                    WHERE 
                                        A.INDICA_CARTAO = 1
                                        AND A.DATA_EMISSAO BETWEEN @dataInicial AND @dataFinal
                                        AND a.ID_CARTAO IS NULL
                                    GROUP BY 
                                        A.COD_FILIAL, A.DATA_EMISSAO, ID_CARTAO
                                ) b ON (a.COD_FILIAL = b.COD_FILIAL AND a.DATA_INICIAL = b.DATA_EMISSAO AND a.DATA_FINAL = b.DATA_EMISSAO)
                                WHERE 
                                    a.EXTRAIDOEQUALS = 0
                                ORDER BY 
                                    a.DATA_INICIAL DESC, a.COD_FILIAL";

            using var con = _connectionFactory.Connection();
            //Resgata do banco de dados
            return await GetListAsync(sqlCommand, new { dataInicial, dataFinal });
        }

        /// <summary>
        /// Método que obtém dados CtbChequeCartaoEnviadoCabecalho
        /// </summary>
        /// <param name="dataInicial"></param>
        /// <param name="dataFinal"></param>
        /// <returns></returns>
        public async Task<List<CabecalhoEO>> ObterPendente(DateTime dataInicial, DateTime dataFinal)
        {
            // Pending means valid, not yet sent, and missing either the extract or the JSON;
            // ordered oldest first.
            var sqlCommand = $@"  WHERE 
                                    a.VALIDO = 1
                                    AND (a.GERADOEXTRACT = 0 OR a.GERADOJSON = 0)
                                    AND a.EXTRAIDOEQUALS = 0
                                    AND a.DATA_INICIAL BETWEEN @dataInicial AND @dataFinal
                                ORDER BY 
                                    a.DATA_INICIAL, a.COD_FILIAL";

            //Resgata do banco de dados
            return await GetListAsync(sqlCommand, new { dataInicial, dataFinal });
        }

        /// <summary>
        /// Método que obtém dados do CtbChequeCartaoEnviadoCabecalho pelo id
        /// </summary>
        /// <param name="idCabecalho"></param>
        /// <returns></returns>
        public async Task<CabecalhoEO> ObterPorID(long idCabecalho)
        {
            // Throws through QueryFirstAsync when the id does not exist.
            var sqlCommand = $@" WHERE a.ID_CABECALHO = @idCabecalho";

            return await GetFirstAsync(sqlCommand, new
            {
                idCabecalho
            });
        }
        #endregion

        #region Métodos privados da classe de repositório

        /// <summary>
        /// Método que obtém os registros do cabecalho
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        private async Task<List<CabecalhoEO>> GetListAsync(string sqlCommand, object parameters)
        {
            // Each call opens its own connection, disposed when the method ends.
            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<CabecalhoEO>($"{queryCabecalho}{sqlCommand}", parameters);

            //Atribui para o Objeto
            return result.ToList();
        }

        /// <summary>
        /// Método que obtém os registros do cabecalho
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="parameters"></param>
        private async Task<CabecalhoEO> GetFirstAsync(string sqlCommand, object parameters)
        {
            using var con = _connectionFactory.Connection();
       
            //Resgata do banco de dados
            return await con.QueryFirstAsync<CabecalhoEO>($"{queryCabecalho}{sqlCommand}", parameters);
        }

        /// <summary>
        /// Verificar se existe o campo qtde total
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerificaCampoQtdeTotal()
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO'
                                  AND COLUMN_NAME = 'QTDE_TOTAL' ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<bool>(sqlCommand, null);

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Verificar se existe o campo valor total
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerificaCampoValorTotal()
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO'
                                  AND COLUMN_NAME = 'VALOR_TOTAL' ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<bool>(sqlCommand, null);

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Verificar se existe o campo retorno equals
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerificaCampoRetornoEquals()
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO'
                                  AND COLUMN_NAME = 'RETORNO_EQUALS' ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<bool>(sqlCommand, null);

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Verificar se existe o campo data envio
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerificaCampoDataEnvio()
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO'
                                  AND COLUMN_NAME = 'DATA_ENVIO' ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<bool>(sqlCommand, null);

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Alteração do registro de uma Qtde Total
        /// </summary>
        /// <param name="IdCabecalho"></param>
        /// <param name="QtdeTotal"></param>
        /// <returns></returns>
        public async Task AlterarQtdeTotal(long IdCabecalho, int QtdeTotal)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  UPDATE 
                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO
                                SET 
                                    QTDE_TOTAL = @QtdeTotal
                                WHERE 
                                    ID_CABECALHO = @IdCabecalho";

            using var con = _connectionFactory.Connection();

            await con.ExecuteAsync(sqlCommand,
                new
                {
                    IdCabecalho = IdCabecalho,
                    QtdeTotal = QtdeTotal
                });
        }

        /// <summary>
        /// Alteração do registro de um Valor Total
        /// </summary>
        /// <param name="IdCabecalho"></param>
        /// <param name="ValorTotal"></param>
        /// <returns></returns>
        public async Task AlterarValorTotal(long IdCabecalho, decimal ValorTotal)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  UPDATE 
                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO
                                SET 
                                    VALOR_TOTAL = @ValorTotal
                                WHERE 
                                    ID_CABECALHO = @IdCabecalho";

            using var con = _connectionFactory.Connection();

            await con.ExecuteAsync(sqlCommand,
                new
                {
                    IdCabecalho = IdCabecalho,
                    ValorTotal = ValorTotal
                });
        }

        /// <summary>
        /// Alteração do registro de um Retorno Equals
        /// </summary>
        /// <param name="IdCabecalho"></param>
        /// <param name="Retorno"></param>
        /// <returns></returns>
        public async Task AlterarRetornoEquals(long IdCabecalho, string Retorno)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  UPDATE 
                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO
                                SET 
                                    RETORNO_EQUALS = @Retorno
                                WHERE 
                                    ID_CABECALHO = @IdCabecalho";

            using var con = _connectionFactory.Connection();

            await con.ExecuteAsync(sqlCommand,
                new
                {
                    IdCabecalho = IdCabecalho,
                    Retorno = Retorno
                });
        }

        /// <summary>
        /// Alteração do registro de uma Data Envio
        /// </summary>
        /// <param name="IdCabecalho"></param>
        /// <param name="DataEnvio"></param>
        /// <returns></returns>
        public async Task AlterarDataEnvio(long IdCabecalho, DateTime DataEnvio)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  UPDATE 
                                    CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO
                                SET 
                                    DATA_ENVIO = @DataEnvio
                                WHERE 
                                    ID_CABECALHO = @IdCabecalho";

            using var con = _connectionFactory.Connection();

            await con.ExecuteAsync(sqlCommand,
                new
                {
                    IdCabecalho = IdCabecalho,
                    DataEnvio = DataEnvio
                });
        }

        /// <summary>
        /// Selecionar o idpix
        /// </summary>
        /// <param name="IdCartaoEnviado"></param>
        /// <returns></returns>
        public async Task<string> SelecionaIdPix(long IdCartaoEnviado)
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT ID_END_TO_END
                                FROM CTB_CHEQUE_CARTAO_ENVIADO
                                WHERE ID_CARTAO = @IdCartaoEnviado ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<string>(sqlCommand, new { IdCartaoEnviado });

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Verificar se existe o campo idpix
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerificaCampoIdPix()
        {
            //Descrição do comando SQL
            var sqlCommand = $@"  SELECT 1
                                FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'CTB_CHEQUE_CARTAO_ENVIADO'
                                  AND COLUMN_NAME = 'ID_END_TO_END' ";

            using var con = _connectionFactory.Connection();

            //Resgata do banco de dados
            var result = await con.QueryAsync<bool>(sqlCommand, null);

            //Atribui para o Objeto
            return result.FirstOrDefault();
        }
        #endregion
    }
}

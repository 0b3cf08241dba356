/*
 * Manages report-control records in SQL Server, almost entirely through stored procedures. The
 * constructor resolves one connection string from configuration. Every public method opens its own
 * SqlConnection from that string, builds a command, runs it and closes the connection in its
 * finally block, so the connection is not kept between calls. The read methods map result columns
 * onto RelatorioEquals objects and translate STATUS_GERACAO into the StatusGeracao enum.
 * Downloaded RetornoEquals rows are stored either by one procedure call per row inside a
 * transaction, or by one bulk copy fed by a helper that flattens them into a DataTable.
 */
using Beltaro.Erp.Receptor.Vendas.Entity;
using Microsoft.Extensions.Configuration;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace Beltaro.Erp.Receptor.Vendas.Infrastructure.Data
{
    /// <summary>
    /// The connection, transaction, command, reader and parameter objects live in instance fields
    /// rather than locals. Each method assigns new objects to them, so after a call they hold that
    /// call's objects.
    /// </summary>
    public class DataAccess : IDataAccess
    {
        //*---------------Declaração de Variaveis Globais--------------*//
        string? currentProvider;
        /// <summary>
        /// Resolved once at construction. Every method creates a fresh SqlConnection from this
        /// string instead of reusing an earlier one.
        /// </summary>
        string? stringConnection;
        private SqlConnection? sqlConnection;
        /// <summary>
        /// Assigned only by GerarRelatorioDownload, which sets it back to null in its finally block
        /// after commit or rollback.
        /// </summary>
        private SqlTransaction? sqlTransaction;
        private SqlCommand? sqlCommand;
        /// <summary>
        /// Assigned by the reader-based lookups. The reader ends when the method's finally block
        /// closes the connection it belongs to.
        /// </summary>
        private SqlDataReader? sqlDataReader;
        /// <summary>
        /// Scratch slot for building parameters. Each value is added to the command right after it
        /// is assigned here, so only the last parameter stays referenced.
        /// </summary>
        private SqlParameter? sqlParameter;

        /// <summary>
        /// Reads configuration once. A missing key is not detected here; it leaves the string null,
        /// and the failure only appears when a method opens a connection.
        /// </summary>
        public DataAccess(IConfiguration configuration_)
        {
            currentProvider = configuration_.GetSection("AppSettings:CURRENT_PROVIDER").Value;
            // The key is built from the provider name. For example, CURRENT_PROVIDER = SQLSERVER
            // looks up ConectionStrings:SQLSERVER_DATABASE, so the configuration section must use
            // that exact spelling.
            stringConnection = configuration_.GetSection("ConectionStrings:"+currentProvider+"_DATABASE").Value;
        }

        /// <summary>
        /// Looks up one control record by IdControleRelatorio. It returns the first row mapped into
        /// a new object, or null when the procedure returns no rows.
        /// </summary>
        public async Task<RelatorioEquals?> VerificarRelatorio(RelatorioEquals relatorioEquals_)
        {
            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_VERIFICAR_CTB_CONTROLE_RELATORIO_EQUALS");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // Only the control id is sent; every other property of the argument is ignored.
                sqlParameter = new SqlParameter("@ID_CONTROLE_RELATORIO", relatorioEquals_.IdControleRelatorio);
                sqlCommand.Parameters.Add(sqlParameter);

                // HasRows is tested before Read, so an empty result returns null rather than
                // throwing on the first column access.
                sqlDataReader = await sqlCommand.ExecuteReaderAsync();

                if (sqlDataReader.HasRows)
                {
                    RelatorioEquals objRelatorioEquals = new RelatorioEquals();

                    sqlDataReader.Read();
                    // A NULL ID_GERACAO becomes 0 here instead of making Convert.ToInt64 throw.
                    // The other row mappings in this class have no such guard.
                    long lngIdGeracao = sqlDataReader["ID_GERACAO"].GetType().Name.Equals("DBNull") ? 0 : Convert.ToInt64(sqlDataReader["ID_GERACAO"]);
                    StatusGeracao statusGeracao;
                    // A stored status of "0" is read as "1" before parsing, so STATUS_GERACAO 0
                    // yields StatusGeracao value 1 and that member's name. A NULL converts to an
                    // empty string, TryParse fails and the enum stays at its default 0. A numeric
                    // string with no matching member still parses, and ToString then returns its
                    // digits.
                    Enum.TryParse(Convert.ToString(sqlDataReader["STATUS_GERACAO"]).Equals("0") ? "1" : Convert.ToString(sqlDataReader["STATUS_GERACAO"]), out statusGeracao);
                    objRelatorioEquals.IdControleRelatorio = Convert.ToInt64(sqlDataReader["ID_CONTROLE_RELATORIO"]);
                    objRelatorioEquals.IdRelatorio = Convert.ToInt64(sqlDataReader["ID_RELATORIO"]);
                    objRelatorioEquals.DataIni = Convert.ToDateTime(sqlDataReader["DATA_INI"]);
                    objRelatorioEquals.DataFim = Convert.ToDateTime(sqlDataReader["DATA_FIM"]);
                    objRelatorioEquals.IdGeracao = lngIdGeracao;
                    // StatusGeracao is held as a short, so the enum is cast back to its number
                    // while DescStatusGeracao keeps the name.
                    objRelatorioEquals.StatusGeracao = (short)statusGeracao;
                    objRelatorioEquals.DescStatusGeracao = statusGeracao.ToString();
                    // These columns have no NULL guard: a NULL makes Convert throw
                    // InvalidCastException, which the catch rethrows as a plain Exception.
                    objRelatorioEquals.QuantidadePaginas = Convert.ToInt32(sqlDataReader["QUANTIDADE_PAGINAS"]);
                    objRelatorioEquals.IdGeracaoExcluido = Convert.ToBoolean(sqlDataReader["ID_GERACAO_EXCLUIDO"]);

                    return objRelatorioEquals;
                }

                return null;
            }
            catch (Exception ex_)
            {
                // Rethrows with the message only; the caller does not receive the original
                // exception type, stack trace or inner exception.
                throw new Exception(ex_.Message);
            }
            finally
            {
                // Runs after a mapped return, a null return or a failure. Closing the connection
                // also ends the data reader opened on it.
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Creates a control record from IdRelatorio, the dates, IdGeracao and StatusGeracao. It
        /// then writes the key the procedure produces into the same object and returns that object,
        /// so a successful call does not return null.
        /// </summary>
        public async Task<RelatorioEquals?> GerarRelatorio(RelatorioEquals relatorioEquals_)
        {
            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_GERAR_CTB_CONTROLE_RELATORIO_EQUALS");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // Declared by type only, with no value. The procedure fills it, and it is read
                // back after execution.
                sqlParameter = new SqlParameter("@ID_CONTROLE_RELATORIO", SqlDbType.BigInt);
                sqlParameter.Direction = ParameterDirection.Output;
                sqlCommand.Parameters.Add(sqlParameter);

                // The remaining inputs are sent as values, with SQL types inferred from the
                // property types.
                sqlParameter = new SqlParameter("@ID_RELATORIO", relatorioEquals_.IdRelatorio);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@DATA_INI", relatorioEquals_.DataIni);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@DATA_FIM", relatorioEquals_.DataFim);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@ID_GERACAO", relatorioEquals_.IdGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                // StatusGeracao is sent as the short stored on the object; the enum is not
                // consulted here.
                sqlParameter = new SqlParameter("@STATUS_GERACAO", relatorioEquals_.StatusGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                // Any scalar result is discarded; the new key arrives only through the output
                // parameter.
                await sqlCommand.ExecuteScalarAsync();

                // If the procedure leaves the output NULL, Convert.ToInt64 throws and the call
                // fails through the catch. Otherwise an output of 42 sets IdControleRelatorio = 42
                // on the caller's object.
                relatorioEquals_.IdControleRelatorio = Convert.ToInt64(sqlCommand.Parameters["@ID_CONTROLE_RELATORIO"].Value);

                return relatorioEquals_;
            }
            catch (Exception ex_)
            {
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Updates the record identified by IdControleRelatorio with the generation id, status and
        /// IdGrupoEquals. It returns true on success and throws on failure, so callers never see
        /// false.
        /// </summary>
        public async Task<bool> AlterarRelatorio(RelatorioEquals relatorioEquals_)
        {
            bool blnRetorno = true;

            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_ALTERAR_CTB_CONTROLE_RELATORIO");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlParameter = new SqlParameter("@ID_CONTROLE_RELATORIO", relatorioEquals_.IdControleRelatorio);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@ID_GERACAO", relatorioEquals_.IdGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@STATUS_GERACAO", relatorioEquals_.StatusGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                // This is the only call in the class that sends IdGrupoEquals.
                sqlParameter = new SqlParameter("@ID_GRUPO_EQUALS", relatorioEquals_.IdGrupoEquals);
                sqlCommand.Parameters.Add(sqlParameter);

                // Any result the procedure returns is ignored, so a control id that matches
                // nothing still returns true.
                await sqlCommand.ExecuteScalarAsync();

                return blnRetorno;
            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Looks up a record by generation id instead of control id. The mapping matches
        /// VerificarRelatorio except that a NULL ID_GERACAO throws, and status 0 is not replaced.
        /// </summary>
        public async Task<RelatorioEquals?> VerificarStatusRelatorio(long idGeracao)
        {
            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_VERIFICAR_CTB_CONTROLE_RELATORIO_EQUALS_ID_GERACAO");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlParameter = new SqlParameter("@ID_GERACAO", idGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlDataReader = await sqlCommand.ExecuteReaderAsync();

                if (sqlDataReader.HasRows)
                {
                    RelatorioEquals objRelatorioEquals = new RelatorioEquals();
                    StatusGeracao statusGeracao;

                    sqlDataReader.Read();
                    // Parsed as stored. A status of 0 stays 0, and a failed parse also leaves 0.
                    Enum.TryParse(Convert.ToString(sqlDataReader["STATUS_GERACAO"]), out statusGeracao);
                    objRelatorioEquals.IdControleRelatorio = Convert.ToInt64(sqlDataReader["ID_CONTROLE_RELATORIO"]);
                    objRelatorioEquals.IdRelatorio = Convert.ToInt64(sqlDataReader["ID_RELATORIO"]);
                    objRelatorioEquals.DataIni = Convert.ToDateTime(sqlDataReader["DATA_INI"]);
                    objRelatorioEquals.DataFim = Convert.ToDateTime(sqlDataReader["DATA_FIM"]);
                    objRelatorioEquals.IdGeracao = Convert.ToInt64(sqlDataReader["ID_GERACAO"]);
                    objRelatorioEquals.StatusGeracao = (short)statusGeracao;
                    objRelatorioEquals.DescStatusGeracao = statusGeracao.ToString();
                    objRelatorioEquals.QuantidadePaginas = Convert.ToInt32(sqlDataReader["QUANTIDADE_PAGINAS"]);
                    objRelatorioEquals.IdGeracaoExcluido = Convert.ToBoolean(sqlDataReader["ID_GERACAO_EXCLUIDO"]);

                    return objRelatorioEquals;
                }

                return null;
            }
            catch (Exception ex_)
            {
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Calls the deletion procedure for one generation id. The status sent is always
        /// StatusGeracao.Excluido as its short value, whatever the caller holds.
        /// </summary>
        public async Task<bool> ExcluirRelatorio(long idGeracao)
        {
            bool blnRetorno = true;

            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_EXCLUIR_CTB_CONTROLE_RELATORIO_EQUALS");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlParameter = new SqlParameter("@ID_GERACAO", idGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@STATUS_GERACAO", (short)StatusGeracao.Excluido);
                sqlCommand.Parameters.Add(sqlParameter);

                // The affected-row count is discarded, so a generation id that matches nothing
                // still returns true.
                await sqlCommand.ExecuteNonQueryAsync();

                return blnRetorno;
            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Parameterless overload. The procedure alone decides which records are returned, and the
        /// method returns null rather than an empty list when there are none, so callers must test
        /// for null.
        /// </summary>
        public async Task<List<RelatorioEquals>?> VerificarStatusRelatorio()
        {
            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_VERIFICAR_CTB_CONTROLE_RELATORIO_EQUALS_STATUS_GERACAO");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                // No parameters are added before execution.
                sqlDataReader = await sqlCommand.ExecuteReaderAsync();

                if (sqlDataReader.HasRows)
                {
                    List<RelatorioEquals> objRelatorioEqualsList = new();
                    RelatorioEquals objRelatorioEquals;
                    StatusGeracao statusGeracao;

                    // Each row gets a new RelatorioEquals. Reusing one instance would make every
                    // list entry point at the last row read.
                    while (sqlDataReader.Read())
                    {
                        objRelatorioEquals = new RelatorioEquals();

                        // TryParse reassigns statusGeracao on every row, so a failed parse gives 0
                        // rather than carrying over the previous row's status.
                        Enum.TryParse(Convert.ToString(sqlDataReader["STATUS_GERACAO"]), out statusGeracao);
                        objRelatorioEquals.IdControleRelatorio = Convert.ToInt64(sqlDataReader["ID_CONTROLE_RELATORIO"]);
                        objRelatorioEquals.IdRelatorio = Convert.ToInt64(sqlDataReader["ID_RELATORIO"]);
                        objRelatorioEquals.DataIni = Convert.ToDateTime(sqlDataReader["DATA_INI"]);
                        objRelatorioEquals.DataFim = Convert.ToDateTime(sqlDataReader["DATA_FIM"]);
                        objRelatorioEquals.IdGeracao = Convert.ToInt64(sqlDataReader["ID_GERACAO"]);
                        objRelatorioEquals.StatusGeracao = (short)statusGeracao;
                        objRelatorioEquals.DescStatusGeracao = statusGeracao.ToString();
                        objRelatorioEquals.QuantidadePaginas = Convert.ToInt32(sqlDataReader["QUANTIDADE_PAGINAS"]);
                        objRelatorioEquals.IdGeracaoExcluido = Convert.ToBoolean(sqlDataReader["ID_GERACAO_EXCLUIDO"]);

                        objRelatorioEqualsList.Add(objRelatorioEquals);
                    }

                    return objRelatorioEqualsList;
                }

                return null;
            }
            catch (Exception ex_)
            {
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Updates status, page count and Obs for a generation id. It returns true or throws.
        /// </summary>
        public async Task<bool> AlterarStatusRelatorio(RelatorioEquals relatorioEquals_)
        {
            bool blnRetorno = true;

            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_ALTERAR_CTB_CONTROLE_RELATORIO_EQUALS_STATUS_GERACAO");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlParameter = new SqlParameter("@ID_GERACAO", relatorioEquals_.IdGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@STATUS_GERACAO", relatorioEquals_.StatusGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@QUANTIDADE_PAGINAS", relatorioEquals_.QuantidadePaginas);
                sqlCommand.Parameters.Add(sqlParameter);

                // If Obs is null the parameter has no value, and ADO.NET omits it from the
                // procedure call, so the procedure's own default for @OBS applies.
                sqlParameter = new SqlParameter("@OBS", relatorioEquals_.Obs);
                sqlCommand.Parameters.Add(sqlParameter);

                await sqlCommand.ExecuteScalarAsync();

                return blnRetorno;
            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Takes the same four inputs through the same flow as AlterarStatusRelatorio; only the
        /// stored procedure it calls differs.
        /// </summary>
        public async Task<bool> AlterarStatusRelatorioErro(RelatorioEquals relatorioEquals_)
        {
            bool blnRetorno = true;

            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_ALTERAR_CTB_CONTROLE_RELATORIO_EQUALS_STATUS_GERACAO_ERRO");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlParameter = new SqlParameter("@ID_GERACAO", relatorioEquals_.IdGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@STATUS_GERACAO", relatorioEquals_.StatusGeracao);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@QUANTIDADE_PAGINAS", relatorioEquals_.QuantidadePaginas);
                sqlCommand.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@OBS", relatorioEquals_.Obs);
                sqlCommand.Parameters.Add(sqlParameter);

                await sqlCommand.ExecuteScalarAsync();

                return blnRetorno;
            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Lists the records selected by the download lookup procedure. The row mapping and the
        /// null-on-empty result match the parameterless VerificarStatusRelatorio.
        /// </summary>
        public async Task<List<RelatorioEquals>?> VerificarStatusRelatorioDownload()
        {
            try
            {
                sqlConnection = new SqlConnection(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand("dbo.LX_VERIFICAR_CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlDataReader = await sqlCommand.ExecuteReaderAsync();

                if (sqlDataReader.HasRows)
                {
                    List<RelatorioEquals> objRelatorioEqualsList = new List<RelatorioEquals>();
                    RelatorioEquals objRelatorioEquals;
                    StatusGeracao statusGeracao;

                    while (sqlDataReader.Read())
                    {
                        objRelatorioEquals = new RelatorioEquals();

                        Enum.TryParse(Convert.ToString(sqlDataReader["STATUS_GERACAO"]), out statusGeracao);
                        objRelatorioEquals.IdControleRelatorio = Convert.ToInt64(sqlDataReader["ID_CONTROLE_RELATORIO"]);
                        objRelatorioEquals.IdRelatorio = Convert.ToInt64(sqlDataReader["ID_RELATORIO"]);
                        objRelatorioEquals.DataIni = Convert.ToDateTime(sqlDataReader["DATA_INI"]);
                        objRelatorioEquals.DataFim = Convert.ToDateTime(sqlDataReader["DATA_FIM"]);
                        objRelatorioEquals.IdGeracao = Convert.ToInt64(sqlDataReader["ID_GERACAO"]);
                        objRelatorioEquals.StatusGeracao = (short)statusGeracao;
                        objRelatorioEquals.DescStatusGeracao = statusGeracao.ToString();
                        objRelatorioEquals.QuantidadePaginas = Convert.ToInt32(sqlDataReader["QUANTIDADE_PAGINAS"]);
                        objRelatorioEquals.IdGeracaoExcluido = Convert.ToBoolean(sqlDataReader["ID_GERACAO_EXCLUIDO"]);

                        objRelatorioEqualsList.Add(objRelatorioEquals);
                    }

                    return objRelatorioEqualsList;
                }

                return null;
            }
            catch (Exception ex_)
            {
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Stores each downloaded registro through one procedure call per row, all inside one
        /// transaction. Either every row is committed, or the first failure rolls back all of them.
        /// </summary>
        public async Task<bool> GerarRelatorioDownload(RetornoEquals retornoEquals_)
        {
            bool blnRetorno = true;

            try
            {
                sqlConnection = new (stringConnection);
                sqlConnection.Open();

                // The command must be tied to this transaction, as the next lines do. SqlClient
                // refuses to run a command on a connection with a pending local transaction unless
                // the command's Transaction is set.
                sqlTransaction = sqlConnection.BeginTransaction();

                sqlCommand = new SqlCommand("dbo.LX_GERAR_CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.Transaction = sqlTransaction;
                sqlCommand.CommandType = CommandType.StoredProcedure;


                // An empty registro list makes no calls, commits an empty transaction and returns
                // true. A null registros throws here, is rolled back and rethrown.
                foreach (RetornoEquals.Registro registro in retornoEquals_.registros.registro)
                {
                    // One command is reused for every row, so its parameters are cleared first.
                    // Without this, the second row would send each parameter name twice and the
                    // call would fail.
                    sqlCommand.Parameters.Clear();

                    // Parameter names follow the Registro property names one to one, so renaming
                    // either side requires the matching change in the procedure signature.
                    sqlParameter = new SqlParameter("@ID_CONTROLE_RELATORIO", registro.ID_CONTROLE_RELATORIO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@NSR", registro.NSR);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@FILIACAO", registro.FILIACAO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@ESTABELECIMENTO", registro.ESTABELECIMENTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@ESTABELECIMENTOERP", registro.ESTABELECIMENTOERP);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDADQUIRENTE", registro.IDADQUIRENTE);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@ADQUIRENTE", registro.ADQUIRENTE);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDMOVIMENTO", registro.IDMOVIMENTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@MOVIMENTO", registro.MOVIMENTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@DTMOVIMENTO", registro.DTMOVIMENTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@LOTE", registro.LOTE);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@LOTEUNICO", registro.LOTEUNICO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@PARCELA", registro.PARCELA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@BANCO", registro.BANCO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@AGENCIA", registro.AGENCIA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@CONTA", registro.CONTA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@SINAL", registro.SINAL);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VLBRUTO", registro.VLBRUTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VLCOMISSAO", registro.VLCOMISSAO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VLLIQUIDO", registro.VLLIQUIDO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDBANDEIRA", registro.IDBANDEIRA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@BANDEIRA", registro.BANDEIRA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDPRODUTO", registro.IDPRODUTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@PRODUTO", registro.PRODUTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@DTVENDA", registro.DTVENDA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@HRVENDA", registro.HRVENDA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@AUTORIZACAO", registro.AUTORIZACAO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@NSU", registro.NSU);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@TID", registro.TID);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@PEDIDOADQ", registro.PEDIDOADQ);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@CARTAO", registro.CARTAO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@TERMINAL", registro.TERMINAL);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@PARCELAS", registro.PARCELAS);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VDA_STATUS", registro.VDA_STATUS);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VDA_CONC", registro.VDA_CONC);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@DTVENCIMENTO", registro.DTVENCIMENTO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@CLIENTE_CODIGO", registro.CLIENTE_CODIGO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@CLIENTE_NOME", registro.CLIENTE_NOME);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDUNICOERP", registro.IDUNICOERP);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDUNICONEGOCIO", registro.IDUNICONEGOCIO);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@SINALDIFERENCA", registro.SINALDIFERENCA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@VLDIFERENCA", registro.VLDIFERENCA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@MOTIVOANULA", registro.MOTIVOANULA);
                    sqlCommand.Parameters.Add(sqlParameter);

                    sqlParameter = new SqlParameter("@IDMOVFINAN", registro.IDMOVFINAN);
                    sqlCommand.Parameters.Add(sqlParameter);

                    // The result is discarded. A failing row throws out of the loop, so Commit is
                    // skipped and the catch rolls back every row sent so far.
                    await sqlCommand.ExecuteScalarAsync();
                }

                // Reached only after every row has executed; nothing is visible to other
                // connections before this commit.
                sqlTransaction.Commit();

                return blnRetorno;
            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                // The null-conditional covers failures before BeginTransaction, such as Open
                // throwing, when no transaction exists for this call.
                sqlTransaction?.Rollback();
                throw new Exception(ex_.Message);
            }
            finally
            {
                // Cleared so that a later call failing before BeginTransaction finds null and does
                // not roll back this finished transaction.
                sqlTransaction = null;

                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Synchronous alternative to GerarRelatorioDownload. It writes all registros in one
        /// SqlBulkCopy straight into CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD, with no stored
        /// procedure and no explicit transaction, and returns true or throws.
        /// </summary>
        public bool GravarRelatorioDownload(RetornoEquals retornoEquals_)
        {
            bool retorno = true;

            try
            {
                sqlConnection = new(stringConnection);
                sqlConnection.Open();

                // The records are flattened first, because SqlBulkCopy reads rows from a DataTable
                // rather than from the object list.
                System.Data.DataTable result = ConvertRegistroToTable(retornoEquals_.registros.registro);

                using SqlBulkCopy bulk = new SqlBulkCopy(sqlConnection);
                // No column mappings are set, so SqlBulkCopy pairs DataTable columns with table
                // columns by position. The property order of Registro must therefore line up with
                // the table's column order.
                bulk.DestinationTableName = "CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD";
                // Blocks until all rows are sent. The using declaration disposes the bulk copy at
                // the end of the try block, before finally closes the connection.
                bulk.WriteToServer(result);

                return retorno;
            }
            catch (Exception ex_)
            {
                retorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Does not run the reconciliation itself. It inserts one row into LX_PROCESSO_LOG with
        /// status 0, the command text, the process name, an origin label and a local timestamp, and
        /// returns true or throws.
        /// </summary>
        public async Task<bool> IncluiJobAcertoDownload(RelatorioEquals relatorioEquals_)
        {
            bool blnRetorno = true;

            try
            {
                // For IdControleRelatorio 42 the stored text is EXEC LX_CONCILIATION_EQUALS
                // @ID_CONTROLE_RELATORIO = 42. Only this text is saved, and nothing is executed
                // here.
                string strComando = "EXEC LX_CONCILIATION_EQUALS " +
                                        "@ID_CONTROLE_RELATORIO = " + relatorioEquals_.IdControleRelatorio.ToString();

                sqlConnection = new(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand(@"INSERT INTO LX_PROCESSO_LOG (STATUS, COMANDO, PROCESSO, ORIGEM, DATA_LOG) 
                                                                    VALUES(@param1, @param2, @param3, @param4, @param5)");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.Text;
                // AddWithValue infers the SQL types from the CLR values: int for the status,
                // nvarchar for the three strings and datetime for the timestamp.
                sqlCommand.Parameters.AddWithValue("@param1", 0);
                sqlCommand.Parameters.AddWithValue("@param2", strComando);
                sqlCommand.Parameters.AddWithValue("@param3", "LX_CONCILIATION_EQUALS");
                sqlCommand.Parameters.AddWithValue("@param4", @"INTEGRAÇÃO EQUALS");
                // DateTime.Now is the local time of the machine running this code, not UTC.
                sqlCommand.Parameters.AddWithValue("@param5", DateTime.Now);

                // The affected-row count is not checked; any insert error throws into the catch.
                await sqlCommand.ExecuteNonQueryAsync();

                return blnRetorno;

            }
            catch (Exception ex_)
            {
                blnRetorno = false;
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Reads VALOR_ATUAL for the parameter EQUALS_ID_RELATORIO_VEN from PARAMETROS and returns
        /// it as text. When no row matches, the initial empty string is returned.
        /// </summary>
        public async Task<string> BuscaParametroRelatorioVenda()
        {
            string strRetorno = string.Empty;

            try
            {
                sqlConnection = new(stringConnection);
                sqlConnection.Open();

                sqlCommand = new SqlCommand(@"SELECT VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'EQUALS_ID_RELATORIO_VEN'");
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandType = CommandType.Text;

                // Uses a local reader rather than the sqlDataReader field.
                SqlDataReader dataReader = await sqlCommand.ExecuteReaderAsync();

                // If several rows match, each overwrites the previous value, so the last row read
                // wins.
                while (dataReader.Read())
                {
                    // GetString throws if VALOR_ATUAL is NULL or not a character column, and the
                    // catch rethrows that failure with its message.
                    strRetorno = dataReader.GetString(0);
                }

                return strRetorno;

            }
            catch (Exception ex_)
            {
                throw new Exception(ex_.Message);
            }
            finally
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Builds a DataTable for the bulk copy. It has one column per property that TypeDescriptor
        /// reports for RetornoEquals.Registro, in that order, and one row per registro.
        /// </summary>
        private DataTable ConvertRegistroToTable(List<RetornoEquals.Registro> objRegistroList_)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            //Get all the properties
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(RetornoEquals.Registro));
            for (int i = 0; i < props.Count; i++)
            {
                // Columns.Add with only a name creates a column of the default string type, named
                // exactly like the property.
                dataTable.Columns.Add(props[i].Name);
            }

            // One buffer serves every row. Rows.Add copies its values into the new row, so
            // overwriting the buffer for the next registro leaves earlier rows unchanged.
            object[] values = new object[props.Count];

            foreach (RetornoEquals.Registro objRegistro in objRegistroList_)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = props[i].GetValue(objRegistro);
                }
                // An empty list yields a table with columns but no rows, and the bulk copy then
                // writes nothing.
                dataTable.Rows.Add(values);
            }

            return dataTable;
        }
    }
}

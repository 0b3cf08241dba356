/*
 * Loads a list of Registro records into CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD in one of two ways.
 * InsertManyTempTable builds a typed DataTable, creates a user-defined table type and passes the
 * rows as a table-valued parameter to an INSERT ... SELECT, then drops the type, all on one
 * connection. BulkInsert turns the same list into a DataTable of text columns and streams it with
 * SqlBulkCopy. Both converters pair Registro's properties with columns by position through
 * TypeDescriptor, so property order, DataTable columns, the table type and the destination table
 * must line up. Each call opens a new connection from the connection string read at construction.
 */
using Beltaro.Erp.Equals.Entity.Model;
using System.Data.SqlClient;
using System.Data;
using Microsoft.Extensions.Configuration;
using Beltaro.Erp.Equals.Domain.Util;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class CtbControleRelatorioEqualsDownloadRepository : ICtbControleRelatorioEqualsDownloadRepository
    {
        #region CONSTRUTOR
        /// <summary>
        /// Read once per instance from the MSSQLConnection entry and passed through
        /// CryptoHelper.DecryptString. Each method builds its own SqlConnection from it.
        /// </summary>
        private readonly string connectionString;
        public CtbControleRelatorioEqualsDownloadRepository(IConfiguration configuration)
        {
            connectionString = CryptoHelper.DecryptString(configuration.GetConnectionString("MSSQLConnection"));
        }
        #endregion

        #region METODOS
        /// <summary>
        /// Creates the table type, inserts through it, then drops it, all in one transaction on one
        /// open connection. The type is database-wide: the transaction holds it from its creation
        /// to its drop, so a second call running at once waits instead of dropping or recreating it
        /// under this one. If any step throws, the transaction is rolled back with the type.
        /// </summary>
        public async Task InsertManyTempTable(List<Registro> registros)
        {
            // Built before any connection opens, so a conversion failure stops the call before any
            // SQL runs. An example is Registro having more properties than the 44 columns, which
            // makes Rows.Add throw.
            DataTable data = ToDataTable(registros);

            // Without a -1 argument, DBCC TRACEON sets the flag for the current session only. It
            // therefore runs on the same connection and transaction as the insert it is meant to
            // affect.
            string dbccTraceOnCommand = "DBCC TRACEON(460);";

            // Drops a type of this name left by an earlier run, so the CREATE TYPE below does not
            // fail because the name already exists. The check is by name only, in any schema.
            string existsTypeCommand = @"IF EXISTS (SELECT 1 FROM SYS.TYPES WHERE NAME = 'CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD_TEMP')
                                     DROP TYPE [dbo].[CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD_TEMP]";

            // Columns are in the same order as ToDataTable's because a DataTable passed as a
            // table-valued parameter is matched by column position, not by name. Adding, removing
            // or reordering a column needs the same change in ToDataTable and in both column lists
            // of the INSERT. ID_CONTROLE_RELATORIO and NSR are NOT NULL here, so a row with null
            // in either makes the insert fail even though the DataTable accepts it.
            string createTypeCommand = @"CREATE TYPE [dbo].[CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD_TEMP] AS TABLE (
                                     [ID_CONTROLE_RELATORIO] [bigint] NOT NULL,
                                     [NSR] [int] NOT NULL,
                                     [FILIACAO] [bigint] NULL,
                                     [ESTABELECIMENTO] [varchar](50) NULL,
                                     [ESTABELECIMENTOERP] [varchar](50) NULL,
                                     [IDADQUIRENTE] [int] NULL,
                                     [ADQUIRENTE] [varchar](30) NULL,
                                     [IDMOVIMENTO] [varchar](10) NULL,
                                     [MOVIMENTO] [varchar](250) NULL,
                                     [DTMOVIMENTO] [int] NULL,
                                     [LOTE] [bigint] NULL,
                                     [LOTEUNICO] [bigint] NULL,
                                     [PARCELA] [int] NULL,
                                     [BANCO] [int] NULL,
                                     [AGENCIA] [int] NULL,
                                     [CONTA] [varchar](20) NULL,
                                     [SINAL] [varchar](3) NULL,
                                     [VLBRUTO] [decimal](11, 2) NULL,
                                     [VLCOMISSAO] [decimal](11, 2) NULL,
                                     [VLLIQUIDO] [decimal](11, 2) NULL,
                                     [IDBANDEIRA] [int] NULL,
                                     [BANDEIRA] [varchar](20) NULL,
                                     [IDPRODUTO] [int] NULL,
                                     [PRODUTO] [varchar](20) NULL,
                                     [DTVENDA] [int] NULL,
                                     [HRVENDA] [varchar](6) NULL,
                                     [AUTORIZACAO] [varchar](250) NULL,
                                     [NSU] [bigint] NULL,
                                     [TID] [varchar](140) NULL,
                                     [PEDIDOADQ] [varchar](150) NULL,
                                     [CARTAO] [varchar](25) NULL,
                                     [TERMINAL] [varchar](50) NULL,
                                     [PARCELAS] [int] NULL,
                                     [VDA_STATUS] [int] NULL,
                                     [VDA_CONC] [int] NULL,
                                     [DTVENCIMENTO] [int] NULL,
                                     [CLIENTE_CODIGO] [varchar](100) NULL,
                                     [CLIENTE_NOME] [varchar](100) NULL,
                                     [IDUNICOERP] [bigint] NULL,
                                     [IDUNICONEGOCIO] [varchar](100) NULL,
                                     [SINALDIFERENCA] [varchar](1) NULL,
                                     [VLDIFERENCA] [decimal](11, 2) NULL,
                                     [MOTIVOANULA] [varchar](250) NULL,
                                     [IDMOVFINAN] [bigint] NULL
                                     )";
                                
            // Copies every row of the parameter in one statement. Columns are named on both sides,
            // so the destination table's column order does not matter here, unlike in BulkInsert.
            string sqlCommand = @"  INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD 
                                (ID_CONTROLE_RELATORIO, NSR, FILIACAO, ESTABELECIMENTO, ESTABELECIMENTOERP, 
                                    IDADQUIRENTE, ADQUIRENTE, IDMOVIMENTO, MOVIMENTO, DTMOVIMENTO, 
                                    LOTE, LOTEUNICO, PARCELA, BANCO, AGENCIA, CONTA, SINAL, VLBRUTO, 
                                    VLCOMISSAO, VLLIQUIDO, IDBANDEIRA, BANDEIRA, IDPRODUTO, PRODUTO, 
                                    DTVENDA, HRVENDA, AUTORIZACAO, NSU, TID, PEDIDOADQ, CARTAO, TERMINAL, 
                                    PARCELAS, VDA_STATUS, VDA_CONC, DTVENCIMENTO, CLIENTE_CODIGO, CLIENTE_NOME,
                                    IDUNICOERP, IDUNICONEGOCIO, SINALDIFERENCA, VLDIFERENCA, MOTIVOANULA, 
                                    IDMOVFINAN ) 
                                SELECT
                                    ID_CONTROLE_RELATORIO, NSR, FILIACAO, ESTABELECIMENTO, ESTABELECIMENTOERP, 
                                    IDADQUIRENTE, ADQUIRENTE, IDMOVIMENTO, MOVIMENTO, DTMOVIMENTO, 
                                    LOTE, LOTEUNICO, PARCELA, BANCO, AGENCIA, CONTA, SINAL, VLBRUTO, 
                                    VLCOMISSAO, VLLIQUIDO, IDBANDEIRA, BANDEIRA, IDPRODUTO, PRODUTO, 
                                    DTVENDA, HRVENDA, AUTORIZACAO, NSU, TID, PEDIDOADQ, CARTAO, TERMINAL, 
                                    PARCELAS, VDA_STATUS, VDA_CONC, DTVENCIMENTO, CLIENTE_CODIGO, CLIENTE_NOME,
                                    IDUNICOERP, IDUNICONEGOCIO, SINALDIFERENCA, VLDIFERENCA, MOTIVOANULA, 
                                    IDMOVFINAN
                                FROM @TEMPTABLE";
            // Runs after the insert inside the same transaction. The commit then makes the
            // inserted rows and the removal of the type permanent together.
            string dropTypeCommand = @"DROP TYPE [dbo].[CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD_TEMP]";


            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                // Once a local transaction is open, SqlClient refuses to run a command on this
                // connection unless that transaction is passed to it. That is why every SqlCommand
                // below takes it.
                using var transaction = connection.BeginTransaction();

                SqlCommand dbccTraceOnSqlCommand = new SqlCommand(dbccTraceOnCommand, connection, transaction);
                await dbccTraceOnSqlCommand.ExecuteNonQueryAsync();

                SqlCommand existsSqlCommand = new SqlCommand(existsTypeCommand, connection, transaction);
                await existsSqlCommand.ExecuteNonQueryAsync();

                SqlCommand createSqlCommand = new SqlCommand(createTypeCommand, connection, transaction);
                await createSqlCommand.ExecuteNonQueryAsync();

                SqlCommand insertSqlCommand = new SqlCommand(sqlCommand, connection, transaction);
                // AddWithValue infers SqlDbType.Structured from a DataTable. TypeName tells the
                // server which table type to read it as, and it must name the type created just
                // above in this transaction. An empty list gives a table with no rows, so nothing
                // is inserted, but the type is still created and dropped.
                insertSqlCommand.Parameters.AddWithValue("@TEMPTABLE", data).TypeName = "[dbo].[CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD_TEMP]";
                await insertSqlCommand.ExecuteNonQueryAsync();

                SqlCommand dropSqlCommand = new SqlCommand(dropTypeCommand, connection, transaction);
                await dropSqlCommand.ExecuteNonQueryAsync();
                transaction.Commit();

                await connection.CloseAsync();
            }
        }
        public async Task BulkInsert(List<Registro> registros)
        {
            // Unlike ToDataTable, this table's columns all hold text. Values are stored converted
            // to strings, and nulls become DBNull.
            DataTable data = ConvertToTable(registros);

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();

                // Built from an already open connection with no transaction or options, so
                // SqlBulkCopy uses its defaults. Those defaults are no wrapping transaction, one
                // batch for all rows, no constraint checks and no triggers fired.
                using (SqlBulkCopy bulk = new SqlBulkCopy(connection))
                {
                    // No ColumnMappings are set, so columns are matched by ordinal. The i-th
                    // Registro property goes to the i-th column of the destination table, whose
                    // types must accept the text values.
                    bulk.DestinationTableName = "CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD";
                    await bulk.WriteToServerAsync(data);

                    // Closing here happens before the bulk copy object is disposed. Disposing the
                    // connection at the end of the outer using would close it anyway.
                    if (connection.State == ConnectionState.Open)
                    {
                        await connection.CloseAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the table-valued parameter with 44 explicitly typed columns in the table type's
        /// order. Each row takes Registro's properties by index, so the i-th property must hold a
        /// value convertible to the i-th column's type. String columns keep the default AllowDBNull
        /// of true, so every column here accepts nulls.
        /// </summary>
        private static DataTable ToDataTable(List<Registro> registros)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add(new DataColumn { ColumnName = "ID_CONTROLE_RELATORIO", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "NSR", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "FILIACAO", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "ESTABELECIMENTO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "ESTABELECIMENTOERP", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "IDADQUIRENTE", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "ADQUIRENTE", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "IDMOVIMENTO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "MOVIMENTO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "DTMOVIMENTO", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "LOTE", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "LOTEUNICO", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "PARCELA", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "BANCO", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "AGENCIA", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "CONTA", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "SINAL", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "VLBRUTO", DataType = Type.GetType("System.Decimal"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "VLCOMISSAO", DataType = Type.GetType("System.Decimal"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "VLLIQUIDO", DataType = Type.GetType("System.Decimal"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "IDBANDEIRA", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "BANDEIRA", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "IDPRODUTO", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "PRODUTO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "DTVENDA", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "HRVENDA", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "AUTORIZACAO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "NSU", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "TID", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "PEDIDOADQ", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "CARTAO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "TERMINAL", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "PARCELAS", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "VDA_STATUS", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "VDA_CONC", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "DTVENCIMENTO", DataType = Type.GetType("System.Int32"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "CLIENTE_CODIGO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "CLIENTE_NOME", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "IDUNICOERP", DataType = Type.GetType("System.Int64"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "IDUNICONEGOCIO", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "SINALDIFERENCA", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "VLDIFERENCA", DataType = Type.GetType("System.Decimal"), AllowDBNull = true });
            dt.Columns.Add(new DataColumn { ColumnName = "MOTIVOANULA", DataType = Type.GetType("System.String") });
            dt.Columns.Add(new DataColumn { ColumnName = "IDMOVFINAN", DataType = Type.GetType("System.Int64"), AllowDBNull = true });

            // The positional pairing with the columns above depends on the order in which this
            // collection returns Registro's properties.
            var props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(Registro));
            // One array is reused for every record. Rows.Add copies the values into a new row, so
            // refilling the array for the next record leaves earlier rows unchanged, and three
            // records give three rows.
            var values = new object[props.Count];
            foreach (Registro registro in registros)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // A null reaching Rows.Add is stored as DBNull.
                    values[i] = props[i].GetValue(registro);
                }
                dt.Rows.Add(values);
            }
            return dt;
        }

        private static DataTable ConvertToTable(List<Registro> registros)
        {
            DataTable dt = new DataTable();

            // DataColumnCollection.Add with only a name creates a string column named after the
            // property. The column names follow Registro, but SqlBulkCopy ignores them because it
            // maps by position.
            var props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(Registro));
            for (int i = 0; i < props.Count; i++)
            {
                dt.Columns.Add(props[i].Name);
            }
            var values = new object[props.Count];
            foreach (Registro registro in registros)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = props[i].GetValue(registro);
                }
                dt.Rows.Add(values);
            }
            return dt;
        }
        #endregion
    }
}

/*
 * Stores and reads one timestamp per event type in EQUALS_EVENTOS_LOG, with a fresh connection for
 * each call. SelectEvento finds the row for a type, UpdateEvento changes its DATA_LOG, and Inserir
 * adds a new row.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Entity.Model;
using System.Data;
using System.Data.SqlClient;

namespace Beltaro.Erp.Equals.Domain.Repository
{
    public class EqualsEventosLogRepository : IEqualsEventosLogRepository
    {
        IConnectionFactory _connectionFactory;
        public EqualsEventosLogRepository(IConnectionFactory connectionFactory, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _connectionFactory = connectionFactory;
        }

        public async Task Inserir(EqualsEventosLog evento)
        {
            // ID is not supplied, so the table has to provide it; nothing here stops a second row
            // with the same TIPO.
            string command = @"  INSERT INTO EQUALS_EVENTOS_LOG (TIPO, DATA_LOG)
                                    VALUES (@Tipo, @DataLog)";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteAsync(command, evento);
        }

        public async Task<EqualsEventosLog> SelectEvento(string tipo)
        {
            // Tipo comes back trimmed. When several rows share the type, only the first is
            // returned, in no fixed order, and null is returned when none match.
            string command = @"  SELECT 
                                    ID AS Id,
                                    RTRIM(LTRIM(TIPO)) AS Tipo,
                                    DATA_LOG AS DataLog
                                FROM 
                                    dbo.EQUALS_EVENTOS_LOG 
                                WHERE 
                                    TIPO = @Tipo";
            
            using IDbConnection connection = _connectionFactory.Connection();
            return await connection.QueryFirstOrDefaultAsync<EqualsEventosLog>(command,new { tipo = tipo });
        }

        public async Task UpdateEvento(EqualsEventosLog evento)
        {
            // Both Id and Tipo must match, so the entity must carry the values of an existing row,
            // such as one read by SelectEvento; otherwise nothing is updated.
            string command = @"  UPDATE EQUALS_EVENTOS_LOG SET DATA_LOG = @DataLog
                                    WHERE ID = @Id AND TIPO = @Tipo";

            using IDbConnection connection = _connectionFactory.Connection();
            await connection.ExecuteAsync(command, evento);
        }
    }
}

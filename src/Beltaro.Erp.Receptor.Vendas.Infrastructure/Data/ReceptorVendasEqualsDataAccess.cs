/*
 * Builds a SELECT from every public property of ReceptorVendasEquals, maps each row back onto a
 * new instance by property name, and returns the whole ordered result as an in-memory IQueryable.
 */
using Beltaro.Erp.Receptor.Vendas.Entity;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Abstraction;
using Microsoft.Extensions.Configuration;
using System.Data.SqlClient;

namespace Beltaro.Erp.Receptor.Vendas.Infrastructure.Data;

/// <summary>
/// Reads CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD through the same connection string as DataAccess;
/// filtering and paging then run on the rows read.
/// </summary>
public class ReceptorVendasEqualsDataAccess : IReceptorVendasEquals
{
    private readonly string? stringConnection;

    public ReceptorVendasEqualsDataAccess(IConfiguration configuration_)
    {
        // The key is assembled from AppSettings:CURRENT_PROVIDER, so a provider value of SQL reads
        // the key ConectionStrings:SQL_DATABASE.
        stringConnection = configuration_.GetSection("ConectionStrings:" + configuration_.GetSection("AppSettings:CURRENT_PROVIDER").Value + "_DATABASE").Value;
    }

    public IQueryable<ReceptorVendasEquals> AsQueryable()
    {
        var props = typeof(ReceptorVendasEquals).GetProperties();
        var rows = new List<ReceptorVendasEquals>();
        using var connection = new SqlConnection(stringConnection);
        connection.Open();
        // Each property name must exist as a column of the table, because the list is sent as is;
        // the ORDER BY fixes the sequence that later paging sees.
        using var command = new SqlCommand("SELECT " + string.Join(", ", props.Select(p => p.Name)) +
            " FROM CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD ORDER BY ID_CONTROLE_RELATORIO, NSR", connection);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var row = new ReceptorVendasEquals();
            // NULL columns are skipped, so the property keeps its default; ChangeType targets the
            // underlying type, so an int? property receives an int.
            foreach (var p in props)
                if (reader[p.Name] is not DBNull)
                    p.SetValue(row, Convert.ChangeType(reader[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            rows.Add(row);
        }
        return rows.AsQueryable();
    }
}

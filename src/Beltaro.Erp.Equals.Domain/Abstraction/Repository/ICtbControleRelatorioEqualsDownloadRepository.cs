/*
 * Stores downloaded report Registro rows either through a temporary table or by bulk insert.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface ICtbControleRelatorioEqualsDownloadRepository
    {
        Task InsertManyTempTable(List<Registro> registros);
        Task BulkInsert(List<Registro> registros);
    }
}

/*
 * Reads, inserts and updates EQUALS_EVENTOS_LOG rows; ReportService keeps one row per event type.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface IEqualsEventosLogRepository
    {
        Task Inserir(EqualsEventosLog evento);
        Task<EqualsEventosLog> SelectEvento(string tipo);
        Task UpdateEvento(EqualsEventosLog evento);
    }
}

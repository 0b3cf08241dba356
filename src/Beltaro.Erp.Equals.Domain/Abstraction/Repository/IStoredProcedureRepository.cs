/*
 * LxGerarCartoesEquals generates card records for a filial and date range and returns a long;
 * LxConsultaCartoesEqualsJson reads them back one page at a time by header id.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface IStoredProcedureRepository
    {
        Task<List<ExtratorVendaEO>> LxConsultaCartoesEqualsJson(long idCabecalho, int pagina, int registros);
        Task<long> LxGerarCartoesEquals(string codFilial, DateTime dataInicial, DateTime dataFinal);
    }
}

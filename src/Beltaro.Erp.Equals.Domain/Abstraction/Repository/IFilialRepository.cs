/*
 * Lists the filiais due for extraction up to a date or within a range, and the filiais with
 * emissions in a range.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface IFilialRepository
    {
        Task<List<FilialEO>> ObterFilialExtracao(DateTime dataFinal);
        Task<List<FilialEO>> ObterFilialExtracaoPorData(DateTime dataInicial, DateTime dataFinal);
        Task<List<ExtratorEO>> ObterFilialEmissao(DateTime dataInicial, DateTime dataFinal);
    }
}

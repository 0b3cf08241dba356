/*
 * Builds a header's extraction for a filial and day and manages its JSON: creating it from
 * extracted sales, reading it back, deleting it, or generating it.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface ICabecalhoService
    {
        void CriarJSon(CabecalhoEO cabecalhoEO, List<ExtratorVendaEO> extratorVendasList);
        void DeletarJSon(CabecalhoEO cabecalhoEO);
        Task<List<ExtratorVendaEO>> ObterJSon(CabecalhoEO cabecalhoEO);
        Task<CabecalhoEO> GerarExtracao(string codFilial, DateTime data);
        Task<CabecalhoEO> GerarJSon(CabecalhoEO cabecalho);
    }
}

/*
 * Reads and updates the CabecalhoEO header rows. Single headers are fetched by filial and day or
 * by id, and pending or reversed headers are listed for a date range. Totals, the Equals reply and
 * the send date each have their own Alterar call. Each VerificaCampo method returns a yes or no
 * for one of those fields, and SelecionaIdPix returns a string for a sent card id.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface ICtbChequeCartaoEnviadoCabecalhoRepository
    {
        Task Alterar(CabecalhoEO cabecalhoEO);
        Task<CabecalhoEO> Obter(string codFilial, DateTime data);
        Task<List<CabecalhoEO>> ObterEstornado(DateTime dataInicial, DateTime dataFinal);
        Task<List<CabecalhoEO>> ObterPendente(DateTime dataInicial, DateTime dataFinal);
        Task<CabecalhoEO> ObterPorID(long idCabecalho);
        Task<bool> VerificaCampoQtdeTotal();
        Task<bool> VerificaCampoValorTotal();
        Task<bool> VerificaCampoRetornoEquals();
        Task<bool> VerificaCampoDataEnvio();
        Task AlterarQtdeTotal(long IdCabecalho, int QtdeTotal);
        Task AlterarValorTotal(long IdCabecalho, decimal ValorTotal);
        Task AlterarRetornoEquals(long IdCabecalho, string Retorno);
        Task AlterarDataEnvio(long IdCabecalho, DateTime DataEnvio);
        Task<string> SelecionaIdPix(long IdCartaoEnviado);
        Task<bool> VerificaCampoIdPix();
    }
}

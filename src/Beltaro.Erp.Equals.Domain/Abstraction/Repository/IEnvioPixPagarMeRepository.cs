/*
 * Supports sending Pix to Pagar-me. It lists pending QrBeltaro ids and loads a QrBeltaro's header,
 * consumer, items and payment. It records the outcome as sent, sent with error, send error or
 * structure error. LxGerarPixPagarme and ObterFilialEmissao drive generation per filial and date.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface IEnvioPixPagarMeRepository
    {
        Task AlterarEnviado(long idQrBeltaro, string code);
        Task AlterarEnviadoErro(long idQrBeltaro, string code, string erro);
        Task AlterarErroEnvio(long idQrBeltaro, string code, string erro);
        Task AlterarErroEstrutura(long idQrBeltaro, string erro);
        Task<bool> LxGerarPixPagarme(string codFilial, DateTime data);
        Task<List<ExtratorEO>> ObterFilialEmissao(DateTime dataInicial, DateTime dataFinal);
        Task<List<long>> ObterPendentesEnvio();
        Task<CtbQrBeltaroEnviado> ObterQrBeltaro(long idQrBeltaro);
        Task<CtbQrBeltaroEnviadoConsumidor> ObterQrBeltaroConsumidor(long idQrBeltaro);
        Task<List<CtbQrBeltaroEnviadoItens>> ObterQrBeltaroItens(long idQrBeltaro);
        Task<CtbQrBeltaroEnviadoPagamento> ObterQrBeltaroPagamento(long idQrBeltaro);
    }
}

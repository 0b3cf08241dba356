/*
 * Runs sales extraction on time or late, checks cash reversals, and records extractor and version
 * events.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface IExtratorVendasService
    {
        Task ExecutarExtracao();
        Task ExecutarExtracaoAtrasada();
        Task GravarEventoExtrator();
        Task GravarLogVersao();
        Task VerificarEstornoCaixa();
    }
}

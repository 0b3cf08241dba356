/*
 * Sends extractions to Equals, purges sent ones and records the send event.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface IEnvioEqualsService
    {
        Task ExpurgarExtracoesEfetuadas();
        Task EnviarExtracoesEquals();
        Task GravarEventoEnvio();
    }
}

/*
 * Extracts Pix data and sends it to Pagar-me in two separate calls.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface IEnvioPixPagarMeService
    {
        Task EnviarPix();
        Task ExtrairPix();
    }
}

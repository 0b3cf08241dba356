/*
 * Exposes Semaforo, a single call that takes a bool named inicio.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface IUtilService
    {
        void Semaforo(bool inicio);
    }
}

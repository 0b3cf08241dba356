/*
 * Requests, polls, downloads and purges Equals reports, and stamps when each of the three stages
 * last ran.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    public interface IReportService
    {
        Task GravarEventoCabecalho();
        Task GravarEventoStatus();
        Task GravarEventoDownload();
        Task CreateHeads();
        Task StatusUpdate();
        Task ExpurgarCabecalhos();
        Task Download();
    }
}

/*
 * Reads parameters as strings; ReportService parses the two report ids as longs.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface IParametroRepository
    {
        Task<string> GetDataIniEquals();
        Task<string> GetIdRelatorioFinanceiro();
        Task<string> GetIdRelatorioVendas();
    }
}

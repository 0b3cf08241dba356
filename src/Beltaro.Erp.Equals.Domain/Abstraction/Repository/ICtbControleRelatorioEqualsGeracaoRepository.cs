/*
 * Counts, per day, the headers generated, the headers extracted and the reports already requested;
 * lists candidate dates; and records each report request made to Equals.
 */
namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface ICtbControleRelatorioEqualsGeracaoRepository
    {
        Task<long> GetCabecalhos(DateTime data);
        Task<long> GetCabecalhosExtraidos(DateTime data);
        Task<List<DateTime>> GetDatas();
        Task<List<string>> GetDatasVendas();
        Task<long> GetRelatoriosGerados(DateTime data);
        Task InsertRelatorioGerado(DateTime data, long idGeracao, long idRelatorio, bool campoData, bool campoQtde);
    }
}

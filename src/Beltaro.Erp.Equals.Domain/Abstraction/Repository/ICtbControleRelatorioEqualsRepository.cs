/*
 * Reads and updates the Equals report control rows. Each read and status write has a Compativel
 * twin, which ReportService uses when VerificaCampoQtdeTentativas reports no attempt-count column.
 * LimpezaRelatorios purges by a day count and is called only when the creation-date column exists.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface ICtbControleRelatorioEqualsRepository
    {
        Task AlterarStatus(RelatorioEqualsEO relatorioEqualsEO);
        Task AlterarStatusCompativel(RelatorioEqualsEO relatorioEqualsEO);
        Task<List<RelatorioEqualsEO>> ObterParaDownload();
        Task<List<RelatorioEqualsEO>> ObterParaDownloadCompativel();
        Task<List<RelatorioEqualsEO>> ObterParaAtualizacaoStatus();
        Task<List<RelatorioEqualsEO>> ObterParaAtualizacaoStatusCompativel();
        Task ExcluirRelatorio(RelatorioEqualsEO relatorioEqualsEO);
        Task LimpezaRelatorios(int qtdeDias);
        Task<bool> VerificaCampoQtdeTentativas();
        Task<bool> VerificaCampoDataCriacao();
    }
}

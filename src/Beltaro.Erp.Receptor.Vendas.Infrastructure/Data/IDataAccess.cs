/*
 * Declares the asynchronous contract for reading, changing and deleting RelatorioEquals records
 * and their status, handling RetornoEquals download data and reading a report parameter as a
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Beltaro.Erp.Receptor.Vendas.Entity;

namespace Beltaro.Erp.Receptor.Vendas.Infrastructure.Data
{
    public interface IDataAccess
    {
        Task<RelatorioEquals> VerificarRelatorio(RelatorioEquals relatorioEquals_);
        Task<RelatorioEquals> GerarRelatorio(RelatorioEquals relatorioEquals_);
        Task<bool> AlterarRelatorio(RelatorioEquals relatorioEquals_);
        Task<RelatorioEquals> VerificarStatusRelatorio(long idGeracao);
        Task<bool> ExcluirRelatorio(long idGeracao);
        /// <summary>
        /// This overload takes no id and returns a list, unlike the id-based overload, which
        /// returns a single record.
        /// </summary>
        Task<List<RelatorioEquals>> VerificarStatusRelatorio();
        Task<bool> AlterarStatusRelatorio(RelatorioEquals relatorioEquals_);
        Task<bool> AlterarStatusRelatorioErro(RelatorioEquals relatorioEquals_);
        Task<List<RelatorioEquals>> VerificarStatusRelatorioDownload();
        Task<bool> GerarRelatorioDownload(RetornoEquals retornoEquals_);
        /// <summary>
        /// This is the only member that returns bool directly instead of a Task.
        /// </summary>
        bool GravarRelatorioDownload(RetornoEquals retornoEquals_);
        Task<bool> IncluiJobAcertoDownload(RelatorioEquals relatorioEquals_);
        Task<string> BuscaParametroRelatorioVenda();
    }
}

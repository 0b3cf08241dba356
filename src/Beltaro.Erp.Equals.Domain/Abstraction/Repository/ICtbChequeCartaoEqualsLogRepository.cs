/*
 * Writes CtbChequeCartaoEqualsLog rows for errors and versions, reads the version row back, and
 * purges old logs by a given count.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Repository
{
    public interface ICtbChequeCartaoEqualsLogRepository
    {
        Task ExpurgarLogsAntigos(int qtde);
        Task<CtbChequeCartaoEqualsLog> GetLogVersao();
        Task Inserir(CtbChequeCartaoEqualsLog log);
        Task InserirLogVersao(CtbChequeCartaoEqualsLog log);
    }
}

using Beltaro.Engine.Infrastructure.Abstraction;
using Beltaro.Erp.Receptor.Vendas.Entity;

namespace Beltaro.Erp.Receptor.Vendas.Infrastructure.Abstraction;

/// <summary>
/// The downloaded Equals rows (CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD) as a queryable source.
/// </summary>
public interface IReceptorVendasEquals : IQueryableSource<ReceptorVendasEquals>
{
}

/*
 * Exposes one authorized GraphQL query field that returns the injected data access as a queryable,
 * so HotChocolate can apply paging, projection and filtering to it.
 */
using Beltaro.Engine.Infrastructure.Abstraction;
using Beltaro.Erp.Receptor.Vendas.Entity;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Abstraction;
using HotChocolate;
using HotChocolate.Authorization;
using HotChocolate.Data;
using HotChocolate.Types;
using Microsoft.Extensions.Configuration;

namespace Beltaro.Erp.Receptor.Vendas.Api.GraphQl;

public class Query
{
    /// <summary>
    /// The order matters to HotChocolate: paging first, then projection, then filtering.
    /// </summary>
    [UseOffsetPaging]
    [UseProjection]
    [UseFiltering]
    [Authorize]
    public IQueryable<ReceptorVendasEquals> ReceptorVendasEquals([Service] IReceptorVendasEquals context)
        => context.AsQueryable();

}

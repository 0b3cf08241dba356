/*
 * Rewrites each GraphQL error's message to its exception's message, else its own message, else a
 * fixed text.
 */
using HotChocolate;

namespace Beltaro.Erp.Receptor.Vendas.Api;

public class GraphQLErrorFilter : IErrorFilter
{
    public IError OnError(IError error)
    {
        return error.WithMessage(error?.Exception?.Message ?? error?.Message ?? "Erro não determinado GraphQL");
    }
}

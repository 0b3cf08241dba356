// Stand-in for the maker's framework Beltaro.Engine: the GraphQL server (HotChocolate) registration, with
// [Authorize] checked by ASP.NET Core authorization against the authenticated user.
using HotChocolate.Execution.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Beltaro.Engine.AspNetCore.GraphQl;

public static class GraphQlExtensions
{
    public static IServiceCollection AddGraphQlServices(this IServiceCollection services, Action<IRequestExecutorBuilder> configure)
    {
        configure(services.AddGraphQLServer().AddAuthorization());
        return services;
    }
}

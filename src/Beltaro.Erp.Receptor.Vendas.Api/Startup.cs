/*
 * Registers GraphQL, fixed-token authentication, telemetry, CORS and data-access services, then
 * builds the request pipeline before handing over to the base startup. The GraphQL query reads
 * through the scoped IReceptorVendasEquals registration, and its errors pass through
 * GraphQLErrorFilter.
 */
using HotChocolate.AspNetCore.Authorization;
using HotChocolate.Data;
using HotChocolate.Types;
using Beltaro.Engine.AspNetCore;
using Beltaro.Engine.AspNetCore.Authentication;
using Beltaro.Engine.AspNetCore.Authentication.FixedToken;
using Beltaro.Engine.AspNetCore.GraphQl;
using Beltaro.Engine.AspNetCore.Middleware.Error;
using Beltaro.Engine.AspNetCore.Swagger;
using Beltaro.Erp.Receptor.Vendas.Api.GraphQl;
using Beltaro.Erp.Receptor.Vendas.Api.Controllers;
using Beltaro.Erp.RequestApi;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Data;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Beltaro.Erp.Receptor.Vendas.Api;

public class Startup : BeltaroStartupBase
{
    public Startup(IConfiguration configuration) : base(configuration)
    {
    }

    public override void Configure(IApplicationBuilder app, IWebHostEnvironment env, Asp.Versioning.ApiExplorer.IApiVersionDescriptionProvider provider)
    {
        app.UseSwaggerConfiguration(provider);

        // CORS accepts any origin and allows credentials. AllowAnyOrigin cannot be combined with
        // AllowCredentials, so an origin predicate that always returns true is used instead.
        app.UseCors(x => x.AllowAnyMethod()
               .AllowAnyHeader()
               .SetIsOriginAllowed(origin => true)
               .AllowCredentials());

        // Routing comes before authentication and authorization so that endpoint metadata is
        // available when they run.
        app.UseRouting();
        app.UseHttpsRedirection();
        app.UseAuthentication();
        app.UseAuthorization();
        app.AddLxExceptionMiddleware();
        // Base pipeline setup runs after these middlewares, so anything it adds comes later in the
        // pipeline.
        base.Configure(app, env, provider);
    }

    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddSwaggerConfiguration(options =>
        {
        });

        services
            .AddApplicationInsightsTelemetry()
            .AddOptions()
            .AddGraphQlServices(s =>
            {
                s
                    .AddAuthorizationCore()
                    .AddQueryType<Query>()
                    .ModifyRequestOptions(o => o.ExecutionTimeout = TimeSpan.FromMinutes(7));
            })
            .AddAuthenticationProvider(Configuration, provider =>
            {
                provider.AddFixedTokenProvider();
            })
            .AddErrorFilter<GraphQLErrorFilter>()
            .AddHttpContextAccessor()
            .AddCors()
            .AddControllers();

        // These are scoped, so each request gets its own instances. The query field resolves
        // IReceptorVendasEquals from this scope.
        services.AddScoped<IRequestData, RequestData>();
        services.AddScoped<IDataAccess, DataAccess>();
        services.AddScoped<Infrastructure.Abstraction.IReceptorVendasEquals, ReceptorVendasEqualsDataAccess>();
        base.ConfigureServices(services);
    }
}

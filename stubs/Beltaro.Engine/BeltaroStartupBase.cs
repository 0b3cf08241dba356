// Stand-in for the maker's framework Beltaro.Engine: the startup base class the API's Startup derives from.
using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Beltaro.Engine.AspNetCore;

public class BeltaroStartupBase
{
    public BeltaroStartupBase(IConfiguration configuration) => Configuration = configuration;

    public IConfiguration Configuration { get; }

    // API versioning (unversioned controllers are version 1.0, groups "v1", ...) and MVC controllers.
    public virtual void ConfigureServices(IServiceCollection services)
    {
        services.AddApiVersioning(o =>
        {
            o.DefaultApiVersion = new ApiVersion(1, 0);
            o.AssumeDefaultVersionWhenUnspecified = true;
            o.ReportApiVersions = true;
        })
        .AddMvc()
        .AddApiExplorer(o => o.GroupNameFormat = "'v'VVV");
        services.AddControllers();
    }

    // Maps the controllers and the GraphQL endpoint (/graphql).
    public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env, IApiVersionDescriptionProvider provider)
    {
        app.UseEndpoints(e =>
        {
            e.MapControllers();
            e.MapGraphQL();
        });
    }
}

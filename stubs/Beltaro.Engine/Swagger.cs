// Stand-in for the maker's framework Beltaro.Engine: Swagger (Swashbuckle), one document per API version.
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Beltaro.Engine.AspNetCore.Swagger;

public static class SwaggerExtensions
{
    public static IServiceCollection AddSwaggerConfiguration(this IServiceCollection services, Action<SwaggerGenOptions> setup)
    {
        services.AddSwaggerGen(setup);
        services.AddOptions<SwaggerGenOptions>().Configure<IApiVersionDescriptionProvider>((o, provider) =>
        {
            var title = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
            foreach (var d in provider.ApiVersionDescriptions)
                o.SwaggerDoc(d.GroupName, new OpenApiInfo { Title = title, Version = d.ApiVersion.ToString() });
        });
        return services;
    }

    public static IApplicationBuilder UseSwaggerConfiguration(this IApplicationBuilder app, IApiVersionDescriptionProvider provider)
    {
        app.UseSwagger();
        app.UseSwaggerUI(o =>
        {
            foreach (var d in provider.ApiVersionDescriptions)
                o.SwaggerEndpoint($"/swagger/{d.GroupName}/swagger.json", d.GroupName.ToUpperInvariant());
        });
        return app;
    }
}

/*
 * Starts the web host as a Windows service and hands service registration and pipeline setup to
 * Startup. ConfigureServices must run before Build, and Configure runs after it because it needs
 * the built service provider.
 */
using Beltaro.Erp.Receptor.Vendas.Api;
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Diagnostics;

internal class Program
{
    static async Task Main(string[] args)
    {
        // The content root is the executable's folder, so configuration loads from there whatever
        // the working directory is.
        var opts = new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
            ApplicationName = Process.GetCurrentProcess().ProcessName
        };

        var builder = WebApplication.CreateBuilder(opts);

        var startup = new Startup(builder.Configuration);
        startup.ConfigureServices(builder.Services);

        builder.Host.UseWindowsService();

        builder.Services.AddControllers();

        var app = builder.Build();
        var provider = app.Services.GetRequiredService<IApiVersionDescriptionProvider>();
        startup.Configure(app, app.Environment, provider);

        await app.RunAsync();
    }
}

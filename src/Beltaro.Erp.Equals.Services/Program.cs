/*
 * Sets up and runs the program as a hosted process that can run as a Windows service. Main builds
 * the host from CreateHostBuilder, turns on a global Dapper mapping rule, then runs the host until
 * shutdown. CreateHostBuilder registers an HTTP client factory, the domain services, repositories
 * and a file handler in the container, plus seven background workers that take those singletons by
 * injection.
 */
using Microsoft.Extensions.Hosting;
using System;
using Microsoft.Extensions.DependencyInjection;
using Beltaro.Erp.Equals.Workers;
using Beltaro.Erp.Equals.Domain.Service;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Domain.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.ConnectionFactory;
using Beltaro.Erp.Equals.Domain.ConnectionFactory;
using System.Threading.Tasks;
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Domain.Handler;
using Beltaro.Erp.Equals.Domain;

namespace Beltaro.Erp.Equals.Services;

public static class Program
{
    public async static Task Main(string[] args)
    {
        var host = CreateHostBuilder(args).Build();

        // Lets Dapper map underscored column names such as a column named data_venda onto a
        // property named DataVenda, for every query in the process. It is set before RunAsync so
        // it is in place before any worker starts querying. Because it is set in Main and not in
        // CreateHostBuilder, a host built from CreateHostBuilder alone runs without it.
        DefaultTypeMap.MatchNamesWithUnderscores = true;
        // Starts every registered hosted service and waits until the host is told to stop, such as
        // by a service stop or Ctrl+C.
        await host.RunAsync();

    }

    /// <summary>
    /// The host with every registration of the program, also built by the tests.
    /// </summary>
    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        // UseWindowsService only applies Windows service lifetime and logging when the process is
        // actually started as a Windows service; run from a console, the host behaves as a normal
        // console host.
        return Host.CreateDefaultBuilder(args)
            .UseWindowsService(options =>
            {
                options.ServiceName = "Beltaro ERP Equals Services";
            })
            .ConfigureServices(services =>
            {
                // Registers IHttpClientFactory so the services can get HttpClient instances from
                // the container.
                services.AddHttpClient();

                // Every service, repository and handler is a singleton, shared by all seven workers,
                // which run at the same time, so none of them may keep per-call state in fields.
                services.AddSingleton<IUtilService, UtilService>();
                services.AddSingleton<ICabecalhoService, CabecalhoService>();
                services.AddSingleton<IConnectionFactory, SqlServerConnectionFactory>();
                services.AddSingleton<IExtratorVendasService, ExtratorVendasService>();
                services.AddSingleton<IEnvioEqualsService, EnvioEqualsService>();
                services.AddSingleton<IRestDataService, RestDataService>();
                services.AddSingleton<IReportService, ReportService>();
                services.AddSingleton<IEnvioPixPagarMeService, EnvioPixPagarMeService>();

                services.AddSingleton<ICtbChequeCartaoEnviadoCabecalhoRepository, CtbChequeCartaoEnviadoCabecalhoRepository>();
                services.AddSingleton<ICtbChequeCartaoEqualsLogRepository, CtbChequeCartaoEqualsLogRepository>();
                services.AddSingleton<IEqualsEventosLogRepository, EqualsEventosLogRepository>();
                services.AddSingleton<IFilialRepository, FilialRepository>();
                services.AddSingleton<IStoredProcedureRepository, StoredProcedureRepository>();
                services.AddSingleton<ICtbControleRelatorioEqualsRepository, CtbControleRelatorioEqualsRepository>();
                services.AddSingleton<ICtbControleRelatorioEqualsDownloadRepository, CtbControleRelatorioEqualsDownloadRepository>();
                services.AddSingleton<ICtbControleRelatorioEqualsGeracaoRepository, CtbControleRelatorioEqualsGeracaoRepository>();
                services.AddSingleton<IParametroRepository, ParametroRepository>();
                services.AddSingleton<IEnvioPixPagarMeRepository, EnvioPixPagarMeRepository>();

                services.AddSingleton<IFileHandler, FileHandler>();

                // The host starts these workers in the order they are registered and stops them in
                // reverse order.
                services.AddHostedService<ExtratorVendasWorker>();
                services.AddHostedService<EnvioEqualsWorker>();
                services.AddHostedService<ReportHeadWorker>();
                services.AddHostedService<ReportDownloadWorker>();
                services.AddHostedService<ReportStatusWorker>();
                services.AddHostedService<ExtratorPixPagarMeWorker>();
                services.AddHostedService<EnvioPixPagarMeWorker>();

            });
    }

}

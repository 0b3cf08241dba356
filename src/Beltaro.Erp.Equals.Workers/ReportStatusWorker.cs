/*
 * Repeats a pass of three IReportService calls, GravarEventoStatus, StatusUpdate and
 * ExpurgarCabecalhos, in that order, then pauses for the configured seconds. The loop runs only
 * when AppSettings:ExecutaExtracaoEquals is true, and both settings are read once when the
 * instance is built.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class ReportStatusWorker : BackgroundService
    {
        private readonly ILogger<ReportStatusWorker> _logger;
        private readonly IReportService _reportService;

        private readonly double _interval;
        private readonly bool executaEquals;

        public ReportStatusWorker(ILogger<ReportStatusWorker> logger, IConfiguration configuration, IReportService reportService)
        {
            _logger = logger;
            _reportService = reportService;
            _interval = configuration.GetValue<double?>("AppSettings:SegundosIntervalo") ?? 30;
            executaEquals = configuration.GetValue<bool?>("AppSettings:ExecutaExtracaoEquals") ?? false;
        }

        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            if (executaEquals)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        _logger.LogInformation("Verificando status do relatório: {Time}", DateTimeOffset.Now);
                        await _reportService.GravarEventoStatus();
                        await _reportService.StatusUpdate();
                        // Runs after StatusUpdate in the same try, so any exception from the
                        // earlier two calls leaves this one out for the pass.
                        await _reportService.ExpurgarCabecalhos();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "{Error}", ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    // Because the pause follows the pass, the gap between pass starts is the pass
                    // time plus the interval; a 5 s pass with a 30 s interval starts passes 35 s
                    // apart.
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

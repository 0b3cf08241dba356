/*
 * Repeats a pass that calls GravarEventoDownload and then Download on IReportService, waiting the
 * configured seconds between passes. It is switched on by AppSettings:ExecutaExtracaoEquals, the
 * same flag that gates the header and status report loops, which use the same IReportService
 * interface.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class ReportDownloadWorker : BackgroundService
    {
        private readonly ILogger<ReportDownloadWorker> _logger;
        private readonly IReportService _reportService;

        private readonly double _interval;
        private readonly bool executaEquals;

        public ReportDownloadWorker(ILogger<ReportDownloadWorker> logger, IConfiguration configuration, IReportService reportService)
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
                        // Only the start of each pass is logged; a pass that succeeds leaves no
                        // closing entry, and one that fails leaves an error entry with the
                        // exception message.
                        _logger.LogInformation("Verificando download do relatório: {Time}", DateTimeOffset.Now);
                        await _reportService.GravarEventoDownload();
                        // Download is reached only when GravarEventoDownload returns without
                        // throwing.
                        await _reportService.Download();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Erro: {Error}", ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

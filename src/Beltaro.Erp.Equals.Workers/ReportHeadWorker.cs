/*
 * Repeats a pass that calls GravarEventoCabecalho and then CreateHeads on IReportService, logging
 * a start entry, and pauses the configured seconds (30 by default) after each pass. The loop runs
 * only when AppSettings:ExecutaExtracaoEquals is true; otherwise ExecuteAsync returns at once.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class ReportHeadWorker : BackgroundService
    {
        private readonly ILogger<ReportHeadWorker> _logger;
        private readonly IReportService _reportService;

        private readonly double _interval;
        private readonly bool executaEquals;

        public ReportHeadWorker(ILogger<ReportHeadWorker> logger, IConfiguration configuration, IReportService reportService)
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
                        _logger.LogInformation("Geração dos relatórios: {Time}", DateTimeOffset.Now);
                        await _reportService.GravarEventoCabecalho();
                        // Skipped for the pass whenever GravarEventoCabecalho throws; the catch
                        // below logs the message and the next pass tries both calls again.
                        await _reportService.CreateHeads();
                    }
                    catch (Exception ex)
                    {
                        // The error entry holds only the message text, with no timestamp argument;
                        // the exception object itself is also passed as the first argument.
                        _logger.LogError(ex, "{Error}", ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

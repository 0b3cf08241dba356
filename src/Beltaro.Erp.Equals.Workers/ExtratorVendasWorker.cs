/*
 * Records a version row once, then loops: each pass calls Semaforo(true) on IUtilService, runs
 * four IExtratorVendasService steps in order (GravarEventoExtrator, VerificarEstornoCaixa,
 * ExecutarExtracao, ExecutarExtracaoAtrasada), calls Semaforo(false) and waits the configured
 * seconds. Semaforo(false) sits in a finally block, so it runs whether the steps finish or throw.
 * Both the version row and the loop are gated by AppSettings:ExecutaExtracaoEquals, read once at
 * construction.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class ExtratorVendasWorker : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IUtilService _utilService;
        private readonly IExtratorVendasService _extratorVendasService;

        private readonly double _interval;
        private readonly bool executaEquals;

        public ExtratorVendasWorker(IConfiguration configuration, ILogger<ExtratorVendasWorker> logger, IUtilService utilService, IExtratorVendasService extratorVendasService)
        {
            _logger = logger;
            _utilService = utilService;
            _extratorVendasService = extratorVendasService;
            _interval = configuration.GetValue<double?>("AppSettings:SegundosIntervalo") ?? 30;
            executaEquals = configuration.GetValue<bool?>("AppSettings:ExecutaExtracaoEquals") ?? false;
        }

        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            if (executaEquals)
            {
                // The version row is recorded once per start, before the first cycle.
                try
                {
                    await _extratorVendasService.GravarLogVersao();
                }
                catch (Exception ex)
                {
                    // A failure here is only logged; the loop still starts, and the version row is
                    // not tried again until ExecuteAsync runs anew.
                    _logger.LogError(ex, "Falha ao gravar o log da versão: {Error}", ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                }
                while (!stoppingToken.IsCancellationRequested)
                {
                    // Called outside the try, so an exception from Semaforo(true) is not caught
                    // and ends ExecuteAsync; once it returns, the finally below is sure to reach
                    // Semaforo(false).
                    _utilService.Semaforo(true);
                    try
                    {
                        _logger.LogInformation("Iniciando extração laço principal: {Time}", DateTime.Now);
                        await _extratorVendasService.GravarEventoExtrator();
                        // The steps share one try, so an exception in any of them skips the later
                        // ones for this pass; a failing VerificarEstornoCaixa, for example, means
                        // neither extraction runs until the next pass.
                        await _extratorVendasService.VerificarEstornoCaixa();
                        await _extratorVendasService.ExecutarExtracao();
                        await _extratorVendasService.ExecutarExtracaoAtrasada();
                        _logger.LogInformation("Finalizando extração laço principal: {Time}", DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Finalizando extração laço principal: {Time}\n\r Erro: {Error}", DateTime.Now, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    finally
                    {
                        _utilService.Semaforo(false);
                    }
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

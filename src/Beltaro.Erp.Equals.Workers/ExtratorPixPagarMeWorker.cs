/*
 * Repeats a pass that calls IEnvioPixPagarMeService.ExtrairPix, logging before and after, then
 * pauses for the configured seconds. It reads the same AppSettings:ExecutaPixPagarme flag and the
 * same interval key as the loop that calls EnviarPix, so one setting switches both loops on or off
 * together.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class ExtratorPixPagarMeWorker : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IEnvioPixPagarMeService _envioPixPagarMeService;

        private readonly double _interval;
        private readonly bool executaPixPagarme;

        public ExtratorPixPagarMeWorker(IConfiguration configuration, ILogger<ExtratorPixPagarMeWorker> logger, IEnvioPixPagarMeService envioPixPagarMeService)
        {
            _logger = logger;
            _envioPixPagarMeService = envioPixPagarMeService;
            _interval = configuration.GetValue<double?>("AppSettings:SegundosIntervalo") ?? 30;
            executaPixPagarme = configuration.GetValue<bool?>("AppSettings:ExecutaPixPagarme") ?? false;
        }

        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            if (executaPixPagarme)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // An exception from ExtrairPix skips the closing log line and is caught
                        // below, so a failed pass still leads to the wait and a new attempt.
                        _logger.LogInformation("Iniciando extração ao Pagar-me laço principal: {Time}", DateTime.Now);
                        await _envioPixPagarMeService.ExtrairPix();
                        _logger.LogInformation("Finalizando Envio ao Equals: {Time}", DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Finalizando Envio ao Pagar-me: {Time}\n\r Erro: {Error}", DateTime.Now, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    // The wait runs outside the try, so an exception from it, including
                    // cancellation of the stopping token, is not caught here and ends
                    // ExecuteAsync.
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

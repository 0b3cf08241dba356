/*
 * Repeats a pass that calls IEnvioPixPagarMeService.EnviarPix and logs its start and end, then
 * waits the configured number of seconds before the next pass. The AppSettings:ExecutaPixPagarme
 * flag gates the whole loop and is read once in the constructor, as is the interval.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class EnvioPixPagarMeWorker : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IEnvioPixPagarMeService _envioPixPagarMeService;

        private readonly double _interval;
        private readonly bool executaPixPagarme;

        public EnvioPixPagarMeWorker(IConfiguration configuration, ILogger<EnvioPixPagarMeWorker> logger, IEnvioPixPagarMeService envioPixPagarMeService)
        {
            _logger = logger;
            _envioPixPagarMeService = envioPixPagarMeService;
            _interval = configuration.GetValue<double?>("AppSettings:SegundosIntervalo") ?? 30;
            executaPixPagarme = configuration.GetValue<bool?>("AppSettings:ExecutaPixPagarme") ?? false;
        }

        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // With the flag false or absent, ExecuteAsync returns at once and this service does
            // nothing for the rest of the host's life.
            if (executaPixPagarme)
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        _logger.LogInformation("Iniciando envio ao Pagar-me laço principal: {Time}", DateTime.Now);
                        await _envioPixPagarMeService.EnviarPix();
                        _logger.LogInformation("Finalizando Envio ao Pagar-me: {Time}", DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Finalizando Envio ao Pagar-me: {Time}\n\r Erro: {Error}", DateTime.Now, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    // Cancellation during this wait ends the loop by throwing out of ExecuteAsync;
                    // cancellation during EnviarPix, which takes no token, lets that call finish
                    // first.
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

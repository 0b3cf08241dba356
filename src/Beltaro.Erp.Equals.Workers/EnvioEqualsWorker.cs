/*
 * Repeats a pass that calls GravarEventoEnvio, ExpurgarExtracoesEfetuadas and
 * EnviarExtracoesEquals on IEnvioEqualsService in that order, then waits before the next pass.
 * Both settings are read once in the constructor, so a change only applies to a new instance. When
 * AppSettings:ExecutaExtracaoEquals is false or absent, nothing runs.
 */
namespace Beltaro.Erp.Equals.Workers
{
    using Beltaro.Erp.Equals.Domain.Abstraction.Service;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class EnvioEqualsWorker : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly IEnvioEqualsService _envioEqualsService;

        /// <summary>
        /// Seconds to wait after a pass ends, 30 when the key is absent; with the default, a 10 s
        /// pass starts the next one about 40 s after the last began.
        /// </summary>
        private readonly double _interval;
        private readonly bool executaEquals;

        public EnvioEqualsWorker(IConfiguration configuration, ILogger<EnvioEqualsWorker> logger, IEnvioEqualsService envioEqualsService)
        {
            _logger = logger;
            _envioEqualsService = envioEqualsService;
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
                        _logger.LogInformation("Iniciando envio ao Equals laço principal: {Time}", DateTime.Now);
                        // Any exception here skips the rest of the pass; the catch logs it and the
                        // loop goes on to the wait and another try.
                        await _envioEqualsService.GravarEventoEnvio();
                        await _envioEqualsService.ExpurgarExtracoesEfetuadas();
                        await _envioEqualsService.EnviarExtracoesEquals();
                        _logger.LogInformation("Finalizando Envio ao Equals: {Time}", DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Finalizando Envio ao Equals: {Time}\n\r Erro: {Error}", DateTime.Now, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    }
                    await Task.Delay(TimeSpan.FromSeconds(_interval), stoppingToken);
                }
            }
        }
    }
}

/*
 * Runs the Equals report cycle in three passes. CreateHeads requests reports and records each
 * generation id. StatusUpdate reads those reports' status and page count. Download fetches every
 * page into the download table. All three work on the same control rows, and StatusUpdate and
 * Download first check whether the attempt-count column exists to choose between the full and the
 * Compativel repository calls. Failures are caught per day or per report, logged and written to
 * the error log, so one bad report does not stop the rest. The GravarEvento methods stamp when
 * each pass last ran.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Enum;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text.Json;

namespace Beltaro.Erp.Equals.Domain.Service
{
    /// <summary>
    /// Asks Equals for the reconciliation reports of the days already sent, follows their status
    /// and downloads the finished ones into CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD. Equals answers
    /// {"id"} to a request, {"status", "quantidadePaginas"} to a status read and {"registro": [...]}
    /// to a page download.
    /// </summary>
    public class ReportService : IReportService
    {
        private readonly ILogger<ReportService> _logger;
        private readonly ICtbControleRelatorioEqualsRepository _ctbControleRelatorioEqualsRepository;
        private readonly ICtbControleRelatorioEqualsDownloadRepository _ctbControleRelatorioEqualsDownloadRepository;
        private readonly ICtbControleRelatorioEqualsGeracaoRepository _ctbControleRelatorioEqualsGeracaoRepository;
        private readonly ICtbChequeCartaoEqualsLogRepository _ctbChequeCartaoEqualsLogRepository;
        private readonly IParametroRepository _parametroRepository;
        private readonly IEqualsEventosLogRepository _equalsEventosLog;
        /// <summary>
        /// Carries every Equals call; the shown RestDataService throws on a non-success status, and
        /// the catch blocks below turn that into ERRO or a log row.
        /// </summary>
        private readonly IRestDataService _restDataService;

        /// <summary>
        /// Caps attempts per report: with 3, a report still processing when its count reaches 3
        /// becomes ERRO, and Download skips any report at 3 or more.
        /// </summary>
        private readonly int _tentativasEnvioRelatorio;
        /// <summary>
        /// Day count handed to LimpezaRelatorios by ExpurgarCabecalhos.
        /// </summary>
        private readonly int _diasExpurgoCabecalho;
        /// <summary>
        /// How many past days CreateHeads scans; with 30, it covers today minus 30 up to yesterday,
        /// which is 30 days.
        /// </summary>
        private readonly int _diasGeracaoCabecalho;
        /// <summary>
        /// The one local hour, 0 to 23, in which CreateHeads does any work.
        /// </summary>
        private readonly int _horaGeracaoCabecalho;
        /// <summary>
        /// Endpoint bases: the status URL appends /IdGeracao, and the download URL also appends
        /// ?pagina=N.
        /// </summary>
        private readonly string _endPointSolicitarRelatorio;
        private readonly string _endPointStatusRelatorio;
        private readonly string _endPointDownloadRelatorio;

        public ReportService(IConfiguration configuration,
                             ILogger<ReportService> logger,
                             ICtbControleRelatorioEqualsRepository ctbControleRelatorioEqualsRepository,
                             ICtbControleRelatorioEqualsDownloadRepository ctbControleRelatorioEqualsDownloadRepository,
                             ICtbControleRelatorioEqualsGeracaoRepository ctbControleRelatorioEqualsGeracaoRepository,
                             ICtbChequeCartaoEqualsLogRepository ctbChequeCartaoEqualsLogRepository,
                             IParametroRepository parametroRepository,
                             IEqualsEventosLogRepository equalsEventosLog,
                             IRestDataService restDataService)
        {
            _logger = logger;
            _ctbControleRelatorioEqualsRepository = ctbControleRelatorioEqualsRepository;
            _ctbControleRelatorioEqualsDownloadRepository = ctbControleRelatorioEqualsDownloadRepository;
            _ctbControleRelatorioEqualsGeracaoRepository = ctbControleRelatorioEqualsGeracaoRepository;
            _ctbChequeCartaoEqualsLogRepository = ctbChequeCartaoEqualsLogRepository;
            _parametroRepository = parametroRepository;
            _equalsEventosLog = equalsEventosLog;
            _restDataService = restDataService;

            // Defaults are the values the installer stores when the Equals integration is off.
            _tentativasEnvioRelatorio = configuration.GetValue<int?>("AppSettings:TentativasEnvioRelatorio") ?? 3;
            _diasExpurgoCabecalho = configuration.GetValue<int?>("AppSettings:DiasExpurgoCabecalho") ?? 10;
            _diasGeracaoCabecalho = configuration.GetValue<int?>("AppSettings:DiasGeracaoCabecalho") ?? 30;
            _horaGeracaoCabecalho = configuration.GetValue<int?>("AppSettings:HoraGeracaoCabecalho") ?? 6;
            _endPointSolicitarRelatorio = configuration.GetValue<string>("AppSettings:EndPointSolicitarRelatorio") ?? "";
            _endPointStatusRelatorio = configuration.GetValue<string>("AppSettings:EndPointStatusRelatorio") ?? "";
            _endPointDownloadRelatorio = configuration.GetValue<string>("AppSettings:EndPointDownloadRelatorio") ?? "";
        }

        /// <summary>
        /// Each pass has its own event type, so the three last-run stamps are kept apart.
        /// </summary>
        public Task GravarEventoCabecalho() => GravarEvento("Geração Relatório");

        public Task GravarEventoStatus() => GravarEvento("Status Relatório");

        public Task GravarEventoDownload() => GravarEvento("Download Relatório");

        /// <summary>
        /// At the configured hour, requests one report per configured report id for each day of the
        /// window whose headers were all generated and sent and that has no report yet.
        /// </summary>
        public async Task CreateHeads()
        {
            // Only the hour is compared, so any call within that hour proceeds; a day already
            // requested is skipped by the GetRelatoriosGerados check below.
            if (DateTime.Now.Hour != _horaGeracaoCabecalho)
                return;

            _logger.LogInformation("Iniciando a geração dos relatórios: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));

            // The sales and financial ids arrive as strings. Unparsable or duplicate values are
            // dropped, so if both hold 12, one request per day is made, and if neither parses,
            // nothing is requested.
            var idsRelatorio = new List<long>();
            foreach (var parametro in new[] { await _parametroRepository.GetIdRelatorioVendas(), await _parametroRepository.GetIdRelatorioFinanceiro() })
            {
                if (long.TryParse(parametro, out var idRelatorio) && !idsRelatorio.Contains(idRelatorio))
                    idsRelatorio.Add(idRelatorio);
            }

            // Both flags are read once per run and handed to every InsertRelatorioGerado call.
            var campoData = await _ctbControleRelatorioEqualsRepository.VerificaCampoDataCriacao();
            var campoQtde = await _ctbControleRelatorioEqualsRepository.VerificaCampoQtdeTentativas();

            // Steps one whole day at a time; the strict < leaves today out.
            for (var data = DateTime.Now.Date.AddDays(-_diasGeracaoCabecalho); data < DateTime.Now.Date; data = data.AddDays(1))
            {
                try
                {
                    var cabecalhos = await _ctbControleRelatorioEqualsGeracaoRepository.GetCabecalhos(data);
                    // A day qualifies only if it has at least one header, all of its headers were
                    // extracted, and no report was requested for it yet. For example, 5 headers
                    // with 4 extracted waits for a later run.
                    if (cabecalhos == 0
                        || cabecalhos != await _ctbControleRelatorioEqualsGeracaoRepository.GetCabecalhosExtraidos(data)
                        || await _ctbControleRelatorioEqualsGeracaoRepository.GetRelatoriosGerados(data) > 0)
                        continue;

                    // InvariantCulture keeps '/' as the separator whatever the server culture,
                    // giving for example 05/03/2024.
                    var dataEquals = data.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    foreach (var idRelatorio in idsRelatorio)
                    {
                        // The property names become the JSON keys; start and end are the same day
                        // and the establishment filter is an empty array.
                        var body = JsonSerializer.Serialize(new
                        {
                            idMovFinanCfg = idRelatorio,
                            dataMovimentacaoInicial = dataEquals,
                            dataMovimentacaoFinal = dataEquals,
                            filtroEstabelecimentos = Array.Empty<string>()
                        });
                        var retorno = await _restDataService.Post(_endPointSolicitarRelatorio, body);
                        // A non-JSON reply or a missing "id" throws and sends the rest of this day
                        // to the catch.
                        var idGeracao = JsonDocument.Parse(retorno).RootElement.GetProperty("id").GetInt64();

                        await _ctbControleRelatorioEqualsGeracaoRepository.InsertRelatorioGerado(data, idGeracao, idRelatorio, campoData, campoQtde);
                        _logger.LogInformation("Relatório {IdRelatorio} do dia {Data} solicitado ao Equals: {IdGeracao}", idRelatorio, dataEquals, idGeracao);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per day, so later days in the window still run.
                    await GravarErro(null, $"Falha ao solicitar o relatório do dia {data:dd/MM/yyyy} ao Equals.", ex);
                }
            }
        }

        /// <summary>
        /// Reads each pending report's status and page count from Equals. Every read counts as an
        /// attempt; a report still unfinished after TentativasEnvioRelatorio attempts ends in ERRO.
        /// Without QUANTIDADE_TENTATIVAS the attempts are not kept, so it is never given up.
        /// </summary>
        public async Task StatusUpdate()
        {
            // One flag chooses both the query and the update, so reads and writes use the same set
            // of columns.
            var campoQtde = await _ctbControleRelatorioEqualsRepository.VerificaCampoQtdeTentativas();
            var relatorios = campoQtde
                ? await _ctbControleRelatorioEqualsRepository.ObterParaAtualizacaoStatus()
                : await _ctbControleRelatorioEqualsRepository.ObterParaAtualizacaoStatusCompativel();

            foreach (var relatorio in relatorios)
            {
                // Counted before the call, so a failed read is also an attempt.
                relatorio.QuantidadeTentativas++;
                try
                {
                    var retorno = JsonDocument.Parse(await _restDataService.Get($"{_endPointStatusRelatorio}/{relatorio.IdGeracao}")).RootElement;
                    // The numeric status is cast straight to StatusGeracao; a number with no enum
                    // member passes through unchanged.
                    relatorio.StatusGeracao = (StatusGeracao)retorno.GetProperty("status").GetInt32();
                    relatorio.QuantidadePaginas = retorno.GetProperty("quantidadePaginas").GetInt32();
                    // Clears an earlier error note once a read succeeds.
                    relatorio.Obs = null;
                }
                catch (Exception ex)
                {
                    // On failure the status and page count keep their previous values; only the
                    // note changes.
                    relatorio.Obs = Cortar(ex.Message);
                    await GravarErro(relatorio.IdControleRelatorio, $"Falha ao consultar o status do relatório {relatorio.IdGeracao} no Equals.", ex);
                }

                // Gives up only when attempts are stored. (StatusGeracao)0 covers a status still
                // at zero, for example a report never read successfully. With 3 allowed, the third
                // unfinished read marks it ERRO.
                if (campoQtde && relatorio.QuantidadeTentativas >= _tentativasEnvioRelatorio
                    && relatorio.StatusGeracao is StatusGeracao.AGUARDANDO_PROCESSAMENTO or StatusGeracao.EM_PROCESSAMENTO or (StatusGeracao)0)
                {
                    relatorio.StatusGeracao = StatusGeracao.ERRO;
                    // Puts the attempt count before any earlier error note and trims the result to
                    // 250 characters.
                    relatorio.Obs = Cortar($"Relatório não concluído pelo Equals após {relatorio.QuantidadeTentativas} tentativas. {relatorio.Obs}");
                }

                // Saved on every pass, whether the read succeeded or not, so the attempt count
                // persists.
                await AlterarStatus(relatorio, campoQtde);
            }
        }

        public async Task ExpurgarCabecalhos()
        {
            // Purging needs the creation-date column; without it nothing is removed.
            if (await _ctbControleRelatorioEqualsRepository.VerificaCampoDataCriacao())
                await _ctbControleRelatorioEqualsRepository.LimpezaRelatorios(_diasExpurgoCabecalho);
        }

        /// <summary>
        /// Downloads every page of each finished report, tags the rows with the report's control id
        /// and stores them; a failure leaves the report in ERRO and counts the attempt.
        /// </summary>
        public async Task Download()
        {
            var campoQtde = await _ctbControleRelatorioEqualsRepository.VerificaCampoQtdeTentativas();
            var relatorios = campoQtde
                ? await _ctbControleRelatorioEqualsRepository.ObterParaDownload()
                : await _ctbControleRelatorioEqualsRepository.ObterParaDownloadCompativel();

            // Reports given up after their attempts stay in ERRO.
            foreach (var relatorio in relatorios.Where(r => !campoQtde || r.QuantidadeTentativas < _tentativasEnvioRelatorio))
            {
                try
                {
                    var registros = new List<Registro>();
                    // Pages run from 1 to QuantidadePaginas. A report with 0 pages makes no
                    // request and is still marked DOWNLOAD_CONCLUIDO with no rows.
                    for (var pagina = 1; pagina <= relatorio.QuantidadePaginas; pagina++)
                    {
                        var retorno = await _restDataService.Get($"{_endPointDownloadRelatorio}/{relatorio.IdGeracao}?pagina={pagina}");
                        // A null result or a null Registro list adds nothing instead of failing.
                        registros.AddRange(JsonSerializer.Deserialize<Registros>(retorno)?.Registro ?? []);
                    }

                    // Every row carries its report's control id, so stored rows trace back to that
                    // report.
                    registros.ForEach(registro => registro.ID_CONTROLE_RELATORIO = relatorio.IdControleRelatorio);
                    // An empty report writes nothing to the temporary table.
                    if (registros.Count > 0)
                        await _ctbControleRelatorioEqualsDownloadRepository.InsertManyTempTable(registros);

                    // Set only after every page was fetched and the insert returned.
                    relatorio.StatusGeracao = StatusGeracao.DOWNLOAD_CONCLUIDO;
                    relatorio.Obs = null;
                    _logger.LogInformation("Relatório {IdGeracao} baixado: {Registros} registros", relatorio.IdGeracao, registros.Count);
                }
                catch (Exception ex)
                {
                    // A failure on any page drops all rows gathered for this report. Attempts rise
                    // here on failure only, whereas StatusUpdate counts before every call.
                    relatorio.StatusGeracao = StatusGeracao.ERRO;
                    relatorio.Obs = Cortar(ex.Message);
                    relatorio.QuantidadeTentativas++;
                    await GravarErro(relatorio.IdControleRelatorio, $"Falha ao baixar o relatório {relatorio.IdGeracao} do Equals.", ex);
                }

                await AlterarStatus(relatorio, campoQtde);
            }
        }

        /// <summary>
        /// Chooses the full update when the attempt-count column exists, otherwise the Compativel
        /// one.
        /// </summary>
        private async Task AlterarStatus(RelatorioEqualsEO relatorio, bool campoQtde)
        {
            if (campoQtde)
                await _ctbControleRelatorioEqualsRepository.AlterarStatus(relatorio);
            else
                await _ctbControleRelatorioEqualsRepository.AlterarStatusCompativel(relatorio);
        }

        /// <summary>
        /// Keeps one EQUALS_EVENTOS_LOG row per type, as the extraction and send events do.
        /// </summary>
        private async Task GravarEvento(string tipo)
        {
            try
            {
                // Updates DataLog on an existing row with a positive Id; otherwise inserts a new
                // row with Id 0.
                var evento = await _equalsEventosLog.SelectEvento(tipo);
                if (evento != null && evento.Id > 0)
                {
                    evento.DataLog = DateTime.Now;
                    await _equalsEventosLog.UpdateEvento(evento);
                }
                else
                {
                    await _equalsEventosLog.Inserir(new EqualsEventosLog() { Id = 0, Tipo = tipo, DataLog = DateTime.Now });
                }
            }
            catch (Exception ex)
            {
                // A failure to record the stamp is logged and not rethrown.
                await GravarErro(null, $"Falha ao gravar a data do Evento de {tipo}.", ex);
            }
        }

        private async Task GravarErro(long? idControleRelatorio, string mensagem, Exception ex)
        {
            // The log row is tied only to the report control id, when one is given, and not to any
            // filial, header or card.
            _logger.LogError(ex, "{Mensagem} Erro: {Error}", mensagem, ex.Message);
            await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
            {
                IdCartaoLog = 0,
                CodFilial = null,
                DataLog = DateTime.Now,
                Erro = $"{mensagem}\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                IdCabecalho = null,
                IdCartao = null,
                IdControleRelatorio = idControleRelatorio
            });
        }

        /// <summary>
        /// Keeps at most 250 characters; a 300-character message keeps its first 250.
        /// </summary>
        private static string Cortar(string texto) => texto.Length <= 250 ? texto : texto.Substring(0, 250);
    }
}

/*
 * Sends sales extracted per branch and date to the Equals API and archives the files once they are
 * sent. The files are JSON documents named as a branch code and a date joined by an underscore,
 * and they sit in a configured output folder. EnviarExtracoesEquals walks the recent files, loads
 * the stored header for each one, and hands unsent headers to EnviarEquals. EnviarEquals maps the
 * sales, posts them in pages through GetVendasListByRange, and marks the header as extracted only
 * when every page was posted. ExpurgarExtracoesEfetuadas takes the older files whose header
 * carries that mark and moves them to an archive folder, then deletes archived files that are old
 * enough. Most failures are written to the log repository instead of being rethrown, and
 * GravarEventoEnvio keeps a single timestamp row for the send event.
 */
using Dapper;
using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Beltaro.Erp.Equals.Domain.Service
{
	public partial class EnvioEqualsService : IEnvioEqualsService
    {

        #region Injections
        /// <summary>
        /// Kept after construction because EnviarEquals reads AppSettings:EndPointVendas and
        /// ExpurgarExtracoesEfetuadas reads AppSettings:PastaExpurgo on every call rather than
        /// once.
        /// </summary>
        private IConfiguration _configuration;
        private readonly ILogger<EnvioEqualsService> _logger;
        private readonly ICtbChequeCartaoEnviadoCabecalhoRepository _ctbChequeCartaoEnviadoCabecalhoRepository;
        private readonly ICtbChequeCartaoEqualsLogRepository _ctbChequeCartaoEqualsLogRepository;
        private readonly IEqualsEventosLogRepository _equalsEventosLog;
        private readonly ICabecalhoService _cabecalhoService;
        private readonly IRestDataService _restDataService;
        private readonly IFileHandler _fileHandler;
        #endregion

        /// <summary>
        /// Root folder scanned recursively for *.json extraction files by both the send and the
        /// purge passes.
        /// </summary>
        private readonly string _folder;
        /// <summary>
        /// Age limit in days for files. The send pass takes files written inside this window and
        /// the purge pass takes the ones outside it.
        /// </summary>
        private readonly double _diasMaximosIntegracao;
        /// <summary>
        /// Number of sales per POST request. It is the page size used by EnviarEquals and
        /// GetVendasListByRange.
        /// </summary>
        private readonly int _transacoesRequestEquals;
        /// <summary>
        /// Pause in milliseconds after each posted page and after each header sent.
        /// </summary>
        private readonly int _milisegundosThread;
        /// <summary>
        /// Passed to ExpurgarLogsAntigos as the number of days of log rows to keep.
        /// </summary>
        private readonly int _qtdeExpurgoLogs;

        /// <summary>
        /// Every setting is read once here and falls back to a default when its key is missing. The
        /// defaults are an empty folder, 90 days, 100 sales per request, 2000 ms and 60 days. The
        /// key names must match the configuration exactly as written.
        /// </summary>
        public EnvioEqualsService(IConfiguration configuration,
                                      ILogger<EnvioEqualsService> logger,
                                      ICtbChequeCartaoEnviadoCabecalhoRepository ctbChequeCartaoEnviadoCabecalhoRepository,
                                      ICtbChequeCartaoEqualsLogRepository ctbChequeCartaoEqualsLogRepository,
                                      IEqualsEventosLogRepository equalsEventosLog,
                                      ICabecalhoService cabecalhoService,
                                      IRestDataService restDataService,
                                      IFileHandler fileHandler)
        {
            _configuration = configuration;
            _logger = logger;
            _ctbChequeCartaoEnviadoCabecalhoRepository = ctbChequeCartaoEnviadoCabecalhoRepository;
            _ctbChequeCartaoEqualsLogRepository = ctbChequeCartaoEqualsLogRepository;
            _equalsEventosLog = equalsEventosLog;
            _cabecalhoService = cabecalhoService;
            _restDataService = restDataService;
            _fileHandler = fileHandler;

            _folder = _configuration.GetValue<string>("AppSettings:PastaSaida") ?? "";
            _diasMaximosIntegracao = _configuration.GetValue<double?>("AppSettings:DiasMaximosIntegracao") ?? 90;
            _transacoesRequestEquals = _configuration.GetValue<int?>("AppSettings:TransacoesRequestEquals") ?? 100;
            _milisegundosThread = _configuration.GetValue<int?>("AppSettings:MilisengundosEspera") ?? 2000;
            _qtdeExpurgoLogs = _configuration.GetValue<int?>("AppSettings:DiasExpurgoLog") ?? 60;
        }

        /// <summary>
        /// Runs in three stages. It first purges old log rows inside a nightly time window, then
        /// moves sent files past the integration window to the archive folder, and finally deletes
        /// archived files older than the window plus 30 days. A failure in the first stage is
        /// logged and does not stop the other two.
        /// </summary>
        public async Task ExpurgarExtracoesEfetuadas()
        {
            _logger.LogInformation("Iniciando o Expurgo das Extrações Efetuadas: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));

            try
            {
                var now = DateTime.Now;
                // Chama ExpurgarLogsAntigos somente entre 00:30 e 00:35
                if (now.Hour == 0 && now.Minute >= 30 && now.Minute <= 35)
                {
                    // Only a call whose clock falls inside that six-minute window purges logs. How
                    // often the host calls this method therefore decides whether the purge happens
                    // on a given night.
                    await _ctbChequeCartaoEqualsLogRepository.ExpurgarLogsAntigos(_qtdeExpurgoLogs);
                }
            }
            catch (Exception ex)
            {
                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    Erro = $"Falha ao expurgar os logs antigos da aplicação.\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                    IdCabecalho = null,
                    IdCartao = null,
                    IdControleRelatorio = null,
                    DataLog = DateTime.Now
                });

            }
            try
            {
                // Archive root. The destination subfolders are built under it from the branch code
                // and a year and month.
                var folderAnteriores = _configuration.GetValue<string>("AppSettings:PastaExpurgo") ?? "";
                var files = _fileHandler.GetFiles(_folder, "*.json", SearchOption.AllDirectories);
                if (files.Count > 0)
                {
                    // The Exists filter runs lazily as the loop advances, so a file removed after
                    // the listing is skipped rather than failing GetFileInfo.
                    foreach (var file in files.Where(file => _fileHandler.Exists(file)))
                    {
                        var _file = _fileHandler.GetFileInfo(file);
                        // This is the name produced for an empty branch code with the date of
                        // DateTime.MinValue. Such a file is deleted without looking up any header.
                        if (_file.Name == "_0001-01-01.json")
                        {
                            _fileHandler.Delete(file);
                            continue;
                        }
                        else
                        {
                            var validate = DateTime.Now.AddDays(_diasMaximosIntegracao * -1d);
                            // A file is kept here when its last write is on or after today minus
                            // the window. With 90 days, a file written 10 days ago is skipped and
                            // one written 91 days ago goes on. The send pass uses the opposite
                            // test, so at any moment a file belongs to exactly one of the two
                            // passes.
                            if (_file.LastWriteTime.Date >= validate.Date) continue;

                            var infosArquivo = _file.Name.Split('_');
                            // A branch code that itself contains an underscore yields more than
                            // two parts, and that file is silently ignored.
                            if (infosArquivo.Length == 2)
                            {
                                // Convert.ToDateTime parses with the current culture. A name it
                                // cannot parse throws into the outermost catch, which ends the
                                // whole pass, including the archive cleanup below.
                                var dataInicial = Convert.ToDateTime(infosArquivo[1].Replace(".json", ""));

                                var cabecalhoEO = new CabecalhoEO()
                                {
                                    CodFilial = infosArquivo[0],
                                    DataInicial = dataInicial,
                                    DataFinal = dataInicial,
                                };

                                // The stored header replaces the local object, so DataFinal below
                                // is the stored value and not the date from the file name.
                                cabecalhoEO = await _ctbChequeCartaoEnviadoCabecalhoRepository.Obter(cabecalhoEO.CodFilial, cabecalhoEO.DataInicial);

                                if (cabecalhoEO.ExtraidoEquals)
                                {
                                    try
                                    {
                                        // EnviarEquals sets DataFinal to the send time, so the
                                        // yyyyMM subfolder reflects the month the header was sent
                                        // rather than the date in the file name.
                                        var destFolder = folderAnteriores + "\\" + cabecalhoEO.CodFilial + "\\" + cabecalhoEO.DataFinal.ToString("yyyyMM");
                                        //move somente os arquivos extraídos
                                        _fileHandler.Move(file, $"{destFolder}\\{_file.Name}");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed move is logged against this header and the loop
                                        // continues with the next file.
                                        await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                                        {
                                            IdCartaoLog = 0,
                                            CodFilial = cabecalhoEO.CodFilial,
                                            Erro = $"Falha ao expurgar arquivo de cabeçalho.\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                                            IdCabecalho = cabecalhoEO.IdCabecalho,
                                            IdCartao = null,
                                            IdControleRelatorio = null,
                                            DataLog = DateTime.Now
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                try
                {
                    // Archived files use a 30-day longer limit. With the default 90 days, an
                    // archived file is deleted once its last write is more than 120 days old.
                    var filesAnteriores = _fileHandler.GetFiles(folderAnteriores, "*.json", SearchOption.AllDirectories);
                    if (filesAnteriores.Count > 0)
                    {
                        foreach (var fileExpurgo in filesAnteriores.Where(fileExpurgo => _fileHandler.Exists(fileExpurgo)))
                        {
                            var _fileInfo = _fileHandler.GetFileInfo(fileExpurgo);
                            var validate = DateTime.Now.AddDays((_diasMaximosIntegracao + 30) * -1d);
                            if (_fileInfo.LastWriteTime.Date < validate.Date)
                            {
                                _fileHandler.Delete(fileExpurgo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This stage has its own catch, so its failure is logged and the closing
                    // information log below is still written.
                    await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                    {
                        IdCartaoLog = 0,
                        CodFilial = null,
                        Erro = $"Falha ao expurgar arquivo da pasta anteriores.\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                        IdCabecalho = null,
                        IdCartao = null,
                        IdControleRelatorio = null,
                        DataLog = DateTime.Now
                    });
                }

                _logger.LogInformation("Finalizando o Expurgo das Extrações Efetuadas: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
            }
            catch (Exception exception)
            {
                // Reached when listing the output folder, parsing a name or loading a header
                // throws. The remaining files of this run are not processed.
                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    Erro = $"Falha ao expugar as extrações anteriores.\n\r Erro: {exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia"}",
                    IdCabecalho = null,
                    IdCartao = null,
                    IdControleRelatorio = null,
                    DataLog = DateTime.Now
                });

                _logger.LogError(exception, "Finalizando o Expurgo das Extrações Efetuadas: {Time}\n\r Erro: {Error}", DateTime.Now.ToString("dd/MM/yyyy"), exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia");
            }
        }

        /// <summary>
        /// Processes every file inside the integration window whose header is not yet marked as
        /// extracted, one header at a time, and waits the configured delay after each header.
        /// </summary>
        public async Task EnviarExtracoesEquals()
        {
            _logger.LogInformation("Iniciando o Envio das Extrações Efetuadas: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));

            try
            {
                var files = _fileHandler.GetFiles(_folder, "*.json", SearchOption.AllDirectories);
                if (files.Count > 0)
                {
                    foreach (var file in files.Where(file => _fileHandler.Exists(file)))
                    {
                        var _file = _fileHandler.GetFileInfo(file);
                        if (_file.Name == "_0001-01-01.json")
                        {
                            _fileHandler.Delete(file);
                            continue;
                        }
                        else
                        {
                            var validate = DateTime.Now.AddDays(_diasMaximosIntegracao * -1d);
                            // Complementary to the purge test. Files older than the window are
                            // left for ExpurgarExtracoesEfetuadas.
                            if (_file.LastWriteTime.Date < validate.Date) continue;

                            var infosArquivo = _file.Name.Split('_');
                            if (infosArquivo.Length == 2)
                            {
                                // Both dates take the same parsed file date, and Obter below looks
                                // the header up by branch and that date. A parse failure here also
                                // ends the whole pass in the outer catch.
                                var cabecalhoEO = new CabecalhoEO()
                                {
                                    CodFilial = infosArquivo[0],
                                    DataInicial = Convert.ToDateTime(infosArquivo[1].Replace(".json", "")),
                                    DataFinal = Convert.ToDateTime(infosArquivo[1].Replace(".json", "")),
                                };

                                cabecalhoEO = await _ctbChequeCartaoEnviadoCabecalhoRepository.Obter(cabecalhoEO.CodFilial, cabecalhoEO.DataInicial);

                                // A header is sent until EnviarEquals marks it as sent, which it
                                // does not do while a page fails. EnviarEquals catches its own
                                // errors, so this catch only sees logging or delay failures.
                                if (cabecalhoEO.ExtraidoEquals == false)
                                {
                                    try
                                    {
                                        // The returned text is a status message. It is only
                                        // logged, and success or failure is decided by what
                                        // EnviarEquals wrote to the header.
                                        var returned = await EnviarEquals(cabecalhoEO);
                                        _logger.LogInformation("Extrações enviadas: {Time}, retorno da Equals: {Returned}", DateTime.Now.ToString("dd/MM/yyyy"), returned);
                                        await Task.Delay(_milisegundosThread);
                                    }
                                    catch (Exception ex)
                                    {
                                        await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                                        {
                                            IdCartaoLog = 0,
                                            CodFilial = cabecalhoEO.CodFilial,
                                            Erro = $"Falha ao enviar o arquivo de cabeçalho ao Equals.\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                                            IdCabecalho = cabecalhoEO.IdCabecalho,
                                            IdCartao = null,
                                            IdControleRelatorio = null,
                                            DataLog = DateTime.Now
                                        });
                                    }
                                }
                            }
                        }
                    }
                }

                _logger.LogInformation("Finalizando o Envio das Extrações Efetuadas: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
            }
            catch (Exception exception)
            {
                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    Erro = $"Falha ao enviar as Extrações ao Equals.\n\r Erro: {exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia"}",
                    IdCabecalho = null,
                    IdCartao = null,
                    IdControleRelatorio = null,
                    DataLog = DateTime.Now
                });

                _logger.LogError(exception, "Finalizando o Envio das Extrações Efetuadas: {Time}\n\r Erro: {Error}", DateTime.Now.ToString("dd/MM/yyyy"), exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia");
            }
        }

        /// <summary>
        /// Returns a status message instead of throwing. It loads the header's sales, converts each
        /// one into a Vendas record, posts them in pages and updates the optional header columns
        /// after every successful page. The header is marked as extracted only after all pages
        /// succeed, so a header with zero sales is marked without any POST.
        /// </summary>
        private async Task<string> EnviarEquals(CabecalhoEO cabecalho)
        {
            // Le o endpoint de venda do appSettings.json
            var endPoint = _configuration.GetValue<string>("AppSettings:EndPointVendas") ?? "";

            try
            {
                //Verifica se os campos existem na tabela
                var campoRetorno = await _ctbChequeCartaoEnviadoCabecalhoRepository.VerificaCampoRetornoEquals();
                var campoData = await _ctbChequeCartaoEnviadoCabecalhoRepository.VerificaCampoDataEnvio();
                var campoValor = await _ctbChequeCartaoEnviadoCabecalhoRepository.VerificaCampoValorTotal();
                var campoQtde = await _ctbChequeCartaoEnviadoCabecalhoRepository.VerificaCampoQtdeTotal();
                // Each flag gates one later write or lookup, so the sending still works against a
                // database that lacks the matching column. The check is repeated for every header
                // sent.
                var campoIdPix = await _ctbChequeCartaoEnviadoCabecalhoRepository.VerificaCampoIdPix();

                //Configuração para aceitar caracteres especiais 
                var settings = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

                // These are the sales belonging to this header. Each one is converted on its own
                // below, so one bad record does not stop the rest.
                var extratorVendaEOs = await _cabecalhoService.ObterJSon(cabecalho);

                var vendasList = new List<Vendas>();
                decimal totalVendas = 0;
                var qtdeVendas = 0;
                // The running totals span all pages, so each page writes the cumulative value.
                // With 250 sales at 100 per page, the quantity stored after pages one, two and
                // three is 100, 200 and 250.
                var paginaFalhou = false;

                foreach (var vendaEO in extratorVendaEOs)
                {
                    try
                    {
                        // Splitting on every non-digit character and joining the pieces keeps only
                        // the digits, so "12-34 5" becomes "12345". A null NSU throws here and
                        // that sale is skipped by the catch below.
                        var nsu = string.Join("", NsuRegex().Split(vendaEO.NSU));
                        if (string.IsNullOrWhiteSpace(nsu))
                        {
                            // An NSU with no digits at all is replaced by ten zeros, so the field
                            // is never empty.
                            nsu = "0000000000";
                        }

                        var autorizacao = vendaEO.Autorizacao.Trim();
                        if (string.IsNullOrWhiteSpace(autorizacao))
                        {
                            autorizacao = "00000";
                        }

                        // The length test uses the raw NSU before non-digits were stripped. An
                        // "XX" payment type with more than 20 characters there becomes "PI".
                        var formaPagamento = vendaEO.IDFormaDePagamento == "XX" && vendaEO.NSU.Length > 20 ? "PI" : vendaEO.IDFormaDePagamento;

                        // Data must be at least eight characters in the year, month and day order.
                        // It is rewritten with dashes, so a shorter value throws and the sale is
                        // skipped. An acquirer of "0" becomes 99, and any other value that is not
                        // numeric throws.
                        var venda = new Vendas()
                        {
                            IdEstabelecimentoErp = vendaEO.IDEstabelecimentoERP,
                            Data = vendaEO.Data.Substring(0, 4) + "-" + vendaEO.Data.Substring(4, 2) + "-" + vendaEO.Data.Substring(6, 2),
                            NumeroUnicoErp = vendaEO.NumeroUnicoERP.TrimEnd(),
                            Localizador = vendaEO.NumeroUnicoNegocioLocalizado.TrimEnd(),
                            IdTransacao = vendaEO.IDTransacao.TrimEnd(),
                            Autorizacao = autorizacao.Length <= 10 ? autorizacao : autorizacao.Substring(0, 10), //Garantir para caber
                            Nsu = nsu.Length <= 20 ? nsu : nsu.Substring(0, 20),//Garantir para caber
                            Parcelas = vendaEO.Parcelas,
                            IdAdquirente = (vendaEO.IDAdquirente.TrimEnd()) == "0" ? 99 : Convert.ToInt32(vendaEO.IDAdquirente),
                            IdBandeira = Convert.ToInt32(vendaEO.IDBandeira),
                            IdFormaPagamento = formaPagamento,
                            IdMeioCaptura = 9, //Meio de captura ECOMMERCE
                            Valor = vendaEO.Valor,
                        };

                        // For "PI", the order number is the id stored for this sale when that
                        // column exists and holds a value, and otherwise the authorization code.
                        // NumeroUnicoErp must be numeric for that lookup, or the sale is skipped.
                        if (venda.IdFormaPagamento == "PI")
                        {
                            if (campoIdPix)
                            {
                                var idPix = await _ctbChequeCartaoEnviadoCabecalhoRepository.SelecionaIdPix(Convert.ToInt64(venda.NumeroUnicoErp));
                                if (!string.IsNullOrWhiteSpace(idPix))
                                {
                                    venda.NumeroPedido = idPix;
                                }
                                else
                                {
                                    // The authorization text used here is the trimmed full value,
                                    // which can be up to 128 characters, while the Autorizacao
                                    // field above was cut to 10.
                                    venda.NumeroPedido = autorizacao.Length <= 128 ? autorizacao : autorizacao.Substring(0, 128);//Garantir para caber
                                }
                            }
                            else
                            {
                                venda.NumeroPedido = autorizacao.Length <= 128 ? autorizacao : autorizacao.Substring(0, 128);//Garantir para caber
                            }
                        }
                        else
                        {
                            venda.NumeroPedido = null;
                        }

                        vendasList.Add(venda);
                    }
                    catch (Exception ex)
                    {
                        // The sale is left out of every page and is not retried on its own.
                        // IdCartao is null when NumeroUnicoERP is not numeric.
                        await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                        {
                            IdCartaoLog = 0,
                            CodFilial = cabecalho.CodFilial,
                            Erro = $"Falha ao extrair o cartão para enviar ao Equals.\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                            IdCabecalho = cabecalho.IdCabecalho,
                            IdCartao = long.TryParse(vendaEO.NumeroUnicoERP, out var idCartao) ? idCartao : null,
                            IdControleRelatorio = null,
                            DataLog = DateTime.Now
                        });
                    }
                }

                //Calcula o número de páginas
                var paginas = Math.Ceiling(Convert.ToDecimal(vendasList.Count) / Convert.ToDecimal(_transacoesRequestEquals));

                // The page count rounds up, so 250 sales at 100 per page give ceiling(2.5) = 3
                // pages. A page size of zero throws a divide-by-zero here, and the outer catch
                // reports it.
                for (var pag = 1; pag <= paginas; pag++)
                {
                    try
                    {
                        var vendasRange = GetVendasListByRange(vendasList, pag);

                        string postJson = JsonSerializer.Serialize(vendasRange, settings);
                        // Any exception from serializing or posting is caught for this page only,
                        // and the loop goes on with the next page.
                        string returned = await _restDataService.Post(endPoint, postJson);

                        // The totals grow only after the POST returned, so a failed page adds
                        // nothing to the value and quantity written to the header.
                        totalVendas += vendasRange.Sum(s => s.Valor);
                        qtdeVendas += vendasRange.Count();

                        // Each successful page overwrites the stored response, so the column ends
                        // up holding the last successful page's response, cut to 250 characters.
                        if (campoRetorno && !string.IsNullOrEmpty(returned))
                        {
                            //Grava o Json de retorno do Equals
                            if (returned.Length <= 250)
                            {
                                await _ctbChequeCartaoEnviadoCabecalhoRepository.AlterarRetornoEquals(cabecalho.IdCabecalho, returned);
                            }
                            else
                            {
                                await _ctbChequeCartaoEnviadoCabecalhoRepository.AlterarRetornoEquals(cabecalho.IdCabecalho, returned.Substring(0, 250));
                            }
                        }

                        if (campoData)
                        {
                            //Atualização da Data do Envio
                            await _ctbChequeCartaoEnviadoCabecalhoRepository.AlterarDataEnvio(cabecalho.IdCabecalho, DateTime.Now);
                        }

                        //Atualiza o valor total das vendas enviadas ao Equals
                        if (campoValor)
                        {
                            await _ctbChequeCartaoEnviadoCabecalhoRepository.AlterarValorTotal(cabecalho.IdCabecalho, totalVendas);
                        }

                        //Atualiza a quantidade total das vendas enviadas ao Equals
                        if (campoQtde)
                        {
                            await _ctbChequeCartaoEnviadoCabecalhoRepository.AlterarQtdeTotal(cabecalho.IdCabecalho, qtdeVendas);
                        }
                        // The delay also runs after the last page, before control returns to the
                        // caller, which then waits again.
                        await Task.Delay(_milisegundosThread);
                    }
                    catch (Exception ex)
                    {
                        // Later pages are still attempted after a failure. Because the totals are
                        // local, a later resend counts again from zero and rewrites them.
                        paginaFalhou = true;
                        await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                        {
                            IdCartaoLog = 0,
                            CodFilial = cabecalho.CodFilial,
                            Erro = $"Falha ao enviar as vendas ao Equals. Por favor verifique o Token. \n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}",
                            IdCabecalho = cabecalho.IdCabecalho,
                            IdCartao = null,
                            IdControleRelatorio = null,
                            DataLog = DateTime.Now
                        });
                    }
                }

                // A page that was not posted leaves the header unsent, so the next run sends it
                // again.
                if (paginaFalhou)
                {
                    // Returning here skips Alterar, so ExtraidoEquals stays false and the whole
                    // header, including pages that were already posted, is sent again on the next
                    // run.
                    return "Falha ao enviar as vendas ao Equals: o cabeçalho será enviado novamente.";
                }

                #region Alterações nos Registros
                // This point is reached even when some sales failed and were skipped. Once
                // ExtraidoEquals is true, EnviarExtracoesEquals skips this header and
                // ExpurgarExtracoesEfetuadas moves its file to the archive folder.
                cabecalho.Valido = true;                //Marca o cabeçalho como válido
                cabecalho.GeradoExtract = true;        //Marca o cabeçalho como True para Gerado Extract
                cabecalho.GeradoJSon = true;           //Marca como gerado o arquivo para não ser Gerado o Json novamente
                cabecalho.ExtraidoEquals = true;        //Marca o cabeçalho como extraido na API da Equals

                // Together with ExtraidoEquals, this value is what the purge pass later uses for
                // the archive subfolder month.
                cabecalho.DataFinal = DateTime.Now;     //Completado com a data atual
                await _ctbChequeCartaoEnviadoCabecalhoRepository.Alterar(cabecalho);
                #endregion

                // The count comes from the stored header, not from qtdeVendas, so it can differ
                // from the number of sales actually posted.
                return $"Foram incluídas {cabecalho.QtdeChequeCartao} vendas na base da Equals.";
            }
            catch (Exception exception)
            {
                // Reached when the column checks, ObterJSon or Alterar throw. The header stays
                // unmarked, so it is picked up again on the next run.
                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    Erro = $"Falha ao enviar as vendas ao Equals.\n\r Erro: {exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia"}",
                    IdCabecalho = null,
                    IdCartao = null,
                    IdControleRelatorio = null,
                    DataLog = DateTime.Now
                });

                return $"Falha ao enviar as vendas ao Equals: Mensagem: {exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia"}";
            }
        }

        private List<Vendas> GetVendasListByRange(List<Vendas> vendas, int pagina)
        {
            // Pages are 1-based. With 100 per page and 250 sales, page 1 starts at 0 and takes
            // 100, and page 3 starts at 200 and takes 50. The second GetRange argument is a count,
            // not an end index.
            var inicio = (pagina * _transacoesRequestEquals) - _transacoesRequestEquals;
            // Only the last page can be short. It takes Count minus the start, which is 50 for
            // page 3 of 250. Callers only pass pages from 1 to the page count, which keeps the
            // start below Count.
            var quantidade = inicio + _transacoesRequestEquals > vendas.Count ? vendas.Count - inicio : _transacoesRequestEquals;
            return vendas.GetRange(inicio, quantidade);
        }


        /// <summary>
        /// The regex source generator builds this pattern at compile time, which is why the class
        /// is partial. It matches any single character that is not a digit.
        /// </summary>
        [GeneratedRegex("[^\\d]")]
        private static partial Regex NsuRegex();

        /// <summary>
        /// Keeps a single "Envio Equals" row holding the time of the latest send run. It updates
        /// the row when one with a positive Id exists and inserts it otherwise.
        /// </summary>
        public async Task GravarEventoEnvio()
        {
            try
            {
                // The timestamp is taken before the lookup, so the stored time is when this call
                // started.
                var dataEvento = DateTime.Now;
                var eventoObtido = await _equalsEventosLog.SelectEvento("Envio Equals");

                if (eventoObtido is not null && eventoObtido.Id > 0)
                {
                    eventoObtido.DataLog = dataEvento;
                    await _equalsEventosLog.UpdateEvento(eventoObtido);
                    return;
                }
                else
                {
                    var eventoModel = new EqualsEventosLog()
                    {
                        Id = 0,
                        Tipo = "Envio Equals",
                        DataLog = dataEvento
                    };
                    await _equalsEventosLog.Inserir(eventoModel);
                }
            }

            catch (Exception exception)
            {
                // A failure here is only logged, so a missing event timestamp never interrupts the
                // send flow.
                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    Erro = $"Falha ao gravar a data do Evento de Envio de Vendas. \n\r Erro: {exception?.Message ?? exception?.InnerException?.ToString() ?? "Exception vazia"}",
                    IdCabecalho = null,
                    IdCartao = null,
                    IdControleRelatorio = null,
                    DataLog = DateTime.Now
                });
            }
        }
    }
}

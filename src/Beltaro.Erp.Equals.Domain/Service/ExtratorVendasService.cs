/*
 * Runs sales extraction for pairs of branch code and date, and resets headers that were reversed.
 * Every pair goes through Extracao, which asks the header service to build the extraction and then
 * its JSON. If either step fails, Extracao saves the header as not generated and rethrows.
 * ExecutarExtracao handles today only. ExecutarExtracaoAtrasada covers a window that ends
 * yesterday: it first retries pending headers and then handles branches that have emissions in the
 * window. Failures are written through ctbChequeCartaoEqualsLogRepository.Inserir and the logger,
 * and are not rethrown to the caller. The one exception is GravarLogVersao, which has no
 * try/catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Service
{
	/// <summary>
	/// Holds no per-run state besides the injected dependencies and the day window read once in the
	/// constructor.
	/// </summary>
	public class ExtratorVendasService : IExtratorVendasService
	{
		private ILogger<ExtratorVendasService> logger;
		private ICabecalhoService cabecalhoService;
		private ICtbChequeCartaoEnviadoCabecalhoRepository ctbChequeCartaoEnviadoCabecalhoRepository;
		private ICtbChequeCartaoEqualsLogRepository ctbChequeCartaoEqualsLogRepository;
		private IEqualsEventosLogRepository equalsEventosLog;
		private IFilialRepository filialRepository;
		private IParametroRepository parametroRepository;
		/// <summary>
		/// Sets how many days back the late extraction and the reversal check look. For example,
		/// with 10 the window starts ten days before today's date.
		/// </summary>
		private readonly double _diasMaximosIntegracao;
		public ExtratorVendasService(
				IConfiguration configuration,
				ILogger<ExtratorVendasService> logger,
				ICabecalhoService cabecalhoService,
				ICtbChequeCartaoEnviadoCabecalhoRepository ctbChequeCartaoEnviadoCabecalhoRepository,
				ICtbChequeCartaoEqualsLogRepository ctbChequeCartaoEqualsLogRepository,
				IEqualsEventosLogRepository equalsEventosLog,
				IFilialRepository filialRepository,
				IParametroRepository parametroRepository)
		{
			this.logger = logger;
			this.cabecalhoService = cabecalhoService;
			this.ctbChequeCartaoEnviadoCabecalhoRepository = ctbChequeCartaoEnviadoCabecalhoRepository;
			this.ctbChequeCartaoEqualsLogRepository = ctbChequeCartaoEqualsLogRepository;
			this.equalsEventosLog = equalsEventosLog;
			this.filialRepository = filialRepository;
			this.parametroRepository = parametroRepository;
			// GetValue returns null when the key is absent, so a missing setting falls back to 10
			// days.
			this._diasMaximosIntegracao = configuration.GetValue<double?>("AppSettings:DiasMaximosIntegracao") ?? 10;
		}
		public async Task ExecutarExtracao()
		{
			try
			{
				logger.LogInformation("Iniciando Executar Extração: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
				// Both bounds are today's date, so the date loop below runs exactly once for each
				// branch.
				var dataInicial = DateTime.Now.Date;
				var dataFinal = DateTime.Now.Date;
				// The branches to process come from the repository for this date range. A null or
				// empty result skips straight to the closing log message.
				var empresas = await filialRepository.ObterFilialExtracaoPorData(dataInicial, dataFinal);
				if (empresas != null && empresas.Count > 0)
				{
					var listaCodFilial = empresas.Select(i => i.CodFilial);
					foreach (var codFilial in listaCodFilial)
					{
						DateTime data = dataInicial;
						while (data <= dataFinal)
						{
							// A failure for one branch and date is logged with the branch code,
							// and the loop then moves on to the next branch.
							try
							{
								await Extracao(codFilial, data);
							}
							catch (Exception ex)
							{
								await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
								{
									IdCartaoLog = 0,
									CodFilial = codFilial,
									DataLog = DateTime.Now,
									Erro = "Falha ao executar a extração de vendas da Filial: " + codFilial + ".\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
									IdCabecalho = null,
									IdCartao = null,
									IdControleRelatorio = null
								});
								logger.LogError(ex, "Erro na extração Filial ({Filial}), Data ({Date})\n\r Erro: {Error}", codFilial, data, (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
							}
							// Advancing the date ends the loop after one pass, because dataInicial
							// equals dataFinal.
							data = data.AddDays(1);
						}
					}
				}
				logger.LogInformation("Finalizando Executar Extração Diária: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
			}
			catch (Exception ex)
			{
				// Catches failures outside the per-branch loop, such as the branch lookup itself,
				// so no branch code is recorded.
				await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
				{
					IdCartaoLog = 0,
					CodFilial = null,
					DataLog = DateTime.Now,
					Erro = "Falha ao executar a extração de vendas. \n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
					IdCabecalho = null,
					IdCartao = null,
					IdControleRelatorio = null
				});
				logger.LogError(ex, "Finalizando Executar Extração Diária: {Time}\n\r Erro: {Error}", DateTime.Now.ToString("dd/MM/yyyy"), (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
			}
		}
		public async Task ExecutarExtracaoAtrasada()
		{
			try
			{
				logger.LogInformation("Iniciando Executar Extração Atrasada: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
				// The window runs from _diasMaximosIntegracao days ago through yesterday. For
				// example, with 10 days it covers today minus 10 up to today minus 1, and today is
				// left to ExecutarExtracao.
				var dataInicial = DateTime.Now.Date.AddDays(_diasMaximosIntegracao * -1);
				var dataFinal = DateTime.Now.Date.AddDays(-1);
				// The task's Result is read synchronously rather than awaited. A non-blank
				// parameter value replaces the start date, whether it is earlier or later than the
				// default.
				var dataIni = parametroRepository.GetDataIniEquals();
				if (!string.IsNullOrWhiteSpace(dataIni.Result))
				{
					try
					{
						// Convert.ToDateTime parses with the current culture. An unparsable value
						// throws, and the start date goes back to the configured default.
						DateTime ini = Convert.ToDateTime(dataIni.Result);
						dataInicial = ini;
					}
					catch (Exception) 
					{
						dataInicial = DateTime.Now.Date.AddDays(_diasMaximosIntegracao * -1);
					}
				}

				// First pass: headers still pending in the window are retried using each header's
				// own branch and start date.
				List<CabecalhoEO> pendenteEnvioEquals = await ctbChequeCartaoEnviadoCabecalhoRepository.ObterPendente(dataInicial, dataFinal);
				if (pendenteEnvioEquals != null && pendenteEnvioEquals.Count > 0)
				{
					foreach (var pendente in pendenteEnvioEquals)
					{
						// The exception is held here and handled after the try block. This way
						// each pending header gets its own log entry, tagged with IdCabecalho, and
						// the loop continues.
						Exception ex = null;
						try
						{
							await Extracao(pendente.CodFilial, pendente.DataInicial);
						}
						catch (Exception ex2)
						{
							ex = ex2;
						}

						if (ex != null)
						{
							await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
							{
								IdCartaoLog = 0,
								CodFilial = pendente.CodFilial,
								DataLog = DateTime.Now,
								Erro = "Falha ao executar a extração atrasada de vendas da Filial: " + pendente.CodFilial + ".\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
								IdCabecalho = pendente.IdCabecalho,
								IdCartao = null,
								IdControleRelatorio = null
							});
							logger.LogError(ex, "Erro na extração atrasada Filial ({Filial}), Data ({Date})\n\r Erro: {Error}", pendente.CodFilial, pendente.DataInicial, (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
						}
					}
				}

				// Second pass: branches with emissions in the window are extracted for each
				// emission date. Nothing here skips pairs that were already handled in the pending
				// pass.
				List<ExtratorEO> filialList = await filialRepository.ObterFilialEmissao(dataInicial, dataFinal);
				if (filialList != null && filialList.Count > 0)
				{
					foreach (var extractor in filialList)
					{
						Exception ex = null;
						try
						{
							await Extracao(extractor.CodFilial, extractor.DataEmissao);
						}
						catch (Exception ex2)
						{
							ex = ex2;
						}

						// Same per-item handling as the pending pass, except that no header id is
						// available to record.
						if (ex != null)
						{
							await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
							{
								IdCartaoLog = 0,
								CodFilial = extractor.CodFilial,
								DataLog = DateTime.Now,
								Erro = "Falha ao executar a extração atrasada de vendas da Filial: " + extractor.CodFilial + ".\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
								IdCabecalho = null,
								IdCartao = null,
								IdControleRelatorio = null
							});
							logger.LogError(ex, "Erro na extração atrasada Filial ({Filial}), Data ({Date})\n\r Erro: {Error}", extractor.CodFilial, extractor.DataEmissao, (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
						}
					}
				}
				logger.LogInformation("Finalizando Executar Extração Atrasada: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
			}
			catch (Exception ex)
			{
				// Catches failures from the parameter read or the repository queries. These stop
				// both passes.
				await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
				{
					IdCartaoLog = 0,
					CodFilial = null,
					DataLog = DateTime.Now,
					Erro = "Falha ao executar a extração atrasada de vendas. \n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
					IdCabecalho = null,
					IdCartao = null,
					IdControleRelatorio = null
				});
				logger.LogError(ex, "Finalizando Executar Extração Atrasada: {Time}\n\r Erro: {Error}", DateTime.Now.ToString("dd/MM/yyyy"), (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
			}
		}
		/// <summary>
		/// Keeps a single event row of type "Extração" holding the time of the last extraction. An
		/// existing row, meaning Id greater than 0, is updated; otherwise a new row is inserted
		/// with Id 0.
		/// </summary>
		public async Task GravarEventoExtrator()
		{
			try
			{
				var dataEvento = DateTime.Now;
				var eventoEquals = await equalsEventosLog.SelectEvento("Extração");
				if (eventoEquals != null && eventoEquals.Id > 0)
				{
					eventoEquals.DataLog = dataEvento;
					await equalsEventosLog.UpdateEvento(eventoEquals);
				}
				else
				{
					eventoEquals = new EqualsEventosLog()
					{
						Id = 0,
						Tipo = "Extração",
						DataLog = dataEvento
					};
					await equalsEventosLog.Inserir(eventoEquals);
				}
			}
			catch (Exception ex)
			{
				// Failures are only written to the log table. Unlike the extraction methods,
				// nothing is sent to the logger.
				await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
				{
					IdCartaoLog = 0,
					CodFilial = null,
					DataLog = DateTime.Now,
					Erro = "Falha ao gravar a data do Evento de Extração. \n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
					IdCabecalho = null,
					IdCartao = null,
					IdControleRelatorio = null
				});
			}
		}
		/// <summary>
		/// Writes the version record once: it inserts only when no version log exists yet or the
		/// one returned has IdCartaoLog 0. There is no try/catch, so repository errors reach the
		/// caller.
		/// </summary>
		public async Task GravarLogVersao()
		{
			var log = await ctbChequeCartaoEqualsLogRepository.GetLogVersao();
			// Equivalent to log being null or log.IdCartaoLog being 0; the log != null check is
			// redundant after the first test.
			if (log == null || log != null && log.IdCartaoLog == 0)
			{
				await ctbChequeCartaoEqualsLogRepository.InserirLogVersao(new CtbChequeCartaoEqualsLog()
				{
					IdCartaoLog = 0,
					CodFilial = null,
					DataLog = DateTime.Now,
					Erro = "Subida da versão 2.0.0, versão com o Integrador Qr Beltaro Pagar-me.",
					IdCabecalho = null,
					IdCartao = null,
					IdControleRelatorio = null
				});
			}
		}
		/// <summary>
		/// Looks back from _diasMaximosIntegracao days ago through today, inclusive. For each
		/// header the repository reports as reversed, it deletes the generated JSON, then marks the
		/// header valid and clears its extract, JSON and extracted flags so it reads as not
		/// generated.
		/// </summary>
		public async Task VerificarEstornoCaixa() {
			logger.LogInformation("Iniciando Verificar Estorno Caixa: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
			try
			{
				var dataInicial = DateTime.Now.Date.AddDays(_diasMaximosIntegracao * -1);
				var dataFinal = DateTime.Now.Date;
				var listaEstornarCaixa = await ctbChequeCartaoEnviadoCabecalhoRepository.ObterEstornado(dataInicial, dataFinal);
				if (listaEstornarCaixa != null && listaEstornarCaixa.Count > 0)
				{
					foreach (var estorno in listaEstornarCaixa)
					{
						try
						{
							// The JSON is deleted before the header is saved. If the deletion
							// throws, the header is left unchanged and only the failure is logged,
							// and the remaining headers are still processed.
							cabecalhoService.DeletarJSon(estorno);
							estorno.Valido = true;
							estorno.GeradoExtract = false;
							estorno.GeradoJSon = false;
							estorno.ExtraidoEquals = false;
							// Persists the reset flags. If saving fails, that header gets a log
							// row carrying its branch and header id.
							await ctbChequeCartaoEnviadoCabecalhoRepository.Alterar(estorno);
						}
						catch (Exception ex)
						{
							await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
							{
								IdCartaoLog = 0,
								CodFilial = estorno.CodFilial,
								DataLog = DateTime.Now,
								Erro = "Falha ao executar o extornar o caixa da Filial: " + estorno.CodFilial + ".\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
								IdCabecalho = estorno.IdCabecalho,
								IdCartao = null,
								IdControleRelatorio = null
							});
						}
					}
				}
				logger.LogInformation("Finalizando Verificar Estorno Caixa: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
			}
			catch (Exception ex)
			{
				// Catches failures of the reversal query itself. None of the headers were
				// processed in that case.
				await ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog()
				{
					IdCartaoLog = 0,
					CodFilial = null,
					DataLog = DateTime.Now,
					Erro = "Falha ao executar o extornar o caixa.\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
					IdCabecalho = null,
					IdCartao = null,
					IdControleRelatorio = null
				});
				logger.LogError(ex, "Finalizando Verificar Estorno Caixa: {Time}\n\r Erro: {Error}", DateTime.Now.ToString("dd/MM/yyyy"), (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"));
			}
		}
		/// <summary>
		/// Gives both extraction flows their per-item step. GerarExtracao produces the header, and
		/// GerarJSon receives that header and returns the one kept.
		/// </summary>
		private async Task Extracao(string codFilial, DateTime data)
		{
			CabecalhoEO cabecalho = null;
			try
			{
				cabecalho = await cabecalhoService.GerarExtracao(codFilial, data);
				cabecalho = await cabecalhoService.GerarJSon(cabecalho);
			}
			catch (Exception ex)
			{
				// cabecalho is still null if GerarExtracao threw, so nothing is saved. If
				// GerarJSon threw, cabecalho still holds the header from GerarExtracao.
				if (cabecalho != null)
				{
					cabecalho.GeradoExtract = false;
					cabecalho.GeradoJSon = false;
					// Stores the exception message on the header so the failure is visible on the
					// saved record, alongside the cleared flags.
					cabecalho.Erro = ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia";
					await ctbChequeCartaoEnviadoCabecalhoRepository.Alterar(cabecalho);
				}
				// Rethrowing with the original stack lets the calling loop write its own log entry
				// for the branch and date.
				throw;
			}
		}
	}
}

/*
 * Runs a branch's card-sales extraction for one day and keeps the result as JSON files.
 * GerarExtracao runs the generating stored procedure, loads the new header and marks it extracted;
 * on failure it logs and returns null. Pass its result to GerarJSon, which returns at once on
 * null, otherwise fetches the sales page by page, writes them with CriarJSon and saves the header.
 * ObterJSon later reads one file per day of a header's range. All of them build paths as
 * folder\CodFilial\yyyyMM\CodFilial_yyyy-MM-dd.json from the output folder read in the
 * constructor.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Beltaro.Erp.Equals.Domain.Service
{
    public class CabecalhoService : ICabecalhoService
    {
        private readonly IConfiguration _configuration;
        private readonly IStoredProcedureRepository _storedProcedureRepository;
        private readonly ICtbChequeCartaoEnviadoCabecalhoRepository _ctbChequeCartaoEnviadoCabecalhoRepository;
        private readonly ICtbChequeCartaoEqualsLogRepository _ctbChequeCartaoEqualsLogRepository;
        private readonly IFileHandler _fileHandler;

        private readonly string folder;

        public CabecalhoService(
            IConfiguration configuration,
            IStoredProcedureRepository storedProcedureRepository,
            ICtbChequeCartaoEnviadoCabecalhoRepository ctbChequeCartaoEnviadoCabecalhoRepository,
            ICtbChequeCartaoEqualsLogRepository ctbChequeCartaoEqualsLogRepository,
            IFileHandler fileHandler)
        {
            _configuration = configuration;
            _storedProcedureRepository = storedProcedureRepository;
            _ctbChequeCartaoEnviadoCabecalhoRepository = ctbChequeCartaoEnviadoCabecalhoRepository;
            _ctbChequeCartaoEqualsLogRepository = ctbChequeCartaoEqualsLogRepository;
            _fileHandler = fileHandler;

            this.folder = _configuration.GetValue<string>("AppSettings:PastaSaida");
        }

        public void CriarJSon(CabecalhoEO cabecalhoEO, List<ExtratorVendaEO> extratorVendasList)
        {
            // The folder month comes from DataFinal but the file name from DataInicial; this only
            // matches the per-day path ObterJSon builds when both dates fall in the same month.
            var localFolder = folder
                + "\\" + cabecalhoEO.CodFilial
                + "\\" + cabecalhoEO.DataFinal.ToString("yyyyMM");

            string sGerarArquivo = localFolder + "\\" + cabecalhoEO.CodFilial + "_" + cabecalhoEO.DataInicial.ToString("yyyy-MM-dd") + ".json";

            var json = JsonSerializer.Serialize(extratorVendasList);

            _fileHandler.WriteAllText(sGerarArquivo, json);
        }

        public void DeletarJSon(CabecalhoEO cabecalhoEO)
        {
            var localFolder = folder
                + "\\" + cabecalhoEO.CodFilial
                + "\\" + cabecalhoEO.DataFinal.ToString("yyyyMM");

            // The name has the same base as the JSON file with any extension; how the pattern is
            // matched is up to _fileHandler.
            string wildcardFile = localFolder + "\\" + cabecalhoEO.CodFilial + "_" + cabecalhoEO.DataInicial.ToString("yyyy-MM-dd") + ".*";

            _fileHandler.Delete(wildcardFile);
        }


        /// <summary>
        /// Walks every day from DataInicial to DataFinal inclusive, appending each day's list; if
        /// DataInicial is after DataFinal the loop never runs and an empty list is returned.
        /// </summary>
        public async Task<List<ExtratorVendaEO>> ObterJSon(CabecalhoEO cabecalhoEO)
        {
            var ret = new List<ExtratorVendaEO>();

            var allDate = true;

            for (var date = cabecalhoEO.DataInicial; date <= cabecalhoEO.DataFinal; date = date.AddDays(1))
            {
                var localFolder = folder
                + "\\" + cabecalhoEO.CodFilial
                + "\\" + date.ToString("yyyyMM");

                string file = localFolder + "\\" + cabecalhoEO.CodFilial + "_" + date.ToString("yyyy-MM-dd") + ".json";

                if (_fileHandler.Exists(file))
                {
                    var content = await _fileHandler.ReadAllTextAsync(file);

                    var json = JsonSerializer.Deserialize<List<ExtratorVendaEO>>(content);
                    ret.AddRange(json);
                }
                else
                {
                    // The first missing day stops the walk, and the exception below discards what
                    // was already read, so callers get the whole range or nothing.
                    allDate = false;
                    break;
                }
            }

            if (!allDate)
            {
                throw new InvalidOperationException("Período em processamento, tente novamente mais tarde!");
            }

            return ret;
        }

        public async Task<CabecalhoEO> GerarExtracao(string codFilial, DateTime data)
        {
            // Stays 0 when the stored procedure itself fails, so the log row then carries no
            // header id.
            long idCabecalho = 0;
            var cabecalho = new CabecalhoEO();

            try
            {
                // The same date is passed as both ends of the range, so each extraction covers a
                // single day.
                idCabecalho = await _storedProcedureRepository.LxGerarCartoesEquals(codFilial, data, data);
                cabecalho = await _ctbChequeCartaoEnviadoCabecalhoRepository.ObterPorID(idCabecalho);

                cabecalho.GeradoExtract = true;

                await _ctbChequeCartaoEnviadoCabecalhoRepository.Alterar(cabecalho);
            }
            catch (Exception ex)
            {
                // No header is handed on, so GerarJSon writes no file and saves no record.
                cabecalho = null;

                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog
                {
                    IdCartaoLog = 0,
                    CodFilial = null,
                    DataLog = DateTime.Now,
                    Erro = "Falha ao gerar a extração de cabeçalho.\n\r Erro: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"),
                    IdCabecalho = idCabecalho,
                    IdCartao = null,
                    IdControleRelatorio = null
                });
            }

            return cabecalho;
        }

        public async Task<CabecalhoEO> GerarJSon(CabecalhoEO cabecalho)
        {
            if(cabecalho == null)
            {
                return cabecalho;
            }

            // With the setting absent, 5 rows per page are fetched; a value of 0 makes the
            // division below throw outside the try, so the exception reaches the caller.
            var recordPage = _configuration.GetValue<int?>("AppSettings:RegistroPagina") ?? 5;
            // Rounds up so a partial last page is fetched: 12 rows at 5 per page gives 2.4, so 3
            // pages. With 0 rows there are no pages and an empty list is written.
            var paginas = Math.Ceiling(Convert.ToDecimal(cabecalho.QtdeChequeCartao) / Convert.ToDecimal(recordPage));
            var extratorVendasList = new List<ExtratorVendaEO>();

            try
            {
                for (int conta = 1; conta <= paginas; conta++)
                {
                    var json = await _storedProcedureRepository.LxConsultaCartoesEqualsJson(cabecalho.IdCabecalho, conta, recordPage);

                    extratorVendasList.AddRange(json);
                }

                // Set only after every page arrives; a failure on any page leaves the partly
                // filled list unwritten.
                cabecalho.GeradoJSon = true;
                cabecalho.Erro = null;
            }
            catch (Exception ex)
            {
                cabecalho.GeradoJSon = false;
                cabecalho.Erro = $"Gerando JSON: {DateTime.Now:dd/MM/yyyy}\n\r Filial: {cabecalho.CodFilial} Data: {cabecalho.DataInicial}\n\r Erro: {ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia"}";

                await _ctbChequeCartaoEqualsLogRepository.Inserir(new CtbChequeCartaoEqualsLog
                {
                    IdCartaoLog = 0,
                    CodFilial = cabecalho.CodFilial,
                    DataLog = DateTime.Now,
                    Erro = cabecalho.Erro,
                    IdCabecalho = cabecalho.IdCabecalho,
                    IdCartao = null,
                    IdControleRelatorio = null
                });
            }

            if (cabecalho.GeradoJSon == true)
            {
                CriarJSon(cabecalho, extratorVendasList);
            }

            // Saved on both paths, so a failure's GeradoJSon and Erro are stored on the header
            // too.
            await _ctbChequeCartaoEnviadoCabecalhoRepository.Alterar(cabecalho);

            return cabecalho;
        }
    }
}

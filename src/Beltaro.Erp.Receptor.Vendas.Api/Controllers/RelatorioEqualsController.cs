/*
 * Offers an HTTP API over Equals reports. POST requests a report for a date range and
 * establishment filter, then stores the returned generation id on the control row. GET returns a
 * stored report by generation id. DELETE removes the report at Equals and then marks it deleted
 * locally. GetEstabelecimentos lists establishments from Equals. Each action catches every
 * exception and answers 400 with its message.
 */
using Beltaro.Erp.Receptor.Vendas.Entity;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Abstraction;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Beltaro.Erp.RequestApi;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using HotChocolate;
using Beltaro.Erp.Receptor.Vendas.Api.GraphQl;

namespace Beltaro.Erp.Receptor.Vendas.Api.Controllers
{
    /// <summary>
    /// Routes under api/RelatorioEquals; ApiController binds the complex filter parameter from the
    /// request body.
    /// </summary>
    [Produces("application/json")]
    [Route("api/[controller]")]
    [ApiController]
    public class RelatorioEqualsController : Controller
    {
        private readonly IConfiguration objConfiguration;
        private readonly IRequestData objRequestData;
        private readonly IDataAccess objDataAccess;

        public RelatorioEqualsController(IConfiguration configuration, IDataAccess dataAccess_, IRequestData requestData_)
        {
            objConfiguration = configuration;
            objDataAccess = dataAccess_;
            objRequestData = requestData_;
        }

        [HttpPost()]
        public async Task<IActionResult> Post(RelatorioEqualsFilter relatorioEqualsFilter_)
        {

            // Template for DeserializeAnonymousType; only its long id is read from the Equals
            // reply.
            var idGeracao = new
            {
                id = 0L
            };

            RelatorioEquals objRelatorioEquals;

            try
            {
                // A missing or non-positive control id is refused before Equals is called.
                if (relatorioEqualsFilter_.IdControle <= 0)
                { throw new Exception("Id Controle Relatório é obrigatório"); }

                DateTime _dataIni;
                DateTime _dataFin;

                // Each date goes through Convert.ToString and then Util.StringToDateTime; when
                // that returns false, the reply is 400.
                if (!Util.StringToDateTime(Convert.ToString(relatorioEqualsFilter_.DataIni), out _dataIni))
                { throw new Exception("Data inical inválida"); }

                if (!Util.StringToDateTime(Convert.ToString(relatorioEqualsFilter_.DataFim), out _dataFin))
                { throw new Exception("Data final inválida"); }
                    
                objRelatorioEquals = new();
                objRelatorioEquals.IdControleRelatorio = relatorioEqualsFilter_.IdControle;
                objRelatorioEquals.DataIni = _dataIni;
                objRelatorioEquals.DataFim = _dataFin;

                // Serializes the establishment filter to a JSON array, which is placed as-is into
                // the request body and also reused for IdGrupoEquals.
                var filtro = System.Text.Json.JsonSerializer.Serialize(relatorioEqualsFilter_.FiltroEstabelecimentos);

                if (objRelatorioEquals == null)
                { throw new Exception("Solicitação não encontrada"); }


                string strRetornoGeracao = "";

                if (relatorioEqualsFilter_.FiltroEstabelecimentos.Count() <= 0 || relatorioEqualsFilter_.FiltroEstabelecimentos.Count() <= 0)
                {
                }


                // The body is built by hand: IdRelatorio unquoted, both dates as dd/MM/yyyy, the
                // filter as the JSON array, and the TokenSolicitarRelatorio setting as the third
                // argument.
                strRetornoGeracao = objRequestData.Post(objConfiguration.GetSection("AppSettings:EndPointSolicitarRelatorio").Value,
                        "{\"idMovFinanCfg\": " + relatorioEqualsFilter_.IdRelatorio + ", \"dataMovimentacaoInicial\": " + "\"" + _dataIni.ToString("dd/MM/yyyy") + "\"" + ", \"dataMovimentacaoFinal\": " + "\"" + _dataFin.ToString("dd/MM/yyyy") + "\"" + ", \"filtroEstabelecimentos\": " + filtro + "}",
                        objConfiguration.GetSection("AppSettings:TokenSolicitarRelatorio").Value);


                // Replaces the template with the parsed reply; Newtonsoft throws if the body is
                // not JSON.
                idGeracao = JsonConvert.DeserializeAnonymousType(strRetornoGeracao, idGeracao);

                // Strips the opening bracket and everything from the first ']'; for a filter
                // serialized as [10,11] this gives 10,11.
                string strIdsEstabelecimentos = filtro.Substring(1);

                int StartCharIndex;
                StartCharIndex = strIdsEstabelecimentos.IndexOf("]");
                string strIdsEstabelecimentos2 = strIdsEstabelecimentos.Substring(0, StartCharIndex);


                // The stored object holds the ids, the dates, the Equals generation id, the group
                // string, status Gerando with its name, and a not-deleted flag.
                objRelatorioEquals = new();
                objRelatorioEquals.IdControleRelatorio = relatorioEqualsFilter_.IdControle;
                objRelatorioEquals.IdRelatorio = relatorioEqualsFilter_.IdRelatorio;
                objRelatorioEquals.DataIni = _dataIni;
                objRelatorioEquals.DataFim = _dataFin;
                objRelatorioEquals.IdGeracao = idGeracao.id;
                objRelatorioEquals.IdGrupoEquals = strIdsEstabelecimentos2;
                objRelatorioEquals.StatusGeracao = (short)StatusGeracao.Gerando;
                objRelatorioEquals.DescStatusGeracao = StatusGeracao.Gerando.ToString();
                objRelatorioEquals.IdGeracaoExcluido = false;

                // Written only after Equals accepted the request, so a failed request leaves the
                // control row untouched.
                await objDataAccess.AlterarRelatorio(objRelatorioEquals);


                return new ObjectResult(objRelatorioEquals);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [HttpGet("GetEstabelecimentos")]
        public async Task<IActionResult> GetEstabelecimentos()
        {
            try
            {
                using var client = new HttpClient();
                // One large page size, so a single request covers up to 99999 establishments.
                var PageSize = 99999;
                // The configured value follows "Basic" as is, taken as already encoded
                // credentials.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", objConfiguration.GetSection("AppSettings:TokenSolicitarRelatorioNovo").Value);

                var response = await client.GetAsync(objConfiguration.GetSection("AppSettings:EndPointGetEstabelecimentos").Value + "?pageSize=" + PageSize);

                var result = await response.Content.ReadAsStringAsync();

                RetornoEqualsEstabelecimentos objRetornoEstabelecimentos = JsonConvert.DeserializeObject<RetornoEqualsEstabelecimentos>(result);

                return new ObjectResult(objRetornoEstabelecimentos);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }


        [HttpGet("{idGeracao}")]
        public async Task<IActionResult> Get(long idGeracao)
        {
            try
            {
                RelatorioEquals objRelatorioEquals;

                // Returns whatever VerificarStatusRelatorio gives for that generation id.
                objRelatorioEquals = await objDataAccess.VerificarStatusRelatorio(idGeracao);
                   
                return new ObjectResult(objRelatorioEquals);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        [HttpDelete("{idGeracao}")]
        public async Task<IActionResult> Delete(long idGeracao)
        {
            try
            {
                RelatorioEquals objRelatorioEquals;

                objRelatorioEquals = await objDataAccess.VerificarStatusRelatorio(idGeracao);

                // Unknown ids and reports already marked deleted are refused before Equals is
                // asked.
                if (objRelatorioEquals == null)
                { throw new Exception("Relatório não encontrado"); }

                if (objRelatorioEquals.IdGeracaoExcluido)
                { throw new Exception("Relatório já foi excluído"); }


                // Deletes at Equals first; if this call throws, the local row keeps its state.
                objRequestData.Delete(
                    objConfiguration.GetSection("AppSettings:EndPointExcluirRelatorio").Value + "/" + idGeracao
                    ,
                    objConfiguration.GetSection("AppSettings:TokenExcluirRelatorio").Value);

                await objDataAccess.ExcluirRelatorio(idGeracao);


                // Re-read, so the reply shows the row as stored after the deletion.
                objRelatorioEquals = await objDataAccess.VerificarStatusRelatorio(idGeracao);

                return new ObjectResult(objRelatorioEquals);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

    }
}

/*
 * Sends pending Pix sales to the Pagar-me order API and prepares those sales beforehand through a
 * repository procedure. ExtrairPix runs the procedure for each branch and issue date in a recent
 * window. EnviarPix then loads each pending sale's header, consumer, payment and items, builds an
 * Order from them with fixed defaults for blank fields, posts it through EnviarPagarMe and records
 * the outcome through the repository. EnviarPagarMe and EnviarPix share a text prefix: a returned
 * string starting with "Falha ao enviar os Pagamentos ao Pagar-me:" marks a send that failed
 * before any API reply was parsed. Errors in one sale or branch are logged and the loop moves on
 * to the next.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace Beltaro.Erp.Equals.Domain.Service;

public class EnvioPixPagarMeService : IEnvioPixPagarMeService
{
    /// <summary>
    /// Kept after construction because EnviarPagarMe reads the endpoint from it on every send.
    /// </summary>
    private IConfiguration _configuration;
    private ILogger<EnvioPixPagarMeService> _logger;
    private readonly IEnvioPixPagarMeRepository _envioPixPagarMeRepository;
    private readonly IRestDataService _restDataService;
    /// <summary>
    /// Length in days of the extraction window that ExtrairPix looks back over. It is a double, so
    /// fractional days shift the start below midnight.
    /// </summary>
    private readonly double _diasMaximosIntegracao;
    /// <summary>
    /// Pause in milliseconds after each sale that reached the sending step, whatever its result.
    /// </summary>
    private readonly int _milisegundosThread;
    public EnvioPixPagarMeService(IConfiguration configuration, ILogger<EnvioPixPagarMeService> logger, IEnvioPixPagarMeRepository envioPixPagarMeRepository, IRestDataService restDataService)    {
        _configuration = configuration;
        _logger = logger;
        _envioPixPagarMeRepository = envioPixPagarMeRepository;
        _restDataService = restDataService;
        // Missing or unparsable settings fall back to 30 days and 1000 ms. The wait key is read
        // under the exact spelling given here.
        _diasMaximosIntegracao = _configuration.GetValue<double?>("AppSettings:DiasMaximosIntegracao") ?? 30;
        _milisegundosThread = _configuration.GetValue<int?>("AppSettings:MilisengundosEspera") ?? 1000;
    }

    /// <summary>
    /// Each pending id ends in one of four repository updates: AlterarEnviado on success,
    /// AlterarEnviadoErro on a gateway "failed" status, AlterarErroEstrutura when consumer, payment
    /// or items are missing, or AlterarErroEnvio inside EnviarPagarMe when the post throws. A null
    /// header gets no update at all.
    /// </summary>
    public async Task EnviarPix()
    {
        _logger.LogInformation("Iniciando Envio Extração de Pix - Pagar-me: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
        var pedidosPendentes = await _envioPixPagarMeRepository.ObterPendentesEnvio();
        // A null or empty pending list skips straight to the closing log line.
        if (pedidosPendentes != null && pedidosPendentes.Count > 0)
        {
            foreach (var idQrBeltaro in pedidosPendentes)
            {
                // The try wraps a single sale, so an exception here is logged and the loop goes on
                // with the next id.
                try
                {
                    var qrBeltaro = await _envioPixPagarMeRepository.ObterQrBeltaro(idQrBeltaro);

                    if (qrBeltaro != null)
                    {
                        var consumidor = await _envioPixPagarMeRepository.ObterQrBeltaroConsumidor(idQrBeltaro);
                        if (consumidor != null)
                        {
                            var pagamento = await _envioPixPagarMeRepository.ObterQrBeltaroPagamento(idQrBeltaro);
                            if (pagamento != null)
                            {
                                var itens = await _envioPixPagarMeRepository.ObterQrBeltaroItens(idQrBeltaro);
                                if (itens != null && itens.Count > 0)
                                {
                                    var email = (!string.IsNullOrWhiteSpace(consumidor.Nome)) ? string.Concat(consumidor.Nome.ToLower().TrimEnd().Replace(' ', '_'), "@cliente.example") : (!string.IsNullOrWhiteSpace(consumidor.Documento)) ? string.Concat(consumidor.Documento.ToLower().TrimEnd(), "@cliente.example") : EmailAleatorio();

                                    var pedido = new Order();
                                    // A null anti-fraud flag means disabled, while a null closed
                                    // flag means closed.
                                    pedido.Antifraud_Enabled = qrBeltaro.AntiFraude ?? false;
                                    pedido.Closed = qrBeltaro.PedidoFechado ?? true;
                                    // Code holds the IdQrBeltaro as text. EnviarPagarMe parses it
                                    // back with Convert.ToInt64 to record send failures, so it
                                    // must stay numeric.
                                    pedido.Code = qrBeltaro.IdQrBeltaro.ToString();
                                    pedido.Customer = new Customer();
                                    // A missing birth date is replaced by the current moment.
                                    pedido.Customer.Birthdate = (consumidor.DataNascimento != null) ? consumidor.DataNascimento ?? DateTime.Now : DateTime.Now;
                                    pedido.Customer.Email = (!string.IsNullOrWhiteSpace(consumidor.Email)) ? consumidor.Email.TrimEnd() : email;
                                    pedido.Customer.Code = (!string.IsNullOrWhiteSpace(consumidor.CodigoLoja)) ? consumidor.CodigoLoja.TrimEnd() : string.Empty;
                                    pedido.Customer.Name = (!string.IsNullOrWhiteSpace(consumidor.Nome)) ? consumidor.Nome.TrimEnd() : string.Empty;
                                    pedido.Customer.Document = (!string.IsNullOrWhiteSpace(consumidor.Documento)) ? consumidor.Documento.TrimEnd() : string.Empty;
                                    pedido.Customer.Document_Type = (!string.IsNullOrWhiteSpace(consumidor.TipoDocumento)) ? consumidor.TipoDocumento.TrimEnd() : string.Empty;
                                    pedido.Customer.Gender = (!string.IsNullOrWhiteSpace(consumidor.Genero)) ? consumidor.Genero.TrimEnd() : string.Empty;
                                    pedido.Customer.Type = (!string.IsNullOrWhiteSpace(consumidor.Tipo)) ? consumidor.Tipo.TrimEnd() : string.Empty;
                                    Address address = new Address();
                                    // Country maps to "BR" when blank or equal to "brasil" in any
                                    // letter case after trimming, and to "EX" for any other value.
                                    address.Country = (!string.IsNullOrWhiteSpace(consumidor.Pais)) ? consumidor.Pais.TrimEnd().ToLower() == "brasil" ? "BR" : "EX" : "BR";
                                    address.State = (!string.IsNullOrWhiteSpace(consumidor.Estado)) ? consumidor.Estado.TrimEnd() : "SP";
                                    address.City = (!string.IsNullOrWhiteSpace(consumidor.Cidade)) ? consumidor.Cidade.TrimEnd() : "São Paulo";
                                    // Hyphens are removed from the postal code, so "12345-678" is
                                    // sent as "12345678". Each blank address part gets a fixed
                                    // default.
                                    address.Zip_Code = (!string.IsNullOrWhiteSpace(consumidor.Cep)) ? consumidor.Cep.TrimEnd().Replace("-", "") : "01001000";
                                    address.Line_1 = (!string.IsNullOrWhiteSpace(consumidor.Logradouro)) ? consumidor.Logradouro.TrimEnd() : "Rua Exemplo, 100";
                                    address.Line_2 = (!string.IsNullOrWhiteSpace(consumidor.Complemento)) ? consumidor.Complemento.TrimEnd() : "Sala 1";
                                    pedido.Customer.Address = address;
                                    Phones phones = new Phones();
                                    Mobile_Phone mobile_Phone = new Mobile_Phone();
                                    // Blank phone parts default to country code "55", area code
                                    // "11" and a fixed number.
                                    mobile_Phone.Country_Code = (!string.IsNullOrWhiteSpace(consumidor.DdiCelular)) ? consumidor.DdiCelular.TrimEnd() : "55";
                                    mobile_Phone.Area_Code = (!string.IsNullOrWhiteSpace(consumidor.DddCelular)) ? consumidor.DddCelular.TrimEnd() : "11";
                                    mobile_Phone.Number = (!string.IsNullOrWhiteSpace(consumidor.Celular)) ? consumidor.Celular.TrimEnd() : "30000000";
                                    phones.Mobile_Phone = mobile_Phone;
                                    Home_Phone home_Phone = new Home_Phone();
                                    home_Phone.Country_Code = (!string.IsNullOrWhiteSpace(consumidor.DdiTelefone)) ? consumidor.DdiTelefone.TrimEnd() : "55";
                                    home_Phone.Area_Code = (!string.IsNullOrWhiteSpace(consumidor.DddTelefone)) ? consumidor.DddTelefone.TrimEnd() : "11";
                                    // The home phone takes its number from Telefone, like its
                                    // country and area codes.
                                    home_Phone.Number = (!string.IsNullOrWhiteSpace(consumidor.Telefone)) ? consumidor.Telefone.TrimEnd() : "30000000";
                                    phones.Home_Phone = home_Phone;
                                    pedido.Customer.Phones = phones;

                                    //Pix pagarme
                                    Payments payment = new Payments();
                                    payment.Payment_Method = "Pix";
                                    // Converts the value to integer cents, rounding halves away
                                    // from zero: 0.125 gives 12.5 and then 13, and a null value
                                    // gives 0.
                                    payment.Amount = (int)Math.Round((pagamento.Valor ?? 0) * 100, MidpointRounding.AwayFromZero);
                                    Pix pix = new Pix();
                                    // The Pix charge expires ten minutes after the order is built,
                                    // in local time.
                                    pix.Expires_At = DateTime.Now.AddMinutes(10);
                                    payment.Pix = pix;
                                    Metadata metaData = new Metadata();
                                    metaData.Cnpj = (!string.IsNullOrWhiteSpace(qrBeltaro.CnpjLoja)) ? qrBeltaro.CnpjLoja.TrimEnd() : string.Empty;
                                    metaData.Loja = (!string.IsNullOrWhiteSpace(qrBeltaro.Filial)) ? qrBeltaro.Filial.TrimEnd() : string.Empty;
                                    // Falls back to "QrBeltaro" when the payment has no method
                                    // text.
                                    metaData.System = (!string.IsNullOrWhiteSpace(pagamento.MetodoPagamento)) ? pagamento.MetodoPagamento.TrimEnd() : "QrBeltaro";
                                    metaData.System_Pdv = "Beltaro POS";
                                    payment.Metadata = metaData;
                                    pedido.Payments = new List<Payments>();
                                    pedido.Payments.Add(payment);

                                    pedido.Items = new List<Items>();
                                    foreach (var item in itens)
                                    {
                                        Items items = new Items();
                                        items.Code = (!string.IsNullOrWhiteSpace(item.CodigoLoja)) ? item.CodigoLoja.TrimEnd() : string.Empty;
                                        // A null quantity becomes 0. Item amounts use the same
                                        // cent rounding as the payment.
                                        items.Quantity = item.Qtde ?? default(int);
                                        items.Amount = (int)Math.Round((item.Valor ?? 0) * 100, MidpointRounding.AwayFromZero);
                                        items.Description = (!string.IsNullOrWhiteSpace(item.Descricao)) ? item.Descricao.TrimEnd() : string.Empty;
                                        pedido.Items.Add(items);
                                    }

                                    var retorno = await EnviarPagarMe(pedido);

                                    // Transport failures come back as the prefixed text, and
                                    // EnviarPagarMe has already stored them when the post itself
                                    // threw. The sale is left as it is here, apart from the pause.
                                    if (string.IsNullOrEmpty(retorno) || retorno.Contains("Falha ao enviar os Pagamentos ao Pagar-me:"))
                                    {
                                        await Task.Delay(_milisegundosThread);
                                        continue;
                                    }

                                    var jsonDeserialized = JsonSerializer.Deserialize<OrderReturn>(retorno);

                                    // Anything other than a "failed" status counts as sent,
                                    // including a reply that deserializes to null, and is stored
                                    // with the fixed code "200".
                                    if (jsonDeserialized?.status != "failed")
                                    {
                                        await _envioPixPagarMeRepository.AlterarEnviado(idQrBeltaro, "200");

                                        _logger.LogInformation("Venda enviada: {Time}, retorno da Id cadastrado: {Returned}", DateTime.Now.ToString("dd/MM/yyyy"), jsonDeserialized?.id);
                                    }
                                    else
                                    {
                                        string error = string.Empty;
                                        string message = string.Empty;

                                        // Takes only the first charge and the first gateway error.
                                        // Code and message stay empty when any level of the chain
                                        // is missing.
                                        var charge = jsonDeserialized?.charges.FirstOrDefault();
                                        if (charge != null)
                                        {
                                            var last_transaction = charge.last_transaction;

                                            if (last_transaction != null)
                                            {
                                                var gateway_response = last_transaction.gateway_response;
                                                if (gateway_response != null)
                                                {

                                                    error = gateway_response.code;
                                                    var errors = gateway_response.errors.FirstOrDefault();
                                                    if (errors != null)
                                                    {
                                                        message = errors.message;
                                                        // The message is cut to its first 250 characters
                                                        // before it is stored.
                                                        if (message.Length > 250)
                                                            message = message.Substring(0, 250);
                                                    }
                                                }
                                            }
                                        }

                                        await _envioPixPagarMeRepository.AlterarEnviadoErro(idQrBeltaro, error, message);

                                        _logger.LogInformation("Venda enviada: {Time}, retorno da Id cadastrado: {Returned}", DateTime.Now.ToString("dd/MM/yyyy"), jsonDeserialized?.id);
                                    }
                                    // Paces successive posts to the API. It is not reached after
                                    // the structural-error branches, which continue without
                                    // waiting.
                                    await Task.Delay(_milisegundosThread);
                                }
                                else
                                {
                                    // Missing items, payment or consumer is recorded as a
                                    // structural error with a message naming the id, and nothing
                                    // is posted.
                                    await _envioPixPagarMeRepository.AlterarErroEstrutura(idQrBeltaro, "Não foram encontrados itens para o pedido ID_QR_BELTARO: " + idQrBeltaro + ".");
                                    continue;
                                }
                            }
                            else
                            {
                                await _envioPixPagarMeRepository.AlterarErroEstrutura(idQrBeltaro, "Não foi encontrado pagamento para o pedido ID_QR_BELTARO: " + idQrBeltaro + ".");
                                continue;
                            }
                        }
                        else
                        {

                            await _envioPixPagarMeRepository.AlterarErroEstrutura(idQrBeltaro, "Não foi encontrado consumidor para o pedido ID_QR_BELTARO: " + idQrBeltaro + ".");
                            continue;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Only Message is logged when it is set. The inner exception text is a
                    // fallback.
                    _logger.LogError(ex, "Erro na envio de pix: Erro: {Error}", ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                }
            }
        }

        _logger.LogInformation("Finalizando Envio Extração de Pix - Pagar-me: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
    }


    /// <summary>
    /// Must run before EnviarPix for newly issued sales to be prepared. Each branch and date pair
    /// from the repository is handled separately, so one failure does not stop the rest.
    /// </summary>
    public async Task ExtrairPix()
    {
        _logger.LogInformation("Iniciando Executar Extração de Pix: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));

        // With the default 30 days the window runs from midnight 30 days ago to today's midnight.
        // Both bounds drop the time of day.
        DateTime dtInicioVendaExtracao = DateTime.Now.Date.AddDays(_diasMaximosIntegracao * (-1));
        DateTime dtFimVendaExtracao = DateTime.Now.Date;

        var filialEmissao = await _envioPixPagarMeRepository.ObterFilialEmissao(dtInicioVendaExtracao, dtFimVendaExtracao);
        if (filialEmissao != null && filialEmissao.Count > 0)
        {
            foreach (var filialData in filialEmissao)
            {
                try
                {
                    await Extracao(filialData.CodFilial, filialData.DataEmissao);
                }
                catch (Exception ex)
                {
                    // Extracao has already logged this error before rethrowing, so a failing
                    // procedure produces two log entries.
                    _logger.LogError(ex, "Erro na extração de pix, Filial ({Filial}), Data ({Date})\n\r Erro: {Error}", filialData.CodFilial, filialData.DataEmissao, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
                    continue;
                }
            }
        }
        _logger.LogInformation("Finalizando Executar Extração de Pix: {Time}", DateTime.Now.ToString("dd/MM/yyyy"));
    }
    /// <summary>
    /// Runs the repository procedure for one branch and date. It logs the error with procedure
    /// context and rethrows so that the caller can log it too and skip to the next pair.
    /// </summary>
    private async Task Extracao(string codFilial, DateTime data)
    {
        try
        {
            await _envioPixPagarMeRepository.LxGerarPixPagarme(codFilial, data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro na extração de pix - execução da procedure, Filial ({Filial}), Data ({Date})\n\r Erro: {Error}", codFilial, data, ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
            throw;
        }
    }   

    /// <summary>
    /// Returns the raw response body on success. On failure it returns text starting with the
    /// shared failure prefix, which EnviarPix checks for instead of catching an exception.
    /// </summary>
    private async Task<string> EnviarPagarMe(Order order)
    {
        // A missing endpoint setting yields an empty URL rather than an exception at this point.
        var url = _configuration.GetValue<string>("AppSettings:EndPointPagarme") ?? "";

        string retorno = string.Empty;
        try
        {
            var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };

            try
            {
                retorno = await _restDataService.PostPagarme(url, JsonSerializer.Serialize(order, jsonOptions));
            }
            catch (Exception ex)
            {
                var retExcept = "Falha ao enviar os Pagamentos ao Pagar-me: Mensagem: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");

                var code = string.Empty;
                // Classifies by plain substring search over the whole text, checked in this order.
                // A message with both "401" and "500" gets "401", and one mentioning "5000ms"
                // matches "500". Anything unmatched is stored as "400".
                if (retExcept.Contains("401"))
                    code = "401";
                else if (retExcept.Contains("500"))
                    code = "500";
                else if (retExcept.Contains("422"))
                    code = "422";
                else
                    code = "400";

                // Cut to 250 characters, the same limit used for gateway messages.
                if (retExcept.Length > 250)
                    retExcept = retExcept.Substring(0, 250);

                // Relies on Code holding the numeric id set in EnviarPix.
                await _envioPixPagarMeRepository.AlterarErroEnvio(Convert.ToInt64(order.Code), code, retExcept);

                return retExcept;
            }

            return retorno;
        }
        catch (Exception ex)
        {
            // Reached when serialization, id parsing or the error update itself throws. The text
            // keeps the prefix, so EnviarPix still treats it as a failed send, but no error is
            // stored for the sale.
            return "Falha ao enviar os Pagamentos ao Pagar-me: Mensagem: " + (ex?.Message ?? ex?.InnerException?.ToString() ?? "Exception vazia");
        }
    }
    string EmailAleatorio()
    {
        var availableChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        var chars = new char[15];
        var rd = new Random();

        for (int i = 0; i < 15; i++)
        {
            chars[i] = availableChars[rd.Next(availableChars.Length)];
        }

        return new string(chars) + "@cliente.example";
    }


}

/*
 * Checks the rules and error paths under the Services' jobs by calling the service interfaces
 * straight from a fixture-built host, often with one dependency swapped through HostOn. Captura
 * takes the REST client's place, recording every posted body and failing chosen Equals posts by
 * their 1-based call number; ProcedimentoComErro makes both stored procedures throw. Each test
 * resets the data, seeds rows and JSON files, calls one service method and asserts on files,
 * captured pages and table rows. The purge test instead starts the built service as a child
 * process under faketime and reads its output.
 */
using System.Diagnostics;
using System.Text.Json;
using Beltaro.Erp.Equals.Domain.Abstraction.Repository;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Microsoft.Extensions.DependencyInjection;
using static Beltaro.Erp.Equals.Services.Tests.ServicesFixture;

namespace Beltaro.Erp.Equals.Services.Tests;

/// <summary>
/// The rules and error paths the Services' jobs rest on.
/// </summary>
[Collection("services")]
public class RuleTests(ServicesFixture fx)
{
    /// <summary>
    /// Read once per run of the class, like the date in the job tests, so seeding and asserts agree
    /// on the day.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    /// <summary>Takes the place of the Equals and Pagar-me calls to see what the program sends.</summary>
    private sealed class Captura : IRestDataService
    {
        /// <summary>
        /// Holds only the calls that did not fail, in call order, so its count is the number of
        /// pages that got through.
        /// </summary>
        public readonly List<string> Posts = new();
        /// <summary>Posts (1-based) that fail as the network or Equals would, before they are kept.</summary>
        public readonly HashSet<int> Falhas = new();
        /// <summary>
        /// Counts every Post call, failed or not. The pre-increment makes the first call number 1,
        /// so Falhas = { 1 } fails exactly the first page sent.
        /// </summary>
        private int _chamadas;
        public Task<string> Post(string url, string json)
        {
            // The throw comes before Posts.Add, so a failed page is never recorded. It is an
            // HttpRequestException, the type a network error raises.
            if (Falhas.Contains(++_chamadas)) throw new HttpRequestException("falha de rede");
            Posts.Add(json);
            // Every successful Equals post is answered with zero received sales.
            return Task.FromResult("{\"recebidas\":0}");
        }
        /// <summary>
        /// Pix posts are recorded but neither counted nor failed, and are always answered with a
        /// pending order.
        /// </summary>
        public Task<string> PostPagarme(string url, string json) { Posts.Add(json); return Task.FromResult("{\"id\":\"or_1\",\"status\":\"pending\"}"); }
        /// <summary>
        /// Any code path that reads through Get fails the test with NotSupportedException.
        /// </summary>
        public Task<string> Get(string url) => throw new NotSupportedException();
    }

    /// <summary>The header procedure failing as on a database error.</summary>
    private sealed class ProcedimentoComErro : IStoredProcedureRepository
    {
        /// <summary>
        /// Both procedures throw, so a header can be neither generated nor read back.
        /// </summary>
        public Task<long> LxGerarCartoesEquals(string codFilial, DateTime dataInicial, DateTime dataFinal) => throw new InvalidOperationException("erro no banco");
        public Task<List<ExtratorVendaEO>> LxConsultaCartoesEqualsJson(long idCabecalho, int pagina, int registros) => throw new InvalidOperationException("erro no banco");
    }

    /// <summary>
    /// There is one sale today, but header generation throws. The test expects no JSON file, no
    /// header row, and a log row that carries the exception's message.
    /// </summary>
    [Fact]
    public async Task Extraction_whose_header_fails_writes_no_file_and_no_header()
    {
        await fx.Reset();
        await Card("T00001", 1, Today, 10m, "1");
        // The lambda adds the failing repository to the host's services for Catalog.
        using var host = fx.HostOn(Catalog, s => s.AddSingleton<IStoredProcedureRepository>(new ProcedimentoComErro()));

        await host.Services.GetRequiredService<IExtratorVendasService>().ExecutarExtracao();

        Assert.Empty(Directory.GetFiles(fx.Saida, "*.json", SearchOption.AllDirectories));
        Assert.Equal(0L, await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO"));
        Assert.Contains("erro no banco", await One<string>("SELECT ERRO FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ERRO LIKE 'Falha ao gerar a extração de cabeçalho%'"));
    }

    /// <summary>
    /// Six tasks insert 20 rows each, for control ids 1 to 6, at the same time through
    /// InsertManyTempTable. All 6 × 20 = 120 rows must reach the download table, so concurrent
    /// calls must not lose or overwrite one another's rows.
    /// </summary>
    [Fact]
    public async Task Report_rows_imported_at_the_same_time_are_all_loaded()
    {
        await fx.Reset();
        using var host = fx.Host();
        var repositorio = host.Services.GetRequiredService<ICtbControleRelatorioEqualsDownloadRepository>();

        await Task.WhenAll(Enumerable.Range(1, 6).Select(controle => Task.Run(() => repositorio.InsertManyTempTable(
            Enumerable.Range(1, 20).Select(nsr => new Registro { ID_CONTROLE_RELATORIO = controle, NSR = nsr, ESTABELECIMENTOERP = "L00001" }).ToList()))));

        Assert.Equal(120L, await One<long>("SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD"));
    }

    /// <summary>
    /// With an empty output folder and an empty semaphore name, neither the start call nor the end
    /// call may throw.
    /// </summary>
    [Fact]
    public void Semaforo_without_folder_and_name_does_nothing()
    {
        using var host = fx.Host("--AppSettings:PastaSaida=", "--AppSettings:Semaforo=");
        var util = host.Services.GetRequiredService<IUtilService>();

        Assert.Null(Record.Exception(() => { util.Semaforo(true); util.Semaforo(false); }));
    }

    /// <summary>
    /// An unsent header of yesterday is set invalid, then a new sale is added on that day.
    /// VerificarEstornoCaixa is expected to make the header valid again and clear its extract, JSON
    /// and sent flags.
    /// </summary>
    [Fact]
    public async Task Reversed_till_gets_its_header_flags_reset()
    {
        await fx.Reset();
        var cabecalho = await Header("T00001", Today.AddDays(-1), enviado: false);
        await Exec("UPDATE CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO SET VALIDO = 0 WHERE ID_CABECALHO = @cabecalho", new { cabecalho });
        await Card("T00001", 1, Today.AddDays(-1), 10m, "1");
        using var host = fx.Host();

        await host.Services.GetRequiredService<IExtratorVendasService>().VerificarEstornoCaixa();

        Assert.Equal((true, false, false, false), await One<(bool, bool, bool, bool)>(
            "SELECT VALIDO, GERADOEXTRACT, GERADOJSON, EXTRAIDOEQUALS FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE ID_CABECALHO = @cabecalho", new { cabecalho }));
    }

    [Fact]
    public async Task Send_filters_nsu_digits_applies_the_pi_rule_skips_bad_sales_and_pages_the_rest()
    {
        await fx.Reset();
        var cabecalho = await Header("T00001", Today, enviado: false);
        // Links card 3 of the header to the end-to-end id E2E-PEDIDO. DATA is given as yyyyMMdd
        // text.
        await Exec("INSERT INTO CTB_CHEQUE_CARTAO_ENVIADO (ID_CARTAO, ID_CABECALHO, COD_FILIAL, DATA, ID_END_TO_END) VALUES (3, @cabecalho, 'T00001', @data, 'E2E-PEDIDO')",
            new { cabecalho, data = Today.ToString("yyyyMMdd") });
        // 33 sevens, so "E" + pix is a 34-character NSU.
        var pix = new string('7', 33);
        // Seven sales, of which sale 6 (empty bandeira) and PIX-7 are expected to be skipped. That
        // leaves 5, which TransacoesRequestEquals=2 splits into pages of 2, 2 and 1.
        fx.WriteJson("T00001", Today, Venda("1", "12-34 A5"), Venda("2", " "), Venda("3", "E" + pix, "XX"), Venda("4", "999", "XX"),
            Venda("5", "5"), Venda("6", "6", bandeira: ""), Venda("PIX-7", "E" + pix, "XX"));
        var captura = new Captura();
        using var host = fx.HostOn(Catalog, s => s.AddSingleton<IRestDataService>(captura), "--AppSettings:TransacoesRequestEquals=2");

        await host.Services.GetRequiredService<IEnvioEqualsService>().EnviarExtracoesEquals();

        var paginas = captura.Posts.Select(p => JsonSerializer.Deserialize<List<Vendas>>(p)).ToList();
        Assert.Equal(new[] { 2, 2, 1 }, paginas.Select(p => p.Count));
        var vendas = paginas.SelectMany(p => p).ToDictionary(v => v.NumeroUnicoErp);
        // NSUs keep only their digits: "12-34 A5" gives 12345, and a blank NSU gives ten zeros.
        Assert.Equal(("12345", "0000000000"), (vendas["1"].Nsu, vendas["2"].Nsu));
        // Sale 3 has an E-prefixed NSU and a matching end-to-end row. Its form therefore becomes
        // PI, its order number E2E-PEDIDO, and its NSU loses the E and is cut to the first 20 of
        // the 33 digits. Sale 4, with a plain NSU and no such row, keeps XX and gets no order
        // number.
        Assert.Equal(("PI", "E2E-PEDIDO", pix[..20]), (vendas["3"].IdFormaPagamento, vendas["3"].NumeroPedido, vendas["3"].Nsu));
        Assert.Equal(("XX", null), (vendas["4"].IdFormaPagamento, vendas["4"].NumeroPedido));
        Assert.False(vendas.ContainsKey("6") || vendas.ContainsKey("PIX-7"));
        // Each skipped sale leaves one log row: sale 6 under its card id, and PIX-7 with no card
        // id at all.
        Assert.Equal(1L, await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ID_CARTAO = 6 AND ERRO LIKE 'Falha ao extrair o cartão%'"));
        Assert.Equal(1L, await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ID_CARTAO IS NULL AND ERRO LIKE 'Falha ao extrair o cartão%'"));
        // Skipped sales do not stop the header from being marked sent.
        Assert.True(await One<bool>("SELECT EXTRAIDOEQUALS FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE ID_CABECALHO = @cabecalho", new { cabecalho }));
    }

    [Fact]
    public async Task Send_counts_only_posted_pages_and_sends_a_header_with_a_failed_page_again()
    {
        await fx.Reset();
        // Three sales with a page size of 2 make pages [1, 2] and [3]. Falhas = { 1 } fails the
        // first post of the first run.
        var cabecalho = await Header("T00001", Today, enviado: false);
        fx.WriteJson("T00001", Today, Venda("1", "1"), Venda("2", "2"), Venda("3", "3"));
        var captura = new Captura { Falhas = { 1 } };
        using var host = fx.HostOn(Catalog, s => s.AddSingleton<IRestDataService>(captura), "--AppSettings:TransacoesRequestEquals=2");
        var envio = host.Services.GetRequiredService<IEnvioEqualsService>();
        const string Cabecalho = "SELECT EXTRAIDOEQUALS, QTDE_TOTAL, VALOR_TOTAL FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE ID_CABECALHO = @cabecalho";

        await envio.EnviarExtracoesEquals();

        // Only the second page got through, so the header stays unsent and its totals count that
        // page alone: 1 sale, 10.
        Assert.Single(captura.Posts);
        Assert.Equal((false, 1, 10m), await One<(bool, int, decimal)>(Cabecalho, new { cabecalho }));
        Assert.Contains("falha de rede", await One<string>("SELECT ERRO FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ID_CABECALHO = @cabecalho", new { cabecalho }));

        await envio.EnviarExtracoesEquals();

        // The second run sends the whole file again as pages of 2 and 1, after the single page of
        // the first run. The totals end at 3 sales and 30, not 4 and 40, so the page posted twice
        // is not counted twice.
        Assert.Equal(new[] { 1, 2, 1 }, captura.Posts.Select(p => JsonSerializer.Deserialize<List<Vendas>>(p).Count));
        Assert.Equal((true, 3, 30m), await One<(bool, int, decimal)>(Cabecalho, new { cabecalho }));
    }

    [Fact]
    public async Task Send_with_a_wrong_token_is_logged_asking_to_check_it()
    {
        await fx.Reset();
        await Header("T00001", Today, enviado: false);
        fx.WriteJson("T00001", Today, Venda("1", "1"));
        // With a wrong token, the log row is expected to ask for the token to be checked and to
        // carry 401, and the header stays unsent.
        using var host = fx.Host("--AppSettings:Token=Basic errado");

        await host.Services.GetRequiredService<IEnvioEqualsService>().EnviarExtracoesEquals();

        var erro = await One<string>("SELECT ERRO FROM CTB_CHEQUE_CARTAO_EQUALS_LOG");
        Assert.Contains("verifique o Token", erro);
        Assert.Contains("401", erro);
        Assert.False(await One<bool>("SELECT EXTRAIDOEQUALS FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO"));
    }

    [Fact]
    public async Task Json_of_a_period_with_a_missing_day_is_refused()
    {
        await fx.Reset();
        // Only yesterday's file exists for a header running from yesterday to today, so reading
        // its JSON must fail with the "Período em processamento" message.
        fx.WriteJson("T00001", Today.AddDays(-1), Venda("1", "1"));
        using var host = fx.Host();
        var cabecalho = new CabecalhoEO { CodFilial = "T00001", DataInicial = Today.AddDays(-1), DataFinal = Today };

        var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Services.GetRequiredService<ICabecalhoService>().ObterJSon(cabecalho));
        Assert.StartsWith("Período em processamento", erro.Message);
    }

    /// <summary>The host runs under faketime at the given hour; the send cycle purges old logs only in its window.</summary>
    [Theory]
    [InlineData("00:31", 0L)]
    [InlineData("00:40", 1L)]
    public async Task Old_logs_are_purged_only_between_00_30_and_00_35(string hora, long restantes)
    {
        await fx.Reset();
        // The row is 100 days old, well past DiasExpurgoLog=60, so only the clock window decides:
        // at 00:31 it is purged, at 00:40 it stays.
        await Exec("INSERT INTO CTB_CHEQUE_CARTAO_EQUALS_LOG (DATA_LOG, ERRO) VALUES (DATEADD(DAY, -100, GETDATE()), 'antigo')");
        // faketime starts the built service at the given hour of tomorrow's date, and the "@" lets
        // the faked clock run on from there. The fixture's arguments for Catalog come with a
        // 60-day log limit and the Pix jobs switched off. FAKETIME_DONT_FAKE_MONOTONIC keeps the
        // monotonic clock real, so waits and timers inside the service run at normal pace.
        var inicio = new ProcessStartInfo("faketime", new[] { "-f", $"@{Today.AddDays(1):yyyy-MM-dd} {hora}:00", "dotnet", "Beltaro.Erp.Equals.Services.dll" }
            .Concat(fx.Args(Catalog, new[] { "--AppSettings:DiasExpurgoLog=60", "--AppSettings:ExecutaPixPagarme=false" })))
        { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, Environment = { ["FAKETIME_DONT_FAKE_MONOTONIC"] = "1" } };
        using var servico = Process.Start(inicio);
        try
        {
            using var prazo = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            string linha;
            // Reads the service's output until the line that ends the purge of extractions
            // appears, or until output ends. After two minutes ReadLineAsync is cancelled and
            // throws, which fails the test.
            while ((linha = await servico.StandardOutput.ReadLineAsync(prazo.Token)) != null && !linha.Contains("Finalizando o Expurgo das Extrações Efetuadas")) { }
            // A null line means the output ended without reaching the purge.
            Assert.NotNull(linha);
        }
        finally
        {
            // Kills the whole tree, the faketime process and the dotnet service under it, even
            // when the wait failed.
            servico.Kill(true);
        }

        Assert.Equal(restantes, await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ERRO = 'antigo'"));
    }

    [Fact]
    public async Task Pix_order_is_built_with_customer_defaults_cents_phones_and_metadata()
    {
        await fx.Reset();
        // One pending order with a document and items. Its Pix post is captured and parsed back
        // into an Order.
        var id = await Qr("11122233344", itens: true);
        var captura = new Captura();
        using var host = fx.HostOn(Catalog, s => s.AddSingleton<IRestDataService>(captura));

        await host.Services.GetRequiredService<IEnvioPixPagarMeService>().EnviarPix();

        var pedido = JsonSerializer.Deserialize<Order>(captura.Posts.Single());
        var (cliente, endereco, pagamento) = (pedido.Customer, pedido.Customer.Address, pedido.Payments.Single());
        // The code is the order id. The e-mail, address and phones are expected to be filled with
        // the customer defaults checked below.
        Assert.Equal((id.ToString(), "ana_teste@cliente.example", "11122233344"), (pedido.Code, cliente.Email, cliente.Document));
        Assert.Equal(("BR", "SP", "São Paulo", "01310100"), (endereco.Country, endereco.State, endereco.City, endereco.Zip_Code));
        Assert.Equal(("55", "21", "988887777"), (cliente.Phones.Mobile_Phone.Country_Code, cliente.Phones.Mobile_Phone.Area_Code, cliente.Phones.Mobile_Phone.Number));
        Assert.Equal(("55", "11", "30000000"), (cliente.Phones.Home_Phone.Country_Code, cliente.Phones.Home_Phone.Area_Code, cliente.Phones.Home_Phone.Number));
        // Amounts are in cents: the payment of 1999 (19.99) equals the items, 1249 + 750.
        Assert.Equal(1999, pagamento.Amount);
        Assert.Equal(new[] { 1249, 750 }, pedido.Items.Select(i => i.Amount));
        Assert.Equal(("11.111.111/0001-11", "TESTE UM", "QrBeltaro", "Beltaro POS"),
            (pagamento.Metadata.Cnpj, pagamento.Metadata.Loja, pagamento.Metadata.System, pagamento.Metadata.System_Pdv));
        // The captured answer is a pending order, yet the row is expected at status 2 with code
        // 200.
        Assert.Equal(((short)2, "200"), await One<(short, string)>("SELECT STATUS_ENVIO, STATUS_RETORNO FROM CTB_QR_BELTARO_ENVIADO WHERE ID_QR_BELTARO = @id", new { id }));
    }

    /// <summary>
    /// Both a wrong Pagar-me token and an endpoint on local port 9 must end at status 3. Each keeps
    /// the code read from the error (401 or 400) and an error starting with the Pagar-me failure
    /// text.
    /// </summary>
    [Theory]
    [InlineData("--AppSettings:TokenPagarme=errado", "401")]
    [InlineData("--AppSettings:EndPointPagarme=http://127.0.0.1:9/orders", "400")]
    public async Task Pix_send_failure_keeps_the_status_code_read_from_the_error(string setting, string codigo)
    {
        await fx.Reset();
        var id = await Qr("11122233344", itens: true);
        using var host = fx.Host(setting);

        await host.Services.GetRequiredService<IEnvioPixPagarMeService>().EnviarPix();

        var (status, retorno, erro) = await One<(short, string, string)>("SELECT STATUS_ENVIO, STATUS_RETORNO, ERRO FROM CTB_QR_BELTARO_ENVIADO WHERE ID_QR_BELTARO = @id", new { id });
        Assert.Equal(((short)3, codigo), (status, retorno));
        Assert.StartsWith("Falha ao enviar os Pagamentos ao Pagar-me", erro);
    }

    [Fact]
    public async Task Send_and_report_jobs_run_on_tables_without_the_optional_columns()
    {
        // Six optional columns are dropped from the compat catalog before its Reset. Every later
        // helper, the host and the queries all use that catalog.
        const string compat = "BELTARO_SVC_COMPAT";
        foreach (var (tabela, coluna) in new[] { ("CTB_CONTROLE_RELATORIO_EQUALS", "QUANTIDADE_TENTATIVAS"), ("CTB_CONTROLE_RELATORIO_EQUALS", "DATA_CRIACAO"),
            ("CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", "QTDE_TOTAL"), ("CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", "VALOR_TOTAL"),
            ("CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", "RETORNO_EQUALS"), ("CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", "DATA_ENVIO") })
            await Exec($"ALTER TABLE {tabela} DROP COLUMN IF EXISTS {coluna}", null, compat);
        await fx.Reset(compat);
        var dia = Today.AddDays(-2);
        // One sale two days ago, so the late extraction has a finished day to work on.
        await Card("T00001", 1, dia, 10m, "71", catalog: compat);
        using var host = fx.HostOn(compat, null);
        var relatorios = host.Services.GetRequiredService<IReportService>();

        // Each step works on what the step before left: the late extraction makes the header and
        // file, the send marks it sent, and CreateHeads opens report rows. StatusUpdate and
        // Download then take those rows to status 7 with their downloads, and ExpurgarCabecalhos
        // runs last.
        await host.Services.GetRequiredService<IExtratorVendasService>().ExecutarExtracaoAtrasada();
        await host.Services.GetRequiredService<IEnvioEqualsService>().EnviarExtracoesEquals();
        await relatorios.CreateHeads();
        await relatorios.StatusUpdate();
        await relatorios.Download();
        await relatorios.ExpurgarCabecalhos();

        // Without the optional columns the whole chain must succeed: the header is sent, both
        // report rows reach status 7, NSU 71 is downloaded twice, and no error is logged.
        Assert.True(await One<bool>("SELECT EXTRAIDOEQUALS FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", null, compat));
        Assert.Equal(new short[] { 7, 7 }, await Query<short>("SELECT STATUS_GERACAO FROM CTB_CONTROLE_RELATORIO_EQUALS", null, compat));
        Assert.Equal(2L, await One<long>("SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD WHERE NSU = 71", null, compat));
        Assert.Empty(await Query<string>("SELECT ERRO FROM CTB_CHEQUE_CARTAO_EQUALS_LOG", null, compat));
    }
}

/*
 * Test hosts are built from Program.CreateHostBuilder with command-line settings that point them
 * at a local SQL Server catalog, a per-fixture temp folder and the Equals endpoints. Tests call
 * Reset first to empty the tables and folders and seed fixed reference rows. They then add their
 * own rows through Card, Header, Qr or WriteJson. Run starts a single hosted worker and polls a
 * condition the test supplies until it holds. The Exec, Query and One helpers open a new
 * connection for every call and use Dapper with underscore-to-PascalCase mapping.
 */
using System.Data.SqlClient;
using System.Text.Json;
using Beltaro.Erp.Equals.Entity.Model;
using Dapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Beltaro.Erp.Equals.Services.Tests;

/// <summary>
/// Every test in the "services" collection shares one ServicesFixture, so the catalog and the
/// folder are shared too. Running those tests in parallel would let one Reset wipe rows another
/// test is still using.
/// </summary>
[CollectionDefinition("services", DisableParallelization = true)]
public class ServicesCollection : ICollectionFixture<ServicesFixture> { }

/// <summary>
/// Hosts built from Program's own registrations, run against the SQL Server and Equals stand-ins
/// (test.sh starts them and creates the catalogs), each test on rows of its own.
/// </summary>
public class ServicesFixture
{
    public const string Catalog = "BELTARO_SVC_TESTS";
    /// <summary>
    /// When the environment variable is unset, the fixed port after ?? is used, and Connection and
    /// Args then use it as well.
    /// </summary>
    public static readonly string SqlPort = Environment.GetEnvironmentVariable("SQLSTUB_PORT") ?? "41433";
    public static readonly string EqualsUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("EQUALSSTUB_PORT") ?? "45090");
    /// <summary>
    /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each fixture instance its own
    /// folder under the temp path.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "beltaro-svc-tests", Guid.NewGuid().ToString("N"));
    public string Saida => Path.Combine(Folder, "Saida");
    public string Expurgo => Path.Combine(Folder, "Expurgo");

    /// <summary>
    /// This global Dapper switch lets columns such as ID_CABECALHO map to properties such as
    /// IdCabecalho. It applies to every query in the process, not just this fixture's.
    /// </summary>
    public ServicesFixture() => DefaultTypeMap.MatchNamesWithUnderscores = true;

    public static string Connection(string catalog = Catalog) =>
        $"Data Source=127.0.0.1,{SqlPort}; Initial Catalog={catalog}; Uid=sa; pwd=beltaro; Timeout=15;";

    /// <summary>
    /// The test's own settings come after the defaults. With the command-line provider the last
    /// value for a key wins, so a test can override any default here.
    /// </summary>
    public string[] Args(string catalog, string[] settings) => new[]
    {
        "--ConnectionStrings:MSSQLConnection=" + Connection(catalog),
        "--AppSettings:PastaSaida=" + Saida, "--AppSettings:PastaExpurgo=" + Expurgo,
        "--AppSettings:SegundosIntervalo=1", "--AppSettings:MilisengundosEspera=10",
        "--AppSettings:EndPointVendas=" + EqualsUrl + "/api-venda-interna/transacoes",
        "--AppSettings:EndPointSolicitarRelatorio=" + EqualsUrl + "/api/retornos/geracao",
        "--AppSettings:EndPointStatusRelatorio=" + EqualsUrl + "/api/retornos",
        "--AppSettings:EndPointDownloadRelatorio=" + EqualsUrl + "/api/retornos/download",
        "--AppSettings:EndPointPagarme=" + EqualsUrl + "/core/v5/orders",
    }.Concat(settings).ToArray();

    public IHost Host(params string[] settings) => HostOn(Catalog, null, settings);

    /// <summary>
    /// Host passes a null replace. The ConfigureServices callback is added after Program's builder
    /// is set up, so services registered in replace come later and win when one service is
    /// resolved.
    /// </summary>
    public IHost HostOn(string catalog, Action<IServiceCollection> replace, params string[] settings) =>
        Program.CreateHostBuilder(Args(catalog, settings)).ConfigureServices(s => replace?.Invoke(s)).Build();

    /// <summary>Starts one hosted worker of the host, waits for its job to show, stops it.</summary>
    public static async Task Run<T>(IHost host, Func<Task<bool>> done) where T : IHostedService
    {
        // Only the requested worker is started, not the whole host, so other hosted services stay
        // idle. Single throws unless exactly one IHostedService of type T is registered.
        var worker = host.Services.GetServices<IHostedService>().OfType<T>().Single();
        await worker.StartAsync(default);
        try
        {
            // The loop polls at most 240 times with 250 ms between tries, which is about one
            // minute, and stops as soon as done returns true.
            for (var i = 0; i < 240 && !await done(); i++) await Task.Delay(250);
        }
        finally
        {
            // The worker is stopped even when done throws, so a failing test does not leave a loop
            // running.
            await worker.StopAsync(default);
        }
        // done is checked once more after the stop, so a job that finished during shutdown still
        // passes.
        Assert.True(await done(), typeof(T).Name + " did not finish its job");
    }

    public static async Task Exec(string sql, object p = null, string catalog = Catalog)
    {
        using var c = new SqlConnection(Connection(catalog));
        await c.ExecuteAsync(sql, p);
    }

    public static async Task<List<T>> Query<T>(string sql, object p = null, string catalog = Catalog)
    {
        using var c = new SqlConnection(Connection(catalog));
        return (await c.QueryAsync<T>(sql, p)).ToList();
    }

    /// <summary>
    /// Single throws unless the query returns exactly one row. The insert helpers rely on this to
    /// read back the single generated id.
    /// </summary>
    public static async Task<T> One<T>(string sql, object p = null, string catalog = Catalog) => (await Query<T>(sql, p, catalog)).Single();

    /// <summary>Empties the catalog and the folders, then adds two stores, a card and a Pix acquirer, two customers and the report ids.</summary>
    public async Task Reset(string catalog = Catalog)
    {
        // The whole folder is deleted recursively. Only Saida is then recreated (which also
        // creates Folder); Expurgo is left for the code under test to create.
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Directory.CreateDirectory(Saida);
        foreach (var table in new[] { "CTB_QR_BELTARO_ENVIADO_CONSUMIDOR", "CTB_QR_BELTARO_ENVIADO_ITENS", "CTB_QR_BELTARO_ENVIADO_PAGAMENTO",
            "CTB_QR_BELTARO_ENVIADO", "CTB_CHEQUE_CARTAO_ENVIADO", "CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO", "CTB_CHEQUE_CARTAO",
            "CTB_CHEQUE_CARTAO_EQUALS_LOG", "EQUALS_EVENTOS_LOG", "CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD", "CTB_CONTROLE_RELATORIO_EQUALS",
            "LOJA_VENDA_PRODUTO", "PARAMETROS", "CLIENTES_VAREJO", "LOJAS_VAREJO", "FILIAIS", "ADMINISTRADORAS_CARTAO" })
            await Exec("DELETE FROM " + table, null, catalog);
        // The seed rows are two branches, each with a store linked by the FILIAL name, and two
        // card administrators. Administrator 1 uses form CR with a null MODALIDADE_QR, and
        // administrator 4 has MODALIDADE_QR 4. There is one retail customer and two report
        // parameters; the value 12 matches the idMovFinanCfg sent by ReportAtEquals.
        await Exec(@"INSERT INTO FILIAIS (FILIAL, COD_FILIAL, CGC_CPF) VALUES ('TESTE UM', 'T00001', '11.111.111/0001-11'), ('TESTE DOIS', 'T00002', '22.222.222/0001-22');
            INSERT INTO LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) VALUES ('L00001', 'TESTE UM'), ('L00002', 'TESTE DOIS');
            INSERT INTO ADMINISTRADORAS_CARTAO (CODIGO_ADMINISTRADORA, ADMINISTRADORA, ID_ADQUIRENTE, ID_BANDEIRA, FORMA_PAGAMENTO, MODALIDADE_QR)
                VALUES (1, 'CREDITO', 1, 1, 'CR', NULL), (4, 'PIX', 9, 99, 'XX', 4);
            INSERT INTO CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC, CEP, DDD_CELULAR, CELULAR)
                VALUES ('TC1', 'ANA TESTE', '111.222.333-44', '01310-100', '21', '988887777');
            INSERT INTO PARAMETROS (PARAMETRO, VALOR_ATUAL) VALUES ('EQUALS_ID_RELATORIO_VEN', '12'), ('EQUALS_ID_RELATORIO_FIN', '13')", null, catalog);
    }

    /// <summary>
    /// Each call inserts one card row with ITEM 1 and fixed authorization, transaction and locator
    /// values. VENDA_DOCUMENTO is built from the entry number, so lancamento 7 gives "V7".
    /// Administrator 1 is the default.
    /// </summary>
    public static Task Card(string filial, int lancamento, DateTime data, decimal valor, string nsu, int administradora = 1,
        string consumidor = null, string catalog = Catalog) =>
        Exec(@"INSERT INTO CTB_CHEQUE_CARTAO (COD_FILIAL, LANCAMENTO, ITEM, DATA_EMISSAO, INDICA_CARTAO, CODIGO_ADMINISTRADORA, VALOR, NSU,
                   AUTORIZACAO, ID_TRANSACAO, LOCALIZADOR, VENDA_DOCUMENTO, CODIGO_CONSUMIDOR)
               VALUES (@filial, @lancamento, 1, @data, 1, @administradora, @valor, @nsu, 'AUT1', 'TID1', 'LOC1', @documento, @consumidor)",
            new { filial, lancamento, data, administradora, valor, nsu, documento = "V" + lancamento, consumidor }, catalog);

    /// <summary>
    /// The header covers a single day with a count of 1 and its flags already set. Only
    /// EXTRAIDOEQUALS varies with enviado. The new ID_CABECALHO comes back through One.
    /// </summary>
    public static async Task<long> Header(string filial, DateTime data, bool enviado, string catalog = Catalog) =>
        await One<long>(@"INSERT INTO CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO (COD_FILIAL, DATA_INICIAL, DATA_FINAL, QTDE_CHEQUE_CARTAO, VALIDO, GERADOEXTRACT, GERADOJSON, EXTRAIDOEQUALS)
                          VALUES (@filial, @data, @data, 1, 1, 1, 1, @enviado) RETURNING ID_CABECALHO", new { filial, data, enviado }, catalog);

    /// <summary>A pending QR sale with its consumer, payment and (or not) two items.</summary>
    public static async Task<long> Qr(string documento, bool itens, string catalog = Catalog)
    {
        // Every sale is dated now and tied to the seeded branch T00001 and its CNPJ.
        var id = await One<long>(@"INSERT INTO CTB_QR_BELTARO_ENVIADO (DATA_EMISSAO, STATUS_ENVIO, CNPJ_LOJA, FILIAL, COD_FILIAL)
                                   VALUES (GETDATE(), 1, '11.111.111/0001-11 ', 'TESTE UM', 'T00001') RETURNING ID_QR_BELTARO", null, catalog);
        // The payment of 19.99 equals the two optional items, 12.49 + 7.50, so a sale with items
        // is consistent.
        await Exec(@"INSERT INTO CTB_QR_BELTARO_ENVIADO_CONSUMIDOR (ID_QR_BELTARO, NOME, DOCUMENTO, TIPO_DOCUMENTO, CEP, DDD_CELULAR, CELULAR)
                         VALUES (@id, 'ANA TESTE', @documento, 'CPF', '01310-100', '21', '988887777');
                     INSERT INTO CTB_QR_BELTARO_ENVIADO_PAGAMENTO (ID_QR_BELTARO, VALOR) VALUES (@id, 19.99)", new { id, documento }, catalog);
        // With itens false the sale keeps its consumer and payment but has no item rows.
        if (itens)
            await Exec(@"INSERT INTO CTB_QR_BELTARO_ENVIADO_ITENS (ID_QR_BELTARO, VALOR, DESCRICAO, QTDE, CODIGO_LOJA)
                         VALUES (@id, 12.49, 'CAMISETA', 1, 'P1'), (@id, 7.50, 'MEIA', 1, 'P2')", new { id }, catalog);
        return id;
    }

    /// <summary>The extraction's JSON file of a branch and day.</summary>
    public string Json(string filial, DateTime data) => Path.Combine(Saida, filial, data.ToString("yyyyMM"), $"{filial}_{data:yyyy-MM-dd}.json");

    /// <summary>
    /// For store L00001 the path is Saida/L00001/&lt;yyyyMM&gt;/L00001_&lt;yyyy-MM-dd&gt;.json. Any
    /// existing file at that path is overwritten.
    /// </summary>
    public void WriteJson(string filial, DateTime data, params ExtratorVendaEO[] vendas)
    {
        // The month folder is created first because File.WriteAllText does not create missing
        // directories.
        Directory.CreateDirectory(Path.GetDirectoryName(Json(filial, data)));
        File.WriteAllText(Json(filial, data), JsonSerializer.Serialize(vendas));
    }

    /// <summary>
    /// Data is today's date in yyyyMMdd form. Each sale is one installment of 10 at store L00001,
    /// and only number, NSU, form and brand vary.
    /// </summary>
    public static ExtratorVendaEO Venda(string numero, string nsu, string forma = "CR", string bandeira = "1") => new()
    {
        IDEstabelecimentoERP = "L00001", Data = DateTime.Today.ToString("yyyyMMdd"), NumeroUnicoERP = numero, NumeroUnicoNegocioLocalizado = "LOC",
        IDTransacao = "TID", Autorizacao = "AUT", NSU = nsu, Parcelas = 1, IDAdquirente = "1", IDBandeira = bandeira, IDFormaDePagamento = forma, Valor = 10m
    };

    /// <summary>Sales received by the Equals stand-in for a day and establishment, then a report of them; returns the report id.</summary>
    public static async Task<long> ReportAtEquals(IHost host, DateTime data, string estabelecimento, int vendas)
    {
        // The host's own IRestDataService is used, so the posts go through the same client the
        // application uses.
        var rest = host.Services.GetRequiredService<Beltaro.Erp.Equals.Domain.Abstraction.Service.IRestDataService>();
        // When vendas is 0 the posting is skipped and the report covers no sales. For vendas 3,
        // the numbers and NSUs are 5001 to 5003, the authorizations are A1 to A3 and the values
        // are 1 to 3.
        if (vendas > 0)
            await rest.Post(EqualsUrl + "/api-venda-interna/transacoes", JsonSerializer.Serialize(Enumerable.Range(1, vendas).Select(i => new Vendas
            {
                IdEstabelecimentoErp = estabelecimento, Data = data.ToString("yyyy-MM-dd"), NumeroUnicoErp = (5000 + i).ToString(),
                Nsu = (5000 + i).ToString(), Autorizacao = "A" + i, Parcelas = 1, IdAdquirente = 1, IdBandeira = 1, IdFormaPagamento = "CR", Valor = i
            })));
        // The invariant culture keeps the slashes in dd/MM/yyyy whatever the machine's culture.
        // The same day is sent as both the start and the end of the period.
        var dia = data.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        var retorno = await rest.Post(EqualsUrl + "/api/retornos/geracao", JsonSerializer.Serialize(new
        {
            idMovFinanCfg = 12, dataMovimentacaoInicial = dia, dataMovimentacaoFinal = dia, filtroEstabelecimentos = new[] { estabelecimento }
        }));
        // The id is read from the top-level "id" property of the response. Parsing throws if that
        // property is missing or is not an integer.
        return JsonDocument.Parse(retorno).RootElement.GetProperty("id").GetInt64();
    }
}

/*
 * Drives each hosted worker of the Services once, in a host built by the shared ServicesFixture,
 * and checks what it leaves in the tables and the output folders. Each test resets the fixture's
 * data, seeds cards, headers, report rows or orders through the statically imported helpers, and
 * builds a host with fx.Host, passing command-line style settings where a test needs them. It then
 * hands Run the worker type with an async condition over files and tables that marks the work as
 * done, and reads rows back with One and Query for the asserts. The "services" collection keeps
 * these tests from running in parallel with others that share the fixture and its database.
 */
using System.Text.Json;
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Beltaro.Erp.Equals.Entity.Model;
using Beltaro.Erp.Equals.Workers;
using Microsoft.Extensions.DependencyInjection;
using static Beltaro.Erp.Equals.Services.Tests.ServicesFixture;

namespace Beltaro.Erp.Equals.Services.Tests;

/// <summary>
/// One test per hosted worker of the Services, run as Program joins it, against the stand-ins.
/// </summary>
[Collection("services")]
public class JobTests(ServicesFixture fx)
{
    /// <summary>
    /// Read once when the class is first used, so in a run that crosses midnight every test keeps
    /// the earlier date, both for seeding and for its asserts.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// Five sales over four branch-day pairs: T00001 today (NSUs 111 and 222), T00002 today, T00001
    /// three days ago and T00002 two days ago, the last on a day that already has an unsent header.
    /// One JSON file and one GERADOJSON header are expected per pair, four in all.
    /// </summary>
    [Fact]
    public async Task Extraction_writes_a_header_and_json_file_per_branch_and_day()
    {
        await fx.Reset();
        await Card("T00001", 1, Today, 10.50m, "111");
        await Card("T00001", 2, Today, 20m, "222");
        await Card("T00002", 3, Today, 30m, "333");
        await Card("T00001", 4, Today.AddDays(-3), 40m, "444");
        // A header of two days ago, generated but not sent, whose till got a new sale: a reversal.
        await Header("T00002", Today.AddDays(-2), enviado: false);
        await Card("T00002", 5, Today.AddDays(-2), 50m, "555");
        var criados = new List<string>();
        // Records the name of every file created in the output folder. The lock is needed because
        // the watcher raises Created on thread-pool threads. The list lets the test see the
        // semaphore file, which must be gone again by the end.
        using var watcher = new FileSystemWatcher(fx.Saida) { EnableRaisingEvents = true };
        watcher.Created += (_, e) => { lock (criados) criados.Add(e.Name); };
        using var host = fx.Host();

        // The work counts as done once the reversal day's file exists and all four headers are
        // flagged, which holds only after the till of two days ago has been processed as well.
        await Run<ExtratorVendasWorker>(host, async () => File.Exists(fx.Json("T00002", Today.AddDays(-2)))
            && await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE GERADOJSON = 1") == 4);

        // Today's T00001 file must hold only its two sales of today. NSU 444, three days old, goes
        // to that day's own file, which the next assert checks.
        var linhas = JsonSerializer.Deserialize<List<ExtratorVendaEO>>(File.ReadAllText(fx.Json("T00001", Today)));
        Assert.Equal(new[] { "111", "222" }, linhas.Select(l => l.NSU).OrderBy(n => n));
        Assert.True(File.Exists(fx.Json("T00002", Today)) && File.Exists(fx.Json("T00001", Today.AddDays(-3))));
        Assert.Contains("Semaforo.start", criados);
        Assert.False(File.Exists(Path.Combine(fx.Saida, "Semaforo.start")));
        // Exactly one event log row is expected for the extraction, and one log row about the
        // 2.0.0 version upgrade.
        Assert.Equal(1L, await One<long>("SELECT COUNT(*) FROM EQUALS_EVENTOS_LOG WHERE TIPO = 'Extração'"));
        Assert.Equal(1L, await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_EQUALS_LOG WHERE ERRO LIKE 'Subida da versão 2.0.0%'"));
    }

    /// <summary>
    /// T00001 sells 10, 20 and 30 today (NSUs 101 to 103) and T00002 sells 5. With
    /// TransacoesRequestEquals=2, the three T00001 sales go out as pages of 2 and 1.
    /// </summary>
    [Fact]
    public async Task Send_posts_the_files_page_by_page_and_archives_old_sent_files()
    {
        await fx.Reset();
        for (var i = 1; i <= 3; i++) await Card("T00001", i, Today, 10m * i, "10" + i);
        await Card("T00002", 4, Today, 5m, "104");
        var antigo = Today.AddDays(-20);
        // A sent header with its file dated 20 days back, and an archived file dated 200 days
        // back. The first file is expected to move into the purge folder under its yyyyMM month,
        // and the second to be deleted.
        await Header("T00001", antigo, enviado: true);
        fx.WriteJson("T00001", antigo);
        File.SetLastWriteTime(fx.Json("T00001", antigo), antigo);
        var arquivado = Path.Combine(fx.Expurgo, "T00001", "200001", "T00001_2000-01-01.json");
        Directory.CreateDirectory(Path.GetDirectoryName(arquivado));
        File.WriteAllText(arquivado, "[]");
        File.SetLastWriteTime(arquivado, Today.AddDays(-200));
        using var host = fx.Host("--AppSettings:TransacoesRequestEquals=2");
        // Extraction is run directly first, so that today's JSON files exist before the send
        // worker starts.
        await host.Services.GetRequiredService<IExtratorVendasService>().ExecutarExtracao();

        // The work counts as done when both of today's headers, T00001 and T00002, are marked
        // sent.
        await Run<EnvioEqualsWorker>(host, async () =>
            await One<long>("SELECT COUNT(*) FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE EXTRAIDOEQUALS = 1 AND DATA_INICIAL = @Today", new { Today }) == 2);

        var (qtde, valor, retorno, envio) = await One<(int, decimal, string, DateTime?)>(
            "SELECT QTDE_TOTAL, VALOR_TOTAL, RETORNO_EQUALS, DATA_ENVIO FROM CTB_CHEQUE_CARTAO_ENVIADO_CABECALHO WHERE COD_FILIAL = 'T00001' AND DATA_INICIAL = @Today", new { Today });
        // 3 sales totalling 10 + 20 + 30 = 60. The stored answer must hold "recebidas":1 and a
        // send date must be set.
        Assert.Equal((3, 60m), (qtde, valor));
        Assert.Contains("\"recebidas\":1", retorno);
        Assert.NotNull(envio);
        Assert.True(File.Exists(Path.Combine(fx.Expurgo, "T00001", antigo.ToString("yyyyMM"), Path.GetFileName(fx.Json("T00001", antigo)))));
        Assert.False(File.Exists(fx.Json("T00001", antigo)) || File.Exists(arquivado));
        Assert.Equal(1L, await One<long>("SELECT COUNT(*) FROM EQUALS_EVENTOS_LOG WHERE TIPO = 'Envio Equals'"));
    }

    /// <summary>
    /// Day -2 has sent headers for both branches, while day -3 has one unsent header, so only day
    /// -2 counts as finished. Two report ids, 12 and 13, are expected to get one control row each
    /// for that day.
    /// </summary>
    [Fact]
    public async Task Report_heads_ask_equals_once_per_finished_day_and_report_id()
    {
        await fx.Reset();
        var dia = Today.AddDays(-2);
        var incompleto = Today.AddDays(-3);
        await Header("T00001", dia, enviado: true);
        await Header("T00002", dia, enviado: true);
        await Header("T00001", incompleto, enviado: true);
        await Header("T00002", incompleto, enviado: false);
        using var host = fx.Host();

        await Run<ReportHeadWorker>(host, async () => await One<long>("SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS") == 2);
        // A second CreateHeads after the worker must add nothing: the asserts still find exactly
        // two rows, so each finished day and report id is asked for only once.
        await host.Services.GetRequiredService<IReportService>().CreateHeads();

        var relatorios = await Query<(long IdRelatorio, DateTime DataIni, long? IdGeracao, short Status, int Tentativas)>(
            "SELECT ID_RELATORIO, DATA_INI, ID_GERACAO, STATUS_GERACAO, QUANTIDADE_TENTATIVAS FROM CTB_CONTROLE_RELATORIO_EQUALS ORDER BY ID_RELATORIO");
        Assert.Equal(new long[] { 12, 13 }, relatorios.Select(r => r.IdRelatorio));
        // Each row covers day -2, has a generation id above 0, status 1 and no attempts yet.
        Assert.All(relatorios, r => Assert.Equal((dia, true, (short)1, 0), (r.DataIni, r.IdGeracao > 0, r.Status, r.Tentativas)));
    }

    [Fact]
    public async Task Status_follows_each_report_at_equals_and_gives_up_after_the_attempts()
    {
        await fx.Reset();
        // TentativasEnvioRelatorio=3 caps the attempts, and DiasExpurgoCabecalho=10 sets the age
        // past which control rows are purged. Two reports are set up through ReportAtEquals, one
        // with 3 sales and one with none.
        using var host = fx.Host("--AppSettings:TentativasEnvioRelatorio=3", "--AppSettings:DiasExpurgoCabecalho=10");
        var pronto = await ReportAtEquals(host, new DateTime(2001, 1, 10), "TST4", vendas: 3);
        var semVendas = await ReportAtEquals(host, new DateTime(2001, 1, 11), "TST4", vendas: 0);
        // Four control rows: pronto at status 1 with 0 attempts, semVendas at status 1 with 2
        // attempts, and two rows at status 4, one created 40 days ago and one now. Only the
        // 40-day-old row is past the 10-day limit, hence the wait for 3 rows.
        await Exec(@"INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS (ID_RELATORIO, DATA_INI, DATA_FIM, ID_GERACAO, STATUS_GERACAO, QUANTIDADE_TENTATIVAS, DATA_CRIACAO) VALUES
            (12, '20010110', '20010110', @pronto, 1, 0, GETDATE()), (12, '20010111', '20010111', @semVendas, 1, 2, GETDATE()),
            (12, '20010101', '20010101', 1, 4, 3, DATEADD(DAY, -40, GETDATE())), (12, '20010102', '20010102', 2, 4, 3, GETDATE())", new { pronto, semVendas });

        // The work counts as done once no row is left in status 1 or 2 and the old row has been
        // purged.
        await Run<ReportStatusWorker>(host, async () => await One<long>("SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE STATUS_GERACAO IN (1, 2)") == 0
            && await One<long>("SELECT COUNT(*) FROM CTB_CONTROLE_RELATORIO_EQUALS") == 3);

        var linhas = await Query<(long IdGeracao, short Status, int Paginas, int Tentativas, string Obs)>(
            "SELECT ID_GERACAO, STATUS_GERACAO, QUANTIDADE_PAGINAS, QUANTIDADE_TENTATIVAS, OBS FROM CTB_CONTROLE_RELATORIO_EQUALS ORDER BY DATA_INI");
        // Ordered by DATA_INI, linhas[0] is the 2001-01-02 row with generation id 2, which shows
        // that the 2001-01-01 row (id 1) was the one removed.
        Assert.Equal(2L, linhas[0].IdGeracao);
        // pronto reaches status 3 with 2 pages after 1 attempt. semVendas starts at 2 attempts, so
        // one more reaches the limit of 3; it ends at status 4 with a note naming the 3 attempts.
        Assert.Equal((pronto, (short)3, 2, 1), (linhas[1].IdGeracao, linhas[1].Status, linhas[1].Paginas, linhas[1].Tentativas));
        Assert.Equal((semVendas, (short)4, 3), (linhas[2].IdGeracao, linhas[2].Status, linhas[2].Tentativas));
        Assert.Contains("3 tentativas", linhas[2].Obs);
    }

    [Fact]
    public async Task Download_stores_every_page_of_finished_reports()
    {
        await fx.Reset();
        using var host = fx.Host();
        // A report of 3 sales for TST5, plus a control row already at status 3 with 2 pages. The
        // worker is expected to bring that row to status 7 and store NSUs 5001 to 5003 under it.
        var id = await ReportAtEquals(host, new DateTime(2001, 1, 12), "TST5", vendas: 3);
        var controle = await One<long>(@"INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS (ID_RELATORIO, DATA_INI, DATA_FIM, ID_GERACAO, STATUS_GERACAO, QUANTIDADE_PAGINAS, QUANTIDADE_TENTATIVAS)
                                         VALUES (12, '20010112', '20010112', @id, 3, 2, 1) RETURNING ID_CONTROLE_RELATORIO", new { id });

        await Run<ReportDownloadWorker>(host, async () =>
            await One<short>("SELECT STATUS_GERACAO FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE ID_CONTROLE_RELATORIO = @controle", new { controle }) == 7);

        var registros = await Query<(long Controle, long? Nsu, string Estabelecimento)>(
            "SELECT ID_CONTROLE_RELATORIO, NSU, ESTABELECIMENTOERP FROM CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD ORDER BY NSU");
        Assert.Equal(new long?[] { 5001, 5002, 5003 }, registros.Select(r => r.Nsu));
        Assert.All(registros, r => Assert.Equal((controle, "TST5"), (r.Controle, r.Estabelecimento)));
    }

    [Fact]
    public async Task Pix_extraction_creates_a_pending_order_per_qr_sale()
    {
        await fx.Reset();
        // Two cards with administradora 4 and consumer TC1 (79.80 today, 30 yesterday) and a 15
        // card with neither. Only the first two are expected to become orders.
        await Card("T00001", 1, Today, 79.80m, "E2E1", administradora: 4, consumidor: "TC1");
        await Card("T00001", 2, Today.AddDays(-1), 30m, "E2E2", administradora: 4, consumidor: "TC1");
        await Card("T00001", 3, Today, 15m, "999");
        // Ticket V1 sums 2 × 24.90 + 30.00 = 79.80 over two items, and V2 is one item of 30.00,
        // matching the two card values. The expected orders therefore carry 2 and 1 items, both
        // pending (status 1) for ANA TESTE.
        await Exec(@"INSERT INTO LOJA_VENDA_PRODUTO (CODIGO_FILIAL, TICKET, ITEM, PRODUTO, DESC_PRODUTO, QTDE, PRECO_LIQUIDO) VALUES
            ('L00001', 'V1', 1, 'P1', 'CAMISETA', 2, 24.90), ('L00001', 'V1', 2, 'P2', 'MEIA', 1, 30.00), ('L00001', 'V2', 1, 'P3', 'BONE', 1, 30.00)");
        using var host = fx.Host();

        await Run<ExtratorPixPagarMeWorker>(host, async () => await One<long>("SELECT COUNT(*) FROM CTB_QR_BELTARO_ENVIADO") == 2);

        var pedidos = await Query<(short Status, string Filial, long Itens, decimal Valor, string Nome)>(@"SELECT q.STATUS_ENVIO, q.COD_FILIAL,
                (SELECT COUNT(*) FROM CTB_QR_BELTARO_ENVIADO_ITENS i WHERE i.ID_QR_BELTARO = q.ID_QR_BELTARO), p.VALOR, c.NOME
            FROM CTB_QR_BELTARO_ENVIADO q JOIN CTB_QR_BELTARO_ENVIADO_PAGAMENTO p ON p.ID_QR_BELTARO = q.ID_QR_BELTARO
                JOIN CTB_QR_BELTARO_ENVIADO_CONSUMIDOR c ON c.ID_QR_BELTARO = q.ID_QR_BELTARO ORDER BY p.VALOR");
        Assert.Equal(new[] { ((short)1, "T00001", 1L, 30m, "ANA TESTE"), ((short)1, "T00001", 2L, 79.80m, "ANA TESTE") }, pedidos);
    }

    [Fact]
    public async Task Pix_send_posts_each_pending_order_and_records_the_answer()
    {
        await fx.Reset();
        // Three pending orders: one complete, one with no customer document and one with no items.
        var completo = await Qr("11122233344", itens: true);
        var semDocumento = await Qr(null, itens: true);
        var semItens = await Qr("11122233344", itens: false);
        using var host = fx.Host();

        await Run<EnvioPixPagarMeWorker>(host, async () => await One<long>("SELECT COUNT(*) FROM CTB_QR_BELTARO_ENVIADO WHERE STATUS_ENVIO = 1") == 0);

        var r = (await Query<(long Id, short Status, string Retorno, string Erro)>("SELECT ID_QR_BELTARO, STATUS_ENVIO, STATUS_RETORNO, ERRO FROM CTB_QR_BELTARO_ENVIADO"))
            .ToDictionary(x => x.Id);
        // A 200 answer gives status 2 and no error. The 422 refusal for the missing document also
        // ends at status 2, but keeps the code and an error naming the document. The order without
        // items ends at status 3 with a message carrying its id.
        Assert.Equal(((short)2, "200", null), (r[completo].Status, r[completo].Retorno, r[completo].Erro));
        Assert.Equal(((short)2, "422"), (r[semDocumento].Status, r[semDocumento].Retorno));
        Assert.Contains("document", r[semDocumento].Erro);
        Assert.Equal(((short)3, $"Não foram encontrados itens para o pedido ID_QR_BELTARO: {semItens}."), (r[semItens].Status, r[semItens].Erro));
    }
}

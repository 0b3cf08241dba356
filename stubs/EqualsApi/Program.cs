// Stand-in for the Equals card-reconciliation web service and the Pagar-me orders API (neither can be reached
// here). It keeps in memory what it is sent (a restart resets it) and answers from that. Listens on
// 127.0.0.1:Port (appsettings.json; env EQUALSSTUB_PORT wins). Answer shapes (read by ReportService, RestDataService
// and the API's RelatorioEqualsController):
// auth    Equals paths: "Authorization: Basic <EqualsToken>"; /core/v5/*: "Basic base64(<PagarmeSecretKey>:)";
//         missing/wrong -> 401 {"mensagem":"Token inválido"}
// POST    /api-venda-interna/transacoes  [Vendas...] -> {"recebidas":n,"mensagem":"n vendas recebidas"}; a sale without
//         idEstabelecimentoErp, data (yyyy-MM-dd) or numeroUnicoErp -> 422 {"mensagem"}, whole page refused.
//         A sale sent again (same idEstabelecimentoErp + numeroUnicoErp) replaces the earlier one.
// POST    /api/retornos/geracao {"idMovFinanCfg":12,"dataMovimentacaoInicial":"dd/MM/yyyy","dataMovimentacaoFinal":..,
//         "filtroEstabelecimentos":[..] (empty = all)} -> {"id":n}; bad dates -> 422
// GET     /api/retornos/{id} -> {"id","status":2 (EM_PROCESSAMENTO: no received sale in period/filter) | 3 (CONCLUIDO),
//         "quantidadePaginas":ceil(matching sales / ReportPageSize)}; 404 unknown/deleted
// GET     /api/retornos/download/{id}?pagina=N -> {"registro":[Registro...]}: page N (1-based) of the matching sales
// DELETE  /api/retornos/{id} -> {"id","excluido":true}; later calls on it -> 404
// GET     /api/v2/estabelecimentos?pageSize=N -> {"pagina":1,"tamanhoPagina":N,"total":t,
//         "estabelecimentos":[{"idEstabelecimentoErp":"0001"},..]} (distinct establishments of the received sales)
// POST    /core/v5/orders  Order (names read case-insensitively) -> {"id":"or_n","code","status":"pending"|"failed",
//         "charges":[{"id":"ch_n","status","last_transaction":{"id":"tran_n","status","gateway_response":
//         {"code":"200"|"422","errors":[{"message"}]}}}]}; failed when customer.document is empty or an amount is not > 0
// Registro from a sale: NSR = position, ESTABELECIMENTO = ESTABELECIMENTOERP = idEstabelecimentoErp, DTVENDA = DTMOVIMENTO
//   = data as yyyyMMdd, VLBRUTO = VLLIQUIDO = valor, VLCOMISSAO = 0, NSU / IDUNICOERP = nsu / numeroUnicoErp as long (null
//   if not digits), AUTORIZACAO, IDUNICONEGOCIO = localizador, TID = idTransacao, PEDIDOADQ = numeroPedido, PARCELAS,
//   PARCELA = 1, IDADQUIRENTE, IDBANDEIRA, IDMOVFINAN = idMovFinanCfg, SINAL = "+", all other fields null.
using System.Globalization;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var cfg = builder.Configuration;
builder.WebHost.UseUrls($"http://127.0.0.1:{cfg["EQUALSSTUB_PORT"] ?? cfg["Port"] ?? "45090"}");
var app = builder.Build();

var equalsAuth = "Basic " + cfg["EqualsToken"];
var pagarmeAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(cfg["PagarmeSecretKey"] + ":"));
var reportPageSize = Math.Max(1, cfg.GetValue("ReportPageSize", 2));
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var registroNames = ("ID_CONTROLE_RELATORIO NSR FILIACAO ESTABELECIMENTO ESTABELECIMENTOERP IDADQUIRENTE ADQUIRENTE IDMOVIMENTO " +
    "MOVIMENTO DTMOVIMENTO LOTE LOTEUNICO PARCELA BANCO AGENCIA CONTA SINAL VLBRUTO VLCOMISSAO VLLIQUIDO IDBANDEIRA BANDEIRA " +
    "IDPRODUTO PRODUTO DTVENDA HRVENDA AUTORIZACAO NSU TID PEDIDOADQ CARTAO TERMINAL PARCELAS VDA_STATUS VDA_CONC DTVENCIMENTO " +
    "CLIENTE_CODIGO CLIENTE_NOME IDUNICOERP IDUNICONEGOCIO SINALDIFERENCA VLDIFERENCA MOTIVOANULA IDMOVFINAN").Split(' ');
var gate = new object();
var sales = new List<Sale>();
var reports = new Dictionary<long, Report>();
long lastReport = 0, lastOrder = 0;

IResult Err(int code, string msg) => Results.Json(new { mensagem = msg }, statusCode: code);
async Task<(T? Value, IResult? Error)> Body<T>(HttpRequest req)
{
    try { var v = await JsonSerializer.DeserializeAsync<T>(req.Body, json); return v is null ? (v, Err(400, "Corpo vazio")) : (v, null); }
    catch (JsonException e) { return (default, Err(400, "JSON inválido: " + e.Message)); }
}
// Establishment codes compare trimmed; all-digit codes without leading zeros ("0001" = 1).
static string Norm(string s) { s = s.Trim(); return s.Length > 0 && s.All(char.IsAsciiDigit) ? s.TrimStart('0').PadLeft(1, '0') : s; }
static long? Digits(string? s) => long.TryParse(s?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? v : null;
static bool Day(string? s, string format, out DateOnly d) => DateOnly.TryParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
List<Sale> Matching(Report r) => sales.Where(s => s.Dia >= r.Ini && s.Dia <= r.Fim
    && (r.Filtro.Count == 0 || r.Filtro.Contains(Norm(s.IdEstabelecimentoErp!)))).OrderBy(s => s.Dia).ToList();
Dictionary<string, object?> ToRegistro(Sale s, int nsr, long? idMovFinan)
{
    var r = registroNames.ToDictionary(n => n, _ => (object?)null);
    r["NSR"] = nsr; r["ESTABELECIMENTO"] = r["ESTABELECIMENTOERP"] = s.IdEstabelecimentoErp;
    r["DTVENDA"] = r["DTMOVIMENTO"] = s.Dia.Year * 10000 + s.Dia.Month * 100 + s.Dia.Day;
    r["VLBRUTO"] = r["VLLIQUIDO"] = s.Valor ?? 0m; r["VLCOMISSAO"] = 0m; r["SINAL"] = "+";
    r["NSU"] = Digits(s.Nsu); r["AUTORIZACAO"] = s.Autorizacao; r["IDUNICOERP"] = Digits(s.NumeroUnicoErp);
    r["IDUNICONEGOCIO"] = s.Localizador; r["TID"] = s.IdTransacao; r["PEDIDOADQ"] = s.NumeroPedido;
    r["PARCELAS"] = s.Parcelas; r["PARCELA"] = 1; r["IDADQUIRENTE"] = s.IdAdquirente; r["IDBANDEIRA"] = s.IdBandeira;
    r["IDMOVFINAN"] = idMovFinan;
    return r;
}

app.Use(async (ctx, next) =>
{
    var want = ctx.Request.Path.StartsWithSegments("/core/v5") ? pagarmeAuth : equalsAuth;
    if (ctx.Request.Headers.Authorization.ToString().Trim() != want)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsJsonAsync(new { mensagem = "Token inválido" });
    }
    else await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

app.MapPost("/api-venda-interna/transacoes", async (HttpRequest req) =>
{
    var (page, err) = await Body<List<Sale?>>(req);
    if (err != null) return err;
    for (var i = 0; i < page!.Count; i++)
    {
        var s = page[i];
        var falta = string.IsNullOrWhiteSpace(s?.IdEstabelecimentoErp) ? "idEstabelecimentoErp"
            : !Day(s.Data, "yyyy-MM-dd", out _) ? "data (yyyy-MM-dd)"
            : string.IsNullOrWhiteSpace(s.NumeroUnicoErp) ? "numeroUnicoErp" : null;
        if (falta != null) return Err(422, $"Venda {i + 1} da página sem {falta}: nenhuma venda desta página foi recebida");
    }
    lock (gate)
        foreach (var s in page!)
        {
            sales.RemoveAll(o => Norm(o.IdEstabelecimentoErp!) == Norm(s!.IdEstabelecimentoErp!) && o.NumeroUnicoErp!.Trim() == s.NumeroUnicoErp!.Trim());
            sales.Add(s!);
        }
    return Results.Json(new { recebidas = page.Count, mensagem = $"{page.Count} vendas recebidas" });
});

app.MapPost("/api/retornos/geracao", async (HttpRequest req) =>
{
    var (g, err) = await Body<Geracao>(req);
    if (err != null) return err;
    if (!Day(g!.DataMovimentacaoInicial, "dd/MM/yyyy", out var ini) || !Day(g.DataMovimentacaoFinal, "dd/MM/yyyy", out var fim) || fim < ini)
        return Err(422, "dataMovimentacaoInicial/dataMovimentacaoFinal inválidas (dd/MM/yyyy, inicial <= final)");
    var filtro = (g.FiltroEstabelecimentos ?? []).Select(e => Norm(e.ValueKind == JsonValueKind.String ? e.GetString()! : e.GetRawText())).ToHashSet();
    lock (gate)
    {
        var r = new Report(++lastReport, g.IdMovFinanCfg, ini, fim, filtro);
        reports[r.Id] = r;
        return Results.Json(new { id = r.Id });
    }
});

app.MapGet("/api/retornos/{id:long}", (long id) =>
{
    lock (gate)
    {
        if (!reports.TryGetValue(id, out var r)) return Err(404, $"Relatório {id} não encontrado");
        var n = Matching(r).Count;
        return Results.Json(new { id, status = n == 0 ? 2 : 3, quantidadePaginas = (n + reportPageSize - 1) / reportPageSize });
    }
});

app.MapGet("/api/retornos/download/{id:long}", (long id, int? pagina) =>
{
    var p = pagina ?? 1;
    if (p < 1) return Err(422, "pagina deve ser 1 ou mais");
    lock (gate)
    {
        if (!reports.TryGetValue(id, out var r)) return Err(404, $"Relatório {id} não encontrado");
        var rows = Matching(r).Select((s, i) => (s, i)).Skip((p - 1) * reportPageSize).Take(reportPageSize)
            .Select(t => ToRegistro(t.s, t.i + 1, r.IdMovFinanCfg)).ToList();
        return Results.Json(new { registro = rows });
    }
});

app.MapDelete("/api/retornos/{id:long}", (long id) =>
{
    lock (gate)
        return reports.Remove(id) ? Results.Json(new { id, excluido = true }) : Err(404, $"Relatório {id} não encontrado");
});

app.MapGet("/api/v2/estabelecimentos", (int? pageSize) =>
{
    lock (gate)
    {
        var all = sales.Select(s => s.IdEstabelecimentoErp!.Trim()).Distinct().Order(StringComparer.Ordinal).ToList();
        var n = pageSize ?? Math.Max(1, all.Count);
        if (n < 1) return Err(422, "pageSize deve ser 1 ou mais");
        return Results.Json(new { pagina = 1, tamanhoPagina = n, total = all.Count,
            estabelecimentos = all.Take(n).Select(e => new { idEstabelecimentoErp = e }) });
    }
});

app.MapPost("/core/v5/orders", async (HttpRequest req) =>
{
    var (o, err) = await Body<Order>(req);
    if (err != null) return err;
    var erro = string.IsNullOrWhiteSpace(o!.Customer?.Document) ? "customer.document: o cliente não tem documento"
        : o.Payments is not { Count: > 0 } ? "payments: o pedido não tem pagamento"
        : o.Payments.Any(p => p?.Amount is not > 0) ? "payments.amount: o valor do pagamento deve ser positivo" : null;
    long n;
    lock (gate) n = ++lastOrder;
    var status = erro == null ? "pending" : "failed";
    var errors = erro == null ? [] : new[] { new { message = erro } };
    return Results.Json(new { id = $"or_{n}", code = o.Code, status, charges = new[] { new { id = $"ch_{n}", status,
        last_transaction = new { id = $"tran_{n}", status = erro == null ? "waiting_payment" : "failed",
            gateway_response = new { code = erro == null ? "200" : "422", errors } } } } });
});

app.Run();

record Sale(string? IdEstabelecimentoErp, string? Data, string? NumeroUnicoErp, string? Localizador, string? IdTransacao,
    string? Autorizacao, int? Parcelas, string? Nsu, int? IdAdquirente, int? IdBandeira, decimal? Valor, string? NumeroPedido)
{
    public DateOnly Dia => DateOnly.ParseExact(Data!, "yyyy-MM-dd", CultureInfo.InvariantCulture);
}
record Report(long Id, long? IdMovFinanCfg, DateOnly Ini, DateOnly Fim, HashSet<string> Filtro);
record Geracao(long? IdMovFinanCfg, string? DataMovimentacaoInicial, string? DataMovimentacaoFinal, List<JsonElement>? FiltroEstabelecimentos);
record Order(string? Code, Customer? Customer, List<Payment?>? Payments);
record Customer(string? Document);
record Payment(string? Payment_Method, decimal? Amount);

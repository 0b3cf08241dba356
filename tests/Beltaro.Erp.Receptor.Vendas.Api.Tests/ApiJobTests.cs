/*
 * Each test calls the running API over HTTP and checks the result in three ways: the JSON
 * response, the catalog rows read through ApiFixture.Row, and requests sent straight to the Equals
 * endpoints. All tests share one API process through IClassFixture.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Beltaro.Erp.Receptor.Vendas.Api.Tests;

// One test per job of the API, through HTTP.
public class ApiJobTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    static async Task<JsonNode> Json(HttpResponseMessage r) => JsonNode.Parse(await r.Content.ReadAsStringAsync())!;

    /// <summary>
    /// TryAddWithoutValidation puts the Authorization value on the request as written, without
    /// parsing it.
    /// </summary>
    static HttpRequestMessage ToEquals(HttpMethod method, string path, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, ApiFixture.EqualsUrl + path) { Content = content };
        request.Headers.TryAddWithoutValidation("Authorization", "Basic equals-local-token");
        return request;
    }

    /// <summary>
    /// A control row is inserted with STATUS_GERACAO 0 before the POST, which sends the same id and
    /// dates as yyyyMMdd integers. Any status other than 200 fails the calling test.
    /// </summary>
    async Task<JsonNode> RequestReport(long idControle)
    {
        ApiFixture.Row("INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS (ID_CONTROLE_RELATORIO, ID_RELATORIO, DATA_INI, DATA_FIM, STATUS_GERACAO) VALUES (@p0, 12, '2025-01-01', '2025-01-31', 0)", idControle);
        var r = await api.Http.PostAsJsonAsync("api/RelatorioEquals", new { idControle, idRelatorio = 12, dataIni = 20250101, dataFim = 20250131, filtroEstabelecimentos = new[] { "0001", "0002" } });
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        return await Json(r);
    }

    [Fact]
    public async Task Post_asks_Equals_for_the_report_and_stores_its_generation()
    {
        // Equals must answer for the returned generation id. The control row must then hold that
        // id, status 1 and the establishments as a quoted, comma-joined list.
        var id = (long)(await RequestReport(60001))["idGeracao"]!;
        Assert.Equal(HttpStatusCode.OK, (await api.Http.SendAsync(ToEquals(HttpMethod.Get, $"/api/retornos/{id}"))).StatusCode);
        // The array comparison is element by element, so the status must come back typed as short.
        Assert.Equal(new object[] { id, (short)1, "\"0001\",\"0002\"" },
            ApiFixture.Row("SELECT ID_GERACAO, STATUS_GERACAO, ID_GRUPO_EQUALS FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE ID_CONTROLE_RELATORIO = 60001"));
        // Equals refuses a period that ends before it starts: its own message comes back.
        var refused = await api.Http.PostAsJsonAsync("api/RelatorioEquals", new { idControle = 60001, idRelatorio = 12, dataIni = 20250131, dataFim = 20250101, filtroEstabelecimentos = new[] { "0001" } });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("dataMovimentacaoInicial/dataMovimentacaoFinal", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task GetEstabelecimentos_lists_the_establishments_Equals_knows()
    {
        // The sale for API6 is posted straight to Equals, so the establishment can only appear in
        // the API's list if the API reads it from there.
        var sale = JsonContent.Create(new[] { new { idEstabelecimentoErp = "API6", data = "2001-01-01", numeroUnicoErp = "6", valor = 10.5 } });
        Assert.Equal(HttpStatusCode.OK, (await api.Http.SendAsync(ToEquals(HttpMethod.Post, "/api-venda-interna/transacoes", sale))).StatusCode);
        var body = await Json(await api.Http.GetAsync("api/RelatorioEquals/GetEstabelecimentos"));
        Assert.Contains(body["estabelecimentos"]!.AsArray(), e => (string?)e!["idEstabelecimentoErp"] == "API6");
    }

    [Fact]
    public async Task Get_and_Delete_follow_the_report_until_it_is_deleted()
    {
        var id = (long)(await RequestReport(60002))["idGeracao"]!;
        var got = await Json(await api.Http.GetAsync($"api/RelatorioEquals/{id}"));
        Assert.Equal(60002, (long)got["idControleRelatorio"]!);
        var deleted = await Json(await api.Http.DeleteAsync($"api/RelatorioEquals/{id}"));
        // After the delete, Equals itself answers 404 for the id. A second delete is refused with
        // a 400 whose body is a JSON string.
        Assert.Equal((true, 5, "Excluido"), ((bool)deleted["idGeracaoExcluido"]!, (int)deleted["statusGeracao"]!, (string?)deleted["descStatusGeracao"]));
        Assert.Equal(HttpStatusCode.NotFound, (await api.Http.SendAsync(ToEquals(HttpMethod.Get, $"/api/retornos/{id}"))).StatusCode);
        var again = await api.Http.DeleteAsync($"api/RelatorioEquals/{id}");
        Assert.Equal((HttpStatusCode.BadRequest, "\"Relatório já foi excluído\""), (again.StatusCode, await again.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task GraphQl_pages_and_filters_the_downloaded_rows_for_the_token_only()
    {
        // The four rows have nsr 1 to 4 with establishments A, B, A, A. Filtering on A leaves 1, 3
        // and 4. Skipping 1 and taking 1 returns only nsr 3, and nsr 4 remaining makes hasNextPage
        // true.
        foreach (var (nsr, estab) in new[] { (1, "A"), (2, "B"), (3, "A"), (4, "A") })
            ApiFixture.Row("INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD (ID_CONTROLE_RELATORIO, NSR, ESTABELECIMENTOERP, VLBRUTO) VALUES (60003, @p0, @p1, 9.9)", nsr, estab);
        var query = JsonContent.Create(new { query = "{ receptorVendasEquals(skip: 1, take: 1, where: { id_CONTROLE_RELATORIO: 60003, estabelecimentoerp: \"A\" }) { items { nsr vlbruto } pageInfo { hasNextPage } } }" });
        var request = new HttpRequestMessage(HttpMethod.Post, "graphql") { Content = query };
        request.Headers.Authorization = new("Bearer", ApiFixture.Token);
        var page = (await Json(await api.Http.SendAsync(request)))["data"]!["receptorVendasEquals"]!;
        Assert.Equal("[{\"nsr\":3,\"vlbruto\":9.90}]", page["items"]!.ToJsonString());
        Assert.True((bool)page["pageInfo"]!["hasNextPage"]!);
        // The same query sent without the bearer token must fail authentication. It returns the
        // error code and a null field instead of rows.
        var refused = await Json(await api.Http.PostAsync("graphql", query));
        Assert.Equal("AUTH_NOT_AUTHENTICATED", (string?)refused["errors"]![0]!["extensions"]!["code"]);
        Assert.Contains("not authorized", (string?)refused["errors"]![0]!["message"]);
        Assert.Null(refused["data"]!["receptorVendasEquals"]);
    }

    [Fact]
    public async Task Swagger_serves_the_document_and_its_page()
    {
        // The document must list the route that takes idGeracao, and the UI page must load.
        Assert.Contains("/api/RelatorioEquals/{idGeracao}", await api.Http.GetStringAsync("swagger/v1/swagger.json"));
        Assert.Equal(HttpStatusCode.OK, (await api.Http.GetAsync("swagger/index.html")).StatusCode);
    }
}

/*
 * The built API executable is started as a child process, configured through environment
 * variables. Startup waits until the Swagger document answers, and the whole process tree is
 * killed on disposal. Row runs parameterized SQL against the test catalog so tests can seed and
 * check rows.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Beltaro.Erp.Receptor.Vendas.Api.Tests;

// The API as built (its apphost and appsettings.json, copied beside the tests), started on a port of its own
// against the SQL Server stand-in's catalog BELTARO_API_TESTS and the Equals stand-in (both started beforehand).
public sealed class ApiFixture : IAsyncLifetime
{
    static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    public static readonly string Db = $"Data Source=127.0.0.1,{Env("SQLSTUB_PORT", "41433")}; Initial Catalog=BELTARO_API_TESTS; Uid=sa; pwd=beltaro; Timeout=15;";
    public static readonly string EqualsUrl = "http://127.0.0.1:" + Env("EQUALSSTUB_PORT", "45090");
    public const string Token = "api-tests-token";
    /// <summary>
    /// Each access builds a new in-memory configuration holding the provider name and the
    /// connection string.
    /// </summary>
    public static IConfiguration Config => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["AppSettings:CURRENT_PROVIDER"] = "DEV", ["ConectionStrings:DEV_DATABASE"] = Db
    }).Build();

    public readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:" + Env("API_TESTS_PORT", "45081")) };
    readonly StringBuilder log = new();
    Process? app;

    public static object?[] Row(string sql, params object[] values)
    {
        using var connection = new SqlConnection(Db);
        connection.Open();
        var command = new SqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        using var reader = command.ExecuteReader();
        var row = new object?[reader.FieldCount];
        if (reader.Read()) reader.GetValues(row!);
        return row;
    }

    public async Task InitializeAsync()
    {
        // Rows in the id range 60000 to 60099 are cleared, which covers the control ids 60001 to
        // 60003 used by ApiJobTests.
        Row("DELETE FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE ID_CONTROLE_RELATORIO BETWEEN 60000 AND 60099");
        Row("DELETE FROM CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD WHERE ID_CONTROLE_RELATORIO BETWEEN 60000 AND 60099");
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Beltaro.Erp.Receptor.Vendas.Api"))
        { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["Urls"] = Http.BaseAddress!.ToString();
        // A double underscore in an environment variable name maps to the ':' section separator in
        // .NET configuration.
        start.Environment["ConectionStrings__DEV_DATABASE"] = Db;
        start.Environment["Authentication__FixedProvider__Token"] = Token;
        foreach (var (key, path) in new[] { ("SolicitarRelatorio", "/api/retornos/geracao"), ("ExcluirRelatorio", "/api/retornos"), ("GetEstabelecimentos", "/api/v2/estabelecimentos") })
            start.Environment["AppSettings__EndPoint" + key] = EqualsUrl + path;
        app = Process.Start(start)!;
        // Output is read asynchronously into log so a startup failure can show it. Reading it also
        // keeps the redirected pipes from filling and blocking the process.
        app.OutputDataReceived += (_, e) => log.AppendLine(e.Data);
        app.ErrorDataReceived += (_, e) => log.AppendLine(e.Data);
        app.BeginOutputReadLine();
        app.BeginErrorReadLine();
        // The loop tries every 300 ms for up to 90 seconds and stops early if the process exits.
        // Connection errors are ignored while the API is not listening yet.
        for (var deadline = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < deadline && !app.HasExited; await Task.Delay(300))
            try { if ((await Http.GetAsync("swagger/v1/swagger.json")).IsSuccessStatusCode) return; } catch (HttpRequestException) { }
        throw new InvalidOperationException("The API did not start:\n" + log);
    }

    public Task DisposeAsync()
    {
        // Kill(true) ends the whole process tree. WaitForExit then holds disposal until the
        // process is gone.
        app?.Kill(true);
        app?.WaitForExit();
        return Task.CompletedTask;
    }
}

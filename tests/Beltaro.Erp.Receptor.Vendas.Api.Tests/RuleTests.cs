/*
 * Checks the yyyyMMdd date parser, the report controller's 400 answers and the report status
 * lookup by calling the classes directly. Only the last test writes to
 * CTB_CONTROLE_RELATORIO_EQUALS, so only it needs the database behind ApiFixture.Config.
 */
using Beltaro.Erp.Receptor.Vendas.Api.Controllers;
using Beltaro.Erp.Receptor.Vendas.Entity;
using Beltaro.Erp.Receptor.Vendas.Infrastructure.Data;
using Beltaro.Erp.RequestApi;
using Microsoft.AspNetCore.Mvc;
using Xunit;

namespace Beltaro.Erp.Receptor.Vendas.Api.Tests;

// The rules the jobs rest on, through the classes themselves (the database ones on BELTARO_API_TESTS).
public class RuleTests
{
    [Fact]
    public void StringToDateTime_takes_only_real_yyyyMMdd_dates()
    {
        // 2024 is a leap year, so 29 February parses. The loop then rejects the same day in 2023,
        // a seven-digit string, a dashed form and null.
        Assert.True(Util.StringToDateTime("20240229", out var date));
        Assert.Equal(new DateTime(2024, 2, 29), date);
        foreach (var text in new[] { "20230229", "2024022", "2024-02-29", null })
        {
            Assert.False(Util.StringToDateTime(text, out date));
            // A failed parse resets the out value to DateTime.MinValue instead of keeping the date
            // from the earlier successful call.
            Assert.Equal(DateTime.MinValue, date);
        }
    }

    [Fact]
    public async Task Controller_answers_400_with_its_messages()
    {
        var config = ApiFixture.Config;
        var controller = new RelatorioEqualsController(config, new DataAccess(config), new RequestData());
        // This helper fails the test unless the answer is a BadRequestObjectResult, and returns
        // that result's message.
        async Task<object?> Post(long idControle, int dataIni, int dataFim) =>
            Assert.IsType<BadRequestObjectResult>(await controller.Post(new RelatorioEqualsFilter { IdControle = idControle, DataIni = dataIni, DataFim = dataFim })).Value;
        // Each call breaks exactly one field, so each expected message belongs to one check: id 0,
        // month 13 in the start date, and an end date of 0.
        Assert.Equal("Id Controle Relatório é obrigatório", await Post(0, 20250101, 20250131));
        Assert.Equal("Data inical inválida", await Post(1, 20251301, 20250131));
        Assert.Equal("Data final inválida", await Post(1, 20250101, 0));
        Assert.Equal("Relatório não encontrado", Assert.IsType<BadRequestObjectResult>(await controller.Delete(-6)).Value);
    }

    [Fact]
    public async Task VerificarRelatorio_reads_status_0_as_1_and_no_generation_as_0()
    {
        // The fixed id 60100 is deleted first, so a rerun does not collide with the row left by an
        // earlier run.
        ApiFixture.Row("DELETE FROM CTB_CONTROLE_RELATORIO_EQUALS WHERE ID_CONTROLE_RELATORIO = 60100");
        ApiFixture.Row("INSERT INTO CTB_CONTROLE_RELATORIO_EQUALS (ID_CONTROLE_RELATORIO, ID_RELATORIO, DATA_INI, DATA_FIM, STATUS_GERACAO) VALUES (60100, 12, '2025-02-01', '2025-02-28', 0)");
        var found = await new DataAccess(ApiFixture.Config).VerificarRelatorio(new RelatorioEquals { IdControleRelatorio = 60100 });
        // A stored STATUS_GERACAO of 0 comes back as 1 with "Gerando", and a report with no
        // generation gives IdGeracao 0.
        Assert.Equal((1, "Gerando", 0L), (found.StatusGeracao, found.DescStatusGeracao, found.IdGeracao));
    }
}

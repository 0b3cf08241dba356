namespace Beltaro.Erp.Receptor.Vendas.Entity;

/// <summary>
/// One control row of CTB_CONTROLE_RELATORIO_EQUALS: a report requested from Equals.
/// </summary>
public class RelatorioEquals
{
    public long IdControleRelatorio { get; set; }
    public long IdRelatorio { get; set; }
    public DateTime DataIni { get; set; }
    public DateTime DataFim { get; set; }
    public long IdGeracao { get; set; }
    public string? IdGrupoEquals { get; set; }
    public short StatusGeracao { get; set; }
    public string? DescStatusGeracao { get; set; }
    public int QuantidadePaginas { get; set; }
    public bool IdGeracaoExcluido { get; set; }
    public string? Obs { get; set; }
}

/// <summary>
/// Request body of POST api/RelatorioEquals; DataIni and DataFim as yyyyMMdd.
/// </summary>
public class RelatorioEqualsFilter
{
    public long IdControle { get; set; }
    public long IdRelatorio { get; set; }
    public int DataIni { get; set; }
    public int DataFim { get; set; }
    public List<string> FiltroEstabelecimentos { get; set; } = new();
}

/// <summary>
/// Report status, numbered as the Equals domain's StatusGeracao.
/// </summary>
public enum StatusGeracao
{
    Gerando = 1,
    Excluido = 5
}

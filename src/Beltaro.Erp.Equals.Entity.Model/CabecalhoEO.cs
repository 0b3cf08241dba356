namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Entidade do Cabecalho da tabela CBT_EXTRATOR_CABECALHO
/// </summary>
public class CabecalhoEO
{
    /// <summary>
    /// Id do Cabecalho.
    /// </summary>
    public long IdCabecalho { get; set; }
    /// <summary>
    /// Código da Filial.
    /// </summary>
    public string? CodFilial { get; set; }
    /// <summary>
    /// Data Inicial.
    /// </summary>
    public DateTime DataInicial { get; set; }
    /// <summary>
    /// Data Final.
    /// </summary>
    public DateTime DataFinal { get; set; }
    /// <summary>
    /// Regerar.
    /// </summary>
    public bool ReGerar  { get; set; }
    /// <summary>
    /// Data de solicitação.
    /// </summary>
    public DateTime DataSolicitacao { get; set; }
    /// <summary>
    /// Data de Inicío do Processo.
    /// </summary>
    public DateTime? InicioProcesso { get; set; }
    /// <summary>
    /// Data de Final do Processo.
    /// </summary>
    public DateTime? FinalProcesso { get; set; }
    /// <summary>
    /// Count of cheque/card records tied to this header. It is a non-nullable int, so a header with
    /// nothing counted holds zero rather than null.
    /// </summary>
    public int QtdeChequeCartao { get; set; }
    /// <summary>
    /// Válida.
    /// </summary>
    public bool Valido { get; set; }
    /// <summary>
    /// Gerado Extrator.
    /// </summary>
    public bool GeradoExtract { get; set; }
    /// <summary>
    /// Gerado JSON.
    /// </summary>
    public bool GeradoJSon { get; set; }
    /// <summary>
    /// Extraido Extrator.
    /// </summary>
    public bool ExtraidoEquals { get; set; }
    /// <summary>
    /// Erro.
    /// </summary>
    public string? Erro { get; set; }
}

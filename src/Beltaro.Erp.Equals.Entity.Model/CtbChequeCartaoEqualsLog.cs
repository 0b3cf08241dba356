namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Cheque cartão equals log EO.
/// </summary>
public class CtbChequeCartaoEqualsLog
{
    /// <summary>
    /// Id do cartão log
    /// </summary>
    public long IdCartaoLog {  get; set; }
    
    /// <summary>
    /// Id do cartão
    /// </summary>
    public long? IdCartao { get; set; }

    /// <summary>
    /// Id do cabecalho
    /// </summary>
    public long? IdCabecalho { get; set; }
    
    /// <summary>
    /// Id do controle de relatório
    /// </summary>
    public long? IdControleRelatorio { get; set; }
    
    /// <summary>
    /// Códgio da filial
    /// </summary>
    public string? CodFilial { get; set; }
    
    /// <summary>
    /// Data do Log
    /// </summary>
    public DateTime DataLog { get; set; }

    /// <summary>
    /// Erro
    /// </summary>
    public string? Erro { get; set; }
}

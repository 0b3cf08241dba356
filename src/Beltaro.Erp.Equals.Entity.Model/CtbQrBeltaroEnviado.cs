namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// QrBeltaro Enviado
/// </summary>
public class CtbQrBeltaroEnviado
{
    /// <summary>
    /// Key that the item and payment rows point back to through their own IdQrBeltaro, so one sent
    /// order can own many of each.
    /// </summary>
    public long IdQrBeltaro { get; set; }

    public DateTime DataEmissao { get; set; }

    /// <summary>
    /// Nullable, so null means no send status has been recorded yet, as opposed to any numeric
    /// code.
    /// </summary>
    public short? StatusEnvio { get; set; }

    public string? CnpjLoja { get; set; }

    public bool? PedidoFechado { get; set; }

    public string? IpLoja { get; set; }

    public string? SessionIdLoja { get; set; }

    public bool? AntiFraude { get; set; }

    /// <summary>
    /// Erro.
    /// </summary>
    public string? Erro { get; set; }
    
    public string? StatusRetorno { get; set; }
    
    public string? CodFilial { get; set; }
    
    public string? LojaLancamentoCaixa { get; set; }
    
    public string? LojaTerminal { get; set; }
    
    public int? Lancamento { get; set; }
    
    public int? Item { get; set; }
    
    public string? VendaDocumento { get; set; }
    
    public string? LojaParcela { get; set; }
    
    public string? Filial { get; set; }
}

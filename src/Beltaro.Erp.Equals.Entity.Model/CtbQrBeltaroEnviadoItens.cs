namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// QrBeltaro Enviado Itens
/// </summary>
public class CtbQrBeltaroEnviadoItens
{
    /// <summary>
    /// Own key of the item row. IdQrBeltaro below links it to its parent sent order.
    /// </summary>
    public long IdQrBeltaroItem { get; set; }
    
    /// <summary>
    /// One parent order can have any number of item rows under this link.
    /// </summary>
    public long IdQrBeltaro { get; set; }
    
    public decimal? Valor { get; set; }
    
    public string? Descricao { get; set; }
    
    public int? Qtde { get; set; }
    
    public string? CodigoLoja { get; set; }
}

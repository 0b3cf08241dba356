/*
 * Holds one payment row of a sent order; its IdQrBeltaro points back to the parent
 * CtbQrBeltaroEnviado, which can own many such rows.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// QrBeltaro Enviado Pagamento
/// </summary>
public class CtbQrBeltaroEnviadoPagamento
{
    public long IdQrBeltaroPagamento { get; set; }
    
    public long IdQrBeltaro { get; set; }
    
    public decimal? Valor { get; set; }
    
    public string? MetodoPagamento { get; set; }
    
    /// <summary>
    /// Both expiry fields are nullable, so a payment with no expiry leaves them null.
    /// </summary>
    public DateTime? ExpiraEm { get; set; }
    
    public DateTime? ExpiraAte { get; set; }
    
    public decimal? InfAddValor { get; set; }
    
    public string? InfAddNome { get; set; }
}

namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Entidade de extrator do extrator
/// </summary>
public class ExtratorEO
{
    /// <summary>
    /// Código da filial.
    /// </summary>
    public string CodFilial { get; set; }
    
    /// <summary>
    /// Data de emissão
    /// </summary>
    public DateTime DataEmissao { get; set; }
}

namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Entidade de equals eventos log
/// </summary>
public class EqualsEventosLog
{
    /// <summary>
    /// Id do log.
    /// </summary>
    public int Id { get; set; }
    
    /// <summary>
    /// Tipo do evento
    /// </summary>
    public string Tipo { get; set; }
    
    /// <summary>
    /// Data do log
    /// </summary>
    public DateTime DataLog { get; set; }
}

using System.Text.Json.Serialization;

namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Collection de <see cref="Registro"/>
/// </summary>
public class Registros
{
    /// <summary>
    /// Inicializa uma nova instância da coleção <see cref="Beltaro.Erp.Equals.Entity.Model.Registros"/>.
    /// </summary>
    public Registros()
    {
        // Starts as an empty list so callers can add without a null check. An explicit JSON null
        // still replaces it with null.
        this.Registro = new List<Registro>();
    }

    /// <summary>
    /// Registros encontrados consulta API
    /// </summary>
    [JsonPropertyName("registro")]
    public List<Registro> Registro { get; set; }
}

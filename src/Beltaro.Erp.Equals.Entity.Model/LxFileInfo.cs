namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Informação do arquivo.
/// </summary>
public class LxFileInfo
{
    /// <summary>
    /// Caminho completo do arquivo.
    /// </summary>
    public string FullName { get; set; }
    
    /// <summary>
    /// Nome do arquivo.
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// Data da úlitma modificação (escrita) do arquivo.
    /// </summary>
    public DateTime LastWriteTime { get; set; }
}

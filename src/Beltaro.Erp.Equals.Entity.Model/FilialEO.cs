namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Entidade da tabela CTB_FILIAIS_EQUALS
/// </summary>
public class FilialEO
{
    /// <summary>
    /// Numero do estabelecimento (IDStabelecimento).<br/>
    /// Obrigatóro: Sim<br/>
    /// Coluna no banco de dados: COD_ESTABELECIMENTO("COD_ESTABELECIMENTO")
    /// </summary>
    public string CodigoFilial { get; set; }

    /// <summary>
    /// Código da Filial (codigo da loja).<br/>
    /// Obrigatóro: Sim<br/>
    /// Coluna no banco de dados: COD_FILIAL
    /// </summary>
    public string? CodFilial { get; set; }

    /// <summary>
    /// Nome da Filial <br/>
    /// Obrigatório: Sim <br/>
    /// Coluna no banco de dados: FILIAL <br/>
    /// </summary>
    public string? Filial { get; set; }
}

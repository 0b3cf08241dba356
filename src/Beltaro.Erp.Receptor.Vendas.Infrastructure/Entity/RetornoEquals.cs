namespace Beltaro.Erp.Receptor.Vendas.Entity;

/// <summary>
/// A downloaded Equals report page: registros.registro holds its rows.
/// </summary>
public class RetornoEquals
{
    public Registros registros { get; set; } = new();

    public class Registros
    {
        public List<Registro> registro { get; set; } = new();
    }

    /// <summary>
    /// One row: the Equals Services' Registro, in the column order of CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD.
    /// </summary>
    public class Registro : Beltaro.Erp.Equals.Entity.Model.Registro
    {
    }
}

/// <summary>
/// Answer of Equals' establishments list (GET api/v2/estabelecimentos).
/// </summary>
public class RetornoEqualsEstabelecimentos
{
    public int pagina { get; set; }
    public int tamanhoPagina { get; set; }
    public int total { get; set; }
    public List<Estabelecimento> estabelecimentos { get; set; } = new();

    public class Estabelecimento
    {
        public string? idEstabelecimentoErp { get; set; }
    }
}

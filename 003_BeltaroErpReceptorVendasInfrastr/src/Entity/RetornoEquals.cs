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
    /// One row, in the column order of CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD.
    /// </summary>
    public class Registro
    {
        public long? ID_CONTROLE_RELATORIO { get; set; }
        public int? NSR { get; set; }
        public long? FILIACAO { get; set; }
        public string? ESTABELECIMENTO { get; set; }
        public string? ESTABELECIMENTOERP { get; set; }
        public int? IDADQUIRENTE { get; set; }
        public string? ADQUIRENTE { get; set; }
        public string? IDMOVIMENTO { get; set; }
        public string? MOVIMENTO { get; set; }
        public int? DTMOVIMENTO { get; set; }
        public long? LOTE { get; set; }
        public long? LOTEUNICO { get; set; }
        public int? PARCELA { get; set; }
        public int? BANCO { get; set; }
        public int? AGENCIA { get; set; }
        public string? CONTA { get; set; }
        public string? SINAL { get; set; }
        public decimal? VLBRUTO { get; set; }
        public decimal? VLCOMISSAO { get; set; }
        public decimal? VLLIQUIDO { get; set; }
        public int? IDBANDEIRA { get; set; }
        public string? BANDEIRA { get; set; }
        public int? IDPRODUTO { get; set; }
        public string? PRODUTO { get; set; }
        public int? DTVENDA { get; set; }
        public string? HRVENDA { get; set; }
        public string? AUTORIZACAO { get; set; }
        public long? NSU { get; set; }
        public string? TID { get; set; }
        public string? PEDIDOADQ { get; set; }
        public string? CARTAO { get; set; }
        public string? TERMINAL { get; set; }
        public int? PARCELAS { get; set; }
        public int? VDA_STATUS { get; set; }
        public int? VDA_CONC { get; set; }
        public int? DTVENCIMENTO { get; set; }
        public string? CLIENTE_CODIGO { get; set; }
        public string? CLIENTE_NOME { get; set; }
        public long? IDUNICOERP { get; set; }
        public string? IDUNICONEGOCIO { get; set; }
        public string? SINALDIFERENCA { get; set; }
        public decimal? VLDIFERENCA { get; set; }
        public string? MOTIVOANULA { get; set; }
        public long? IDMOVFINAN { get; set; }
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

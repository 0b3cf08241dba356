namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Extrator de venda entidade
/// </summary>
public class ExtratorVendaEO
{
    /// <summary>
    /// NSR (Transação de pagamento)
    /// </summary>
    public long NSR { get; set; }

    /// <summary>
    /// IDEstabelecimentoERP (Código da loja - Documento da barras)
    /// </summary>
    public string IDEstabelecimentoERP { get; set; }

    /// <summary>
    /// Data - Data (DD/MM/AAAA (10))
    /// </summary>
    public string Data { get; set; }

    /// <summary>
    /// NumeroUnicoERP - Lancamento00Item00Sequencia
    /// </summary>
    public string NumeroUnicoERP { get; set; }

    /// <summary>
    /// Número Único Negócio Localizado.
    /// </summary>
    public string NumeroUnicoNegocioLocalizado { get; set; }

    /// <summary>
    /// Transação do pgto.
    /// </summary>
    public string IDTransacao { get; set; }

    /// <summary>
    /// Autorização (Código autorização)
    /// </summary>
    public string Autorizacao { get; set; }

    /// <summary>
    /// NSU
    /// </summary>
    public string NSU { get; set; }

    /// <summary>
    /// Parcelas.
    /// </summary>
    public byte Parcelas { get; set; }

    /// <summary>
    /// IDAdquirente - Código do adquirente.
    /// </summary>
    public string IDAdquirente { get; set; }

    /// <summary>
    /// IDBandeira - Código Bandeira.
    /// </summary>
    public string IDBandeira { get; set; }

    /// <summary>
    /// IDFormaDePagamento (Similar - TEF=AT | DEBITO=AT | CREDITO=AP)
    /// </summary>
    public string IDFormaDePagamento { get; set; }

    /// <summary>
    /// Valor bruto do movimento.
    /// </summary>
    public decimal Valor { get; set; }

    /// <summary>
    /// Taxa do movimento.
    /// </summary>
    public decimal Taxa { get; set; }

    /// <summary>
    /// Valor em aberto do movimento.
    /// </summary>
    public decimal ValorAberto { get; set; }

    /// <summary>
    /// Lançamento da venda
    /// </summary>
    public int Lancamento { get; set; }

    /// <summary>
    /// Item da venda.
    /// </summary>
    public int Item { get; set; }

    /// <summary>
    /// Loja da parcela.
    /// </summary>
    public string LojaParcela { get; set; }    
}

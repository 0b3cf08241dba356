using System.Text.Json.Serialization;

namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Registro model
/// </summary>
/// <remarks>
/// O layout do registro está especificado abaixo:<br/>
/// Campo | Tipo | Tamanho | Dec | Obrigatório<br/>
/// ID_CONTROLE_RELATORIO | N | 9 _ | X<br/>
/// NSR                                 | N | 9 _     | X<br/>
/// FILIACAO | N | 9 _ | X<br/>
/// ESTABELECIMENTO | C | 16 _ | X<br/>
/// ESTABELECIMENTOERP | C | 16 _          | X<br/>
/// IDADQUIRENTE | N | 3 _ | X<br/>
/// ADQUIRENTE | C | 15 _ | X<br/>
/// IDMOVIMENTO | C | 3 _ | X<br/>
/// MOVIMENTO | C | 30 _ | X<br/>
/// DTMOVIMENTO | N | 8 _ | X<br/>
/// LOTE | N | 9 _ | X<br/>
/// LOTEUNICO | N | 9 _ | X<br/>
/// PARCELA | N | 3 _ | X<br/>
/// BANCO | N | 3 _ | X<br/>
/// AGENCIA | N | 5 _ | X<br/>
/// CONTA | C | 7 _ | X<br/>
/// SINAL | C | 1 _ | X<br/>
/// VLBRUTO | N | 15 | 2 | X<br/>
/// VLCOMISSAO | N | 15 | 2 | X<br/>
/// VLLIQUIDO | N | 15 | 2 | X<br/>
/// IDBANDEIRA | N | 3 _ | X<br/>
/// BANDEIRA | C | 15 _ | X<br/>
/// IDPRODUTO | N | 3 _ | X<br/>
/// PRODUTO | C | 15 _ | X<br/>
/// DTVENDA | N | 8 _ | X<br/>
/// HRVENDA | C | 8 _ | X<br/>
/// AUTORIZACAO | C | 10 _  | X<br/>
/// NSU | C | 10 _ | X
/// TID | C | 20 _ | X<br/>
/// PEDIDOADQ | C | 20 _ | X<br/>
/// CARTAO | C | 32 _ | X<br/>
/// TERMINAL | C | 9 _ | X<br/> 
/// PARCELAS | N | 2 _ | X<br/>
/// VDA_STATUS | N | 2 _ | X<br/>
/// VDA_CONC | N | 1 _ | X<br/> 
/// DTVENCIMENTO | N | 8 _ | X<br/>
/// CLIENTE_CODIGO | C | 14 _ | X<br/>
/// CLIENTE_NOME | C | 150 | _ |<br/>
/// IDUNICOERP | N | 9 _ | X<br/>
/// IDUNICONEGOCIO | C | 30 _   | X<br/>
/// SINALDIFERENCA | C | 1 _ | X<br/>
/// VLDIFERENCA | N | 15 | 2 | X<br/>
/// MOTIVOANULA | C | 30 _ | X<br/>
/// IDMOVFINAN | N | 9 _ | X<br/>
/// </remarks>
public class Registro
{
    /// <summary>
    /// ID_CONTROLE_RELATORIO - Número do relatório gerado pelo 'Bússula API'.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? ID_CONTROLE_RELATORIO { get; set; }
    /// <summary>
    /// NSR - Transação do pagamento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 9
    /// </summary>
    public int? NSR { get; set; }
    /// <summary>
    /// FILIACAO - Filiação do estabelecimento com a Adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? FILIACAO { get; set; }
    /// <summary>
    /// ESTABELECIMENTO - Número da loja.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 16
    /// </summary>
    public string? ESTABELECIMENTO { get; set; }
    /// <summary>
    /// ESTABELECIMENTOERP - Código da loja no ERP(IDESTABELECIMENTOERP).<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 16
    /// </summary>
    public string? ESTABELECIMENTOERP { get; set; }
    /// <summary>
    /// IDADQUIRENTE - Código da adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 3
    /// </summary>
    public int? IDADQUIRENTE { get; set; }
    /// <summary>
    /// ADQUIRENTE - Nome da adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 15
    /// </summary>
    public string? ADQUIRENTE { get; set; }
    /// <summary>
    /// IDMOVIMENTO - Tipo do movimento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 3
    /// </summary>
    public string? IDMOVIMENTO { get; set; }
    /// <summary>
    /// MOVIMENTO - Descrição do movimento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 30
    /// </summary>
    public string? MOVIMENTO { get; set; }
    /// <summary>
    /// DTMOVIMENTO - Data que o valor foi repassado - efetiva o pagamento financeiro (DIA BASE).<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 8
    /// </summary>
    public int? DTMOVIMENTO { get; set; }
    /// <summary>
    /// LOTE - Código do lote do estabelecimento<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? LOTE { get; set; }
    /// <summary>
    /// LOTEUNICO - Código do lote da Adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? LOTEUNICO { get; set; }
    /// <summary>
    /// PARCELA - Número da parcela.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 3
    /// </summary>
    public int? PARCELA { get; set; }
    /// <summary>
    /// BANCO - Código do banco do gateway.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 3
    /// </summary>
    public int? BANCO { get; set; }
    /// <summary>
    /// AGENCIA - Agência do gateway.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 5
    /// </summary>
    public int? AGENCIA { get; set; }
    /// <summary>
    /// CONTA - Conta do gateway.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 7
    /// </summary>
    public string? CONTA { get; set; }
    /// <summary>
    /// SINAL - S -> Venda e N Cancelamento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 1
    /// </summary>
    public string? SINAL { get; set; }
    /// <summary>
    /// VLBRUTO - Valor bruto do movimento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 15 - Decimal 2
    /// </summary>
    public decimal? VLBRUTO { get; set; }
    /// <summary>
    /// VLCOMISSAO - Comissão pela adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 15 - Decimal 2
    /// </summary>
    public decimal? VLCOMISSAO { get; set; }
    /// <summary>
    /// VLLIQUIDO - Valor líquido do movimento.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 15 - Decimal 2
    /// </summary>
    public decimal? VLLIQUIDO { get; set; }
    /// <summary>
    /// IDBANDEIRA - Código da bandeira conforme tabela de Bandeiras.
    /// </summary>
    public int? IDBANDEIRA { get; set; }
    /// <summary>
    /// BANDEIRA - Nome da bandeira.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 15
    /// </summary>
    public string? BANDEIRA { get; set; }
    /// <summary>
    /// IDPRODUTO - Código do produto da transação -> D (Débito = 1), V (Crédito A Vista = 2), VP (Crédito Loja = 3), CP (Crédito Administradora = 4), GC (Voucher = 10), P (Pix) = 8<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 3<br/>
    /// 
    /// Obs.: Usado em conjunto com a Beltaro Pay, utilizar também o o Código em pathode Bandeiras<br/>
    /// LINXPAY | ERP<br/>
    /// D | 1<br/>
    /// D | VD<br/>
    /// D | PV<br/>
    /// D | PA<br/>
    /// D | D<br/>
    /// V | 2<br/>
    /// V | VV<br/>
    /// V | PB<br/>
    /// V | ZZ<br/>
    /// V | V<br/>
    /// VP | 3<br/>
    /// VP | VF<br/>
    /// VP | ZF<br/>
    /// VP | VP<br/>
    /// VP | ZY<br/>
    /// CP | 4<br/>
    /// CP | CP<br/>
    /// CP | ZB<br/>
    /// VR | 10<br/>
    /// VR | VR<br/>
    /// VOUCHER | 13<br/>
    /// VOUCHER | ZV<br/>
    /// VOUCHER | PV<br/>
    /// VOUCHER | PH<br/>    
    /// P | 8<br/>
    /// P | P<br/>    
    /// PIX | 8<br/>
    /// PIX | PIX<br/>    
    /// </summary>
    public int? IDPRODUTO { get; set; }
    /// <summary>
    /// PRODUTO - Nome do produto.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 15 
    /// </summary>
    public string? PRODUTO { get; set; }
    /// <summary>
    /// DTVENDA - Data da venda.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 8
    /// </summary>
    public int? DTVENDA { get; set; }
    /// <summary>
    /// HRVENDA - Hora da venda.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 8
    /// </summary>
    public string? HRVENDA { get; set; }
    /// <summary>
    /// AUTORIZACAO - Código de autorização.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 10
    /// </summary>
    public string? AUTORIZACAO { get; set; }
    /// <summary>
    /// NSU - NSU do gateway.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 20
    /// </summary>
    public long? NSU { get; set; }
    /// <summary>
    /// TID - TID do gateway.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 20
    /// </summary>
    public string? TID { get; set; }
    /// <summary>
    /// PEDIDOADQ - Identificador da transação do pagamento na adquirente.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 20 (nada mais que IDTRANSACAO)
    /// </summary>
    public string? PEDIDOADQ { get; set; }
    /// <summary>
    /// CARTAO - Retornar 4 primeiros e 4 últimos dígitos. Nas vendas em pix o cartão é igual '0000-0000-0000-0000'.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 32
    /// </summary>
    public string? CARTAO { get; set; }
    /// <summary>
    /// TERMINAL - Número do terminal "PDV da loja" - utilizar 9 primeiras posições.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 9
    /// </summary>
    public string? TERMINAL { get; set; }
    /// <summary>
    /// PARCELAS - Quantidade de parcelas da venda original.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 2
    /// </summary>
    public int? PARCELAS { get; set; }
    /// <summary>
    /// VDA_STATUS - Status da venda<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 2
    /// </summary>
    public int? VDA_STATUS { get; set; }
    /// <summary>
    /// VDA_CONC - Venda Conciliada. 1_ = Sim <- Foi encontrado no extrator | 2_ = Não <- Não foi encontrado no extrator.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: N 1
    /// </summary>
    public int? VDA_CONC { get; set; }
    /// <summary>
    /// DTVENCIMENTO - Data do projeção do recebível (BATA BASE).<br/> 
    /// Obrigatório: não.<br/>

    /// </summary>
    public int? DTVENCIMENTO { get; set; }
    /// <summary>
    /// CLIENTE_CODIGO - Código do cliente na venda.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 14
    /// </summary>
    public string? CLIENTE_CODIGO { get; set; }
    /// <summary>
    /// CLIENTE_NOME - Nome de cliente que efetuou a transação.<br/> 
    /// Obrigatório: não.<br/>
    /// Tamanho: C 150
    /// </summary>
    public string? CLIENTE_NOME { get; set; }
    /// <summary>
    /// IDUNICOERP - Idenficador único do registro do 'ERP'.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? IDUNICOERP { get; set; }
    /// <summary>
    /// IDUNICONEGOCIO - Identificador da transação da venda original retornado no response da Payment Apis.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: C 30
    /// </summary>
    public string? IDUNICONEGOCIO { get; set; }
    /// <summary>
    /// SINALDIFERENCA - Sinal da diferença encontradas na conciliação.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: C 1
    /// </summary>
    public string? SINALDIFERENCA { get; set; }
    /// <summary>
    /// VLDIFERENCA - Valor da diferença encontrada na conciliação.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: N 15 - Decimal 2
    /// </summary>
    public decimal? VLDIFERENCA { get; set; }
    /// <summary>
    /// MOTIVOANULA - Motivo da anulação da transação.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: C 30
    /// </summary>
    public string? MOTIVOANULA { get; set; }
    /// <summary>
    /// IDMOVFINAN - Chave única do movimento financeiro do processador.<br/> 
    /// Obrigatório: Sim.<br/>
    /// Tamanho: N 9
    /// </summary>
    public long? IDMOVFINAN { get; set; }
}

/*
 * Carries one sale record whose properties are bound to camelCase JSON keys by JsonPropertyName.
 * Renaming a C# property leaves its JSON key unchanged, while changing an attribute string changes
 * the key that System.Text.Json reads and writes.
 */
using System.Text.Json.Serialization;

namespace Beltaro.Erp.Equals.Entity.Model
{
    public class Vendas
    {
        [JsonPropertyName("idEstabelecimentoErp")]
        public string IdEstabelecimentoErp { get; set; }
        
        /// <summary>
        /// Data is kept as text, so no date format is checked when it is read.
        /// </summary>
        [JsonPropertyName("data")]
        public string Data { get; set; }
        
        [JsonPropertyName("numeroUnicoErp")]
        public string NumeroUnicoErp { get; set; }
        
        [JsonPropertyName("localizador")]
        public string Localizador { get; set; }
        
        [JsonPropertyName("nomeCliente")]
        public string NomeCliente { get; set; }
        
        [JsonPropertyName("documentoCliente")]
        public string DocumentoCliente { get; set; }
        
        [JsonPropertyName("observacaoVenda")]
        public string ObservacaoVenda { get; set; }
        
        [JsonPropertyName("informacaoAdicional1Venda")]
        public string InformacaoAdicional1Venda { get; set; }
        
        [JsonPropertyName("informacaoAdicional2Venda")]
        public string InformacaoAdicional2Venda { get; set; }
        
        [JsonPropertyName("flagCancelamento")]
        public string FlagCancelamento { get; set; }
        
        [JsonPropertyName("idTransacao")]
        public string IdTransacao { get; set; }
        
        [JsonPropertyName("autorizacao")]
        public string Autorizacao { get; set; }
        
        /// <summary>
        /// Parcelas, IdAdquirente, IdBandeira and IdMeioCaptura are non-nullable int. Under default
        /// System.Text.Json settings, a JSON string or null for these keys makes deserialization
        /// throw, and an absent key leaves 0.
        /// </summary>
        [JsonPropertyName("parcelas")]
        public int Parcelas { get; set; }
        
        [JsonPropertyName("nsu")]
        public string Nsu { get; set; }
        
        [JsonPropertyName("tid")]
        public string Tid { get; set; }
        
        [JsonPropertyName("documento")]
        public string Documento { get; set; }
        
        [JsonPropertyName("idAdquirente")]
        public int IdAdquirente { get; set; }
        
        [JsonPropertyName("idBandeira")]
        public int IdBandeira { get; set; }
        
        [JsonPropertyName("idFormaPagamento")]
        public string IdFormaPagamento { get; set; }
        
        [JsonPropertyName("idMeioCaptura")]
        public int IdMeioCaptura { get; set; }
        
        [JsonPropertyName("observacaoTransacao")]
        public string ObservacaoTransacao { get; set; }
        
        [JsonPropertyName("informacaoAdicional1Pagamento")]
        public string InformacaoAdicional1Pagamento { get; set; }
        
        [JsonPropertyName("informacaoAdicional2Pagamento")]
        public string InformacaoAdicional2Pagamento { get; set; }
        
        /// <summary>
        /// Valor is a non-nullable decimal, so an absent key leaves 0 instead of null.
        /// </summary>
        [JsonPropertyName("valor")]
        public decimal Valor { get; set; }
        
        [JsonPropertyName("numeroPedido")]
        public string NumeroPedido { get; set; }
    }
}

/*
 * Holds the consumer data of one QrBeltaro send, returned by ObterQrBeltaroConsumidor for an
 * IdQrBeltaro. Every text field and the birth date may be null, so code copying it into a Pagar-me
 * Customer must allow for gaps.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// QrBeltaro Enviado Consumidor
/// </summary>
public class CtbQrBeltaroEnviadoConsumidor
{
    /// <summary>
    /// Own key; IdQrBeltaro links to the sent QrBeltaro header.
    /// </summary>
    public long IdQrBeltaroConsumidor { get; set; }

    public long IdQrBeltaro { get; set; }

    public string? Nome { get; set; }

    public string? Tipo { get; set; }

    public string? Email { get; set; }

    public string? CodigoLoja { get; set; }

    public string? Documento { get; set; }

    public string? TipoDocumento { get; set; }

    public string? Genero { get; set; }

    public string? Pais { get; set; }

    public string? Estado { get; set; }

    public string? Cidade { get; set; }

    public string? Cep { get; set; }

    public string? Logradouro { get; set; }

    public string? Complemento { get; set; }

    /// <summary>
    /// Phones are split into DDI, DDD and number, for the landline and the mobile alike.
    /// </summary>
    public string? DdiTelefone { get; set; }

    public string? DddTelefone { get; set; }

    public string? Telefone { get; set; }

    public string? DdiCelular { get; set; }

    public string? DddCelular { get; set; }

    public string? Celular { get; set; }

    public DateTime? DataNascimento { get; set; }
}

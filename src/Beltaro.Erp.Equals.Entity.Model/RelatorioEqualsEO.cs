/*
 * Tracks one report generation request by its ids, date range and StatusGeracao, along with page
 * count, attempt count and notes.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Enum;

namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Entidade do equals relatório
/// </summary>
public class RelatorioEqualsEO
{
    public long IdControleRelatorio { get; set; }
    public long IdRelatorio { get; set; }
    public DateTime DataIni { get; set; }
    public DateTime DataFim { get; set; }
    public long IdGeracao { get; set; }
    public StatusGeracao StatusGeracao { get; set; }
    /// <summary>
    /// Computed on each read from the enum member name, so CONCLUIDO reads as "CONCLUIDO", and a
    /// number outside the enum reads as its digits.
    /// </summary>
    public string DescStatusGeracao => StatusGeracao.ToString();
    public int QuantidadePaginas { get; set; }
    public bool IdGeracaoExcluido { get; set; }
    public string? Obs { get; set; }
    public int QuantidadeTentativas { get; set; }
    public DateTime DataCriacao { get; set; }
}

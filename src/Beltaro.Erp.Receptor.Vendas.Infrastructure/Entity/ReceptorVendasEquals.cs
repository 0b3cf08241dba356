namespace Beltaro.Erp.Receptor.Vendas.Entity;

/// <summary>
/// One row of CTB_CONTROLE_RELATORIO_EQUALS_DOWNLOAD (its columns are those of a downloaded Registro).
/// </summary>
public class ReceptorVendasEquals : RetornoEquals.Registro
{
}

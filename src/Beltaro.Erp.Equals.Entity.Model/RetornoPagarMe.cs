/*
 * Wraps a single Order as the outer object of a result.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

public class RetornoPagarMe
{
    public Order Order { get; set; }
}

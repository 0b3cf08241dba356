namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Item of a Pagar-me order; Amount is in cents.
/// </summary>
public class Items
{
    public string Code { get; set; }
    public string Description { get; set; }
    public int Quantity { get; set; }
    public int Amount { get; set; }
}

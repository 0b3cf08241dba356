/*
 * Describes a shipment by whole-number amount, description, recipient name and phone, and an
 * Address.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

public class Shipping
{
    public Int32 Amount { get; set; }
    public string Description { get; set; }
    public string Recipient_Name { get; set; }
    public string Recipient_Phone { get; set; }
    public Address Address { get; set; }
}

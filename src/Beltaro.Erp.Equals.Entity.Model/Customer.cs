/*
 * Models the customer of a Pagar-me order, with a nested Address and Phones; the text properties
 * carry no nullable markers, and nothing here fills them.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Customer of a Pagar-me order.
/// </summary>
public class Customer
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Code { get; set; }
    public string Document { get; set; }
    public string Document_Type { get; set; }
    public string Type { get; set; }
    public string Gender { get; set; }
    /// <summary>
    /// A non-nullable DateTime, so an unset birth date stays DateTime.MinValue.
    /// </summary>
    public DateTime Birthdate { get; set; }
    public Address Address { get; set; }
    public Phones Phones { get; set; }
}

public class Address
{
    public string Country { get; set; }
    public string State { get; set; }
    public string City { get; set; }
    public string Zip_Code { get; set; }
    public string Line_1 { get; set; }
    public string Line_2 { get; set; }
}

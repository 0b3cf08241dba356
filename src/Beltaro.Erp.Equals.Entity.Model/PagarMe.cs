/*
 * Defines the object shapes for an order and its result: an Order groups a Customer, Items and
 * Payments with closed and antifraud flags, and each Payments carries a method, an amount, Pix
 * expiry and Metadata. Gateway_Response pairs a code with a list of error messages.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

public class Options
{
    public bool Charge_Processing_Fee { get; set; }
    public bool Charge_Remainder_Fee { get; set; }
    public bool Liable { get; set; }
}

/// <summary>
/// The empty parentheses declare a primary constructor with no parameters, so an Order is built
/// like a type with a default constructor.
/// </summary>
public class Order()
{
    public string Code { get; set; }
    public Customer Customer { get; set; }
    public List<Items> Items { get; set; }
    public List<Payments> Payments { get; set; }
    public bool Closed { get; set; }
    public bool Antifraud_Enabled { get; set; }
}

public class Gateway_Response
{
    public string code { get; set; }
    public List<Errors> errors { get; set; }
}

public class Errors
{
    public string message { get; set; }
}

public class Payments
{
    public string Payment_Method { get; set; }
    /// <summary>
    /// Amount holds only whole numbers, unlike the decimal Valor kept in the
    /// CtbQrBeltaroEnviadoPagamento rows.
    /// </summary>
    public Int32 Amount { get; set; }
    public Pix Pix { get; set; }
    public Metadata Metadata { get; set; }
}

public class Metadata
{
    public string Cnpj { get; set; }
    public string Loja { get; set; }
    public string System { get; set; }
    public string System_Pdv { get; set; }
}

public class Phones
{
    public Home_Phone Home_Phone { get; set; }
    public Mobile_Phone Mobile_Phone { get; set; }
}

/// <summary>
/// Home_Phone and Mobile_Phone have the same three string fields but are separate types.
/// </summary>
public class Home_Phone
{
    public string Country_Code { get; set; }
    public string Area_Code { get; set; }
    public string Number { get; set; }
}

public class Mobile_Phone
{
    public string Country_Code { get; set; }
    public string Area_Code { get; set; }
    public string Number { get; set; }
}

public class Pix
{
    /// <summary>
    /// Not nullable, so an unset expiry stays DateTime.MinValue rather than null.
    /// </summary>
    public DateTime Expires_At { get; set; }
}

public class Additional_Information
{
    public string Name { get; set; }
    public string Value { get; set; }
}

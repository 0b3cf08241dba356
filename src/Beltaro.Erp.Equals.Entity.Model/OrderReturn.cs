namespace Beltaro.Erp.Equals.Entity.Model;

/// <summary>
/// Pagar-me's answer to a posted order. Member names are lower case, as in Gateway_Response, because
/// System.Text.Json matches them case-sensitively.
/// </summary>
public class OrderReturn
{
    public string id { get; set; }
    public string status { get; set; }
    public List<Charges> charges { get; set; }
}

public class Charges
{
    public Last_Transaction last_transaction { get; set; }
}

public class Last_Transaction
{
    public Gateway_Response gateway_response { get; set; }
}

/*
 * Assigns a whole-number amount to a recipient id, with a type and fee Options.
 */
namespace Beltaro.Erp.Equals.Entity.Model;

public class Split
{
    public int Amount { get; set; }
    public string Recipient_Id { get; set; }
    public string Type { get; set; }
    public Options Options { get; set; }
}

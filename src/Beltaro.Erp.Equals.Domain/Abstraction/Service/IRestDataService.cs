namespace Beltaro.Erp.Equals.Domain.Abstraction.Service
{
    /// <summary>
    /// Calls to the Equals and Pagar-me web services; a non-success status throws with the status
    /// code in the message, and the answer body comes back as text.
    /// </summary>
    public interface IRestDataService
    {
        Task<string> Post(string url, string json);
        Task<string> PostPagarme(string url, string json);
        Task<string> Get(string url);
    }
}

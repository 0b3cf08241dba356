//C# Version 7.3
namespace Beltaro.Erp.RequestApi
{
	/// <summary>
	/// Synchronous JSON HTTP calls; each takes a raw Authorization header value.
	/// </summary>
	public interface IRequestData
	{
		string Post( string url, string body, string token );
		string Get( string url, string token );
        void Delete(string url, string token);
	}
}

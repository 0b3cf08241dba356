/*
 * Sends every call through Send, which builds one request, adds a JSON Accept header, the
 * Authorization value and an optional JSON body, and uses a fresh client from the factory. The
 * body is read before the status is checked, so a failure can carry the body in its exception. Get
 * and Post read the Equals token on each call, while PostPagarme builds Basic credentials from the
 * Pagar-me key.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Service;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using System.Text;

namespace Beltaro.Erp.Equals.Domain.Service
{
    /// <summary>
    /// Sends JSON to the Equals API with AppSettings:Token as the Authorization header, and to
    /// Pagar-me with AppSettings:TokenPagarme as the Basic user. Clients come from the factory that
    /// Program registers; a non-success status throws with the status code in the message.
    /// </summary>
    public class RestDataService : IRestDataService
    {
        private readonly IConfiguration _configuration;
        private readonly IHttpClientFactory _httpClientFactory;

        public RestDataService(IConfiguration configuration, IHttpClientFactory httpClientFactory)
        {
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The token is read on every call and sent as given, with no scheme added.
        /// </summary>
        public Task<string> Post(string url, string json) => Send(HttpMethod.Post, url, json, _configuration.GetValue<string>("AppSettings:Token"));

        public Task<string> Get(string url) => Send(HttpMethod.Get, url, null, _configuration.GetValue<string>("AppSettings:Token"));

        public Task<string> PostPagarme(string url, string json)
        {
            var secretKey = _configuration.GetValue<string>("AppSettings:TokenPagarme") ?? "";
            // The key is the user name and the password is empty: key + ':' is UTF-8 encoded, then
            // Base64.
            return Send(HttpMethod.Post, url, json, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(secretKey + ":")));
        }

        private async Task<string> Send(HttpMethod method, string url, string? json, string? authorization)
        {
            using var request = new HttpRequestMessage(method, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // TryAddWithoutValidation lets a bare token through, which the typed Authorization
            // header would reject; a blank value sends no header.
            if (!string.IsNullOrWhiteSpace(authorization))
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            // Only calls with a body get Content, so Get sends none.
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");

            // Disposing a factory-made client leaves the factory's pooled handler in place, which
            // is the factory's intended use.
            using var client = _httpClientFactory.CreateClient();
            using var response = await client.SendAsync(request);
            // Read before the status check, so a failure message reads like "404 (Not Found): "
            // followed by the body.
            var body = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{(int)response.StatusCode} ({response.ReasonPhrase}): {body}", null, response.StatusCode);

            return body;
        }
    }
}

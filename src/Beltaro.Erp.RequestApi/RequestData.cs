//C# Version 7.3
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Beltaro.Erp.RequestApi
{
	/// <summary>
	/// Each call builds and disposes its own HttpClient, so headers never carry over between
	/// requests; every method blocks on .Result and reports a failure as a plain Exception whose
	/// message is the server's error body when one was sent.
	/// </summary>
	public class RequestData : IRequestData
	{
		public string Post(string url, string body, string token)
		{
			string result = null;
			HttpResponseMessage httpResponse = null;
			try
			{
				using (var httpClient = new HttpClient())
				{
					httpClient.DefaultRequestHeaders.Accept.Clear();
					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
					if (!String.IsNullOrWhiteSpace(token))
					{
						// The token is sent verbatim, so the caller supplies the scheme, for
						// example "Bearer abc"; a null or whitespace token sends no Authorization
						// header at all.
						httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
					}

					HttpContent content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
					// Blocking on .Result wraps transport failures such as a refused connection in
					// an AggregateException, whose generic message is what the outer catch carries
					// forward, with the real cause one level down.
					httpResponse = httpClient.PostAsync(url, content).Result;

					// A non-success status throws here, with the server's error body as its message,
					// and reaches the general catch.
					EnsureSuccessStatusCode(httpResponse);
					// 200  /  201
					if (httpResponse.StatusCode == HttpStatusCode.Created ||
						httpResponse.StatusCode == HttpStatusCode.OK)
					{
						// Other 2xx statuses, such as 204 No Content or 202 Accepted, pass the
						// status check but skip this read, so the method returns null for them.
						result = System.Text.Encoding.UTF8.GetString(httpResponse.Content.ReadAsByteArrayAsync().Result);
					}
				}

				return result;
			}
			catch (WebException ex)
			{
				// Builds the message from the body of the exception's response when one is
				// readable, else from the exception's own message.
				var responseBody = string.Empty;
				var responseBodyStream = ex.Response?.GetResponseStream();
				if (responseBodyStream != null)
				{
					using (var streamReader = new StreamReader(responseBodyStream))
					{
						responseBody = streamReader.ReadToEnd();
					}
				}
				if( String.IsNullOrWhiteSpace( responseBody ) )
                {
					responseBody = ex.Message;
				}

				throw new Exception(responseBody);
			}
			catch (Exception ex)
			{
				// Rethrows as a plain Exception with the same message; the original exception, with
				// its status code and stack trace, is kept as the inner exception.
				throw new Exception(ex.Message, ex);
			}
			finally
			{
				// The body string is already copied out, so disposing the response here does not
				// affect the returned value.
				if (httpResponse != null)
				{
					httpResponse.Dispose();
					httpResponse = null;
				}
			}
		}

		/// <summary>
		/// Same flow as Post, but only 200 yields a body; any other success status returns null.
		/// </summary>
		public string Get( string url, string token ) 
		{
			string result = null;
			HttpResponseMessage httpResponse = null;
			using (var httpClient = new HttpClient())
			{
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if ( !String.IsNullOrWhiteSpace( token ) )
				{
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token );
				}

				try
				{
					httpResponse = httpClient.GetAsync(url).Result;

					EnsureSuccessStatusCode(httpResponse);
					// 200
					if (httpResponse.StatusCode == HttpStatusCode.OK)
					{
						result = System.Text.Encoding.UTF8.GetString(httpResponse.Content.ReadAsByteArrayAsync().Result);
					}

					return result;
				}
				catch (WebException ex)
				{
					var responseBody = string.Empty;
					var responseBodyStream = ex.Response?.GetResponseStream();
					if (responseBodyStream != null)
					{
						using (var streamReader = new StreamReader(responseBodyStream))
						{
							responseBody = streamReader.ReadToEnd();
						}
					}
					if (String.IsNullOrWhiteSpace(responseBody))
					{
						responseBody = ex.Message;
					}

					throw new Exception(responseBody);
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message, ex);
				}
				finally {
					if (httpResponse != null) {
						httpResponse.Dispose();
						httpResponse = null;
					}
				}
			}
		}

		/// <summary>
		/// Like Get, except the response body is discarded on success; only failures surface, as
		/// exceptions.
		/// </summary>
		public void Delete(string url, string token)
		{
			HttpResponseMessage httpResponse = null;
			using (var httpClient = new HttpClient())
			{
				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if (!String.IsNullOrWhiteSpace(token))
				{
					httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
				}

				try
				{
					httpResponse = httpClient.DeleteAsync(url).Result;

					EnsureSuccessStatusCode(httpResponse);
				}
				catch (WebException ex)
				{
					var responseBody = string.Empty;
					var responseBodyStream = ex.Response?.GetResponseStream();
					if (responseBodyStream != null)
					{
						using (var streamReader = new StreamReader(responseBodyStream))
						{
							responseBody = streamReader.ReadToEnd();
						}
					}
					if (String.IsNullOrWhiteSpace(responseBody))
					{
						responseBody = ex.Message;
					}

					throw new Exception(responseBody);
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message, ex);
				}
				finally
				{
					if (httpResponse != null)
					{
						httpResponse.Dispose();
						httpResponse = null;
					}
				}
			}

		}

		/// <summary>
		/// HttpClient raises no WebException: an error status is read here, and the body the server
		/// sent with it, when there is one, becomes the exception's message.
		/// </summary>
		private static void EnsureSuccessStatusCode(HttpResponseMessage httpResponse)
		{
			// Example: a 404 with body {"error":"missing"} throws that text; a 404 with an empty
			// body falls through to the built-in check, which throws HttpRequestException naming
			// the status, later wrapped by the caller's general catch.
			if (!httpResponse.IsSuccessStatusCode)
			{
				var responseBody = httpResponse.Content.ReadAsStringAsync().Result;
				if (!String.IsNullOrWhiteSpace(responseBody))
				{
					throw new Exception(responseBody);
				}
			}
			// For success statuses this call does nothing, so a 2xx response returns normally.
			httpResponse.EnsureSuccessStatusCode();
		}
	}
}

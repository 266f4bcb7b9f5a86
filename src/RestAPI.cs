/*
 * Sends GET, POST and PUT requests that ask for JSON, with optional authentication. The public
 * wrappers build a Basic header from a username and password, or a Bearer header from a token, and
 * pass it to one core builder per verb. Each builder creates a new HttpClient and request, asks
 * for application/json, attaches the Authorization header and at most one extra custom header,
 * adds a UTF-8 string body for POST and PUT when one is given, and returns the raw response. The
 * helpers ending in Content await that response and read its body as a string. Calls share no
 * state except the process-wide TLS setting made on the GET path.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxviVex {
   class RestAPI {
    public static async Task<HttpResponseMessage> GetHttpResponse(string url) {
      // Passing four arguments selects the private overload below with no Authorization header and
      // no extra header, so the request goes out unauthenticated.
      return await GetHttpResponse(url, null, null, null);
    }

    public static async Task<HttpResponseMessage> GetHttpResponseWithBasicAuth(string url, string username, string password) {
      // The Basic credential is whatever Base64.Encode returns for username, a colon and password;
      // for user "a" and password "b" it encodes "a:b". No extra header is added.
      return await GetHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode(username + ":" + password)));
    }

    public static async Task<HttpResponseMessage> GetHttpResponseWithBearerToken(string url, string token, string additionalHeader = null, string additionalHeaderValue = null) {
      return await GetHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), additionalHeader, additionalHeaderValue);
    }

    private static async Task<HttpResponseMessage> GetHttpResponse(string url, AuthenticationHeaderValue authHeader, string additionalHeader = null, string additionalHeaderValue = null) {
      var httpClient = new HttpClient();
      // Let the operating system choose the TLS protocol versions
      ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
      var request = new HttpRequestMessage(HttpMethod.Get, url);
      request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

      // Use HTTP Authentication
      if (authHeader != null)
        request.Headers.Authorization = authHeader;

      // Use other HTTP Authentication value (ex: Ocp-Apim-Subscription-Key: 'ID+')
      if (!string.IsNullOrWhiteSpace(additionalHeader))
        request.Headers.Add(additionalHeader, additionalHeaderValue);

      // Error status codes come back as an ordinary response rather than an exception, so callers
      // must check the status themselves.
      return await httpClient.SendAsync(request);
    }

    private static async Task<string> GetHttpResponseContent(string url, AuthenticationHeaderValue authHeader) {
      var httpResponseMessage = await GetHttpResponse(url, authHeader);
      // The body is read whether or not the status shows success, so an error payload is returned
      // just like normal data.
      return await httpResponseMessage.Content.ReadAsStringAsync();
    }

    public static async Task<HttpResponseMessage> PostHttpResponseWithBasicAuth(string url, string username, string password, string content, string contentType = "application/json") {
      return await PostHttpResponse(url, new AuthenticationHeaderValue("Basic", Base64.Encode(username + ":" + password)), content, contentType);
    }

    /// <summary>
    /// A null authHeader sends the request without an Authorization header; taking the header
    /// object directly lets callers use schemes other than Basic and Bearer.
    /// </summary>
    public static async Task<HttpResponseMessage> PostHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      var httpClient = new HttpClient();
      var request = new HttpRequestMessage(HttpMethod.Post, url);
      request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

      // Use HTTP Authentication
      if (authHeader != null)
        request.Headers.Authorization = authHeader;

      // Use other HTTP Authentication value (ex: Ocp-Apim-Subscription-Key: 'ID+')
      if (!string.IsNullOrWhiteSpace(additionalHeader))
        request.Headers.Add(additionalHeader, additionalHeaderValue);

      // Set POST content
      if (!string.IsNullOrWhiteSpace(content))
        request.Content = new StringContent(content, Encoding.UTF8, contentType); /* stuff string into http content */

      return await httpClient.SendAsync(request);
    }

    private static async Task<string> PostHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      var httpResponseMessage = await PostHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
      return await httpResponseMessage.Content.ReadAsStringAsync();
    }

    private static async Task<HttpResponseMessage> PutHttpResponse(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      var httpClient = new HttpClient();
      var request = new HttpRequestMessage(HttpMethod.Put, url);
      request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

      // Use HTTP Authentication
      if (authHeader != null)
        request.Headers.Authorization = authHeader;

      // Use other HTTP Authentication value (ex: Ocp-Apim-Subscription-Key: 'ID+')
      if (!string.IsNullOrWhiteSpace(additionalHeader))
        request.Headers.Add(additionalHeader, additionalHeaderValue);

      // Null, empty or whitespace-only content leaves the request with no body, so no Content-Type
      // is sent and contentType is ignored.
      if (!string.IsNullOrWhiteSpace(content))
        request.Content = new StringContent(content, Encoding.UTF8, contentType); /* stuff string into http content */

      return await httpClient.SendAsync(request);
    }

    /// <summary>
    /// Returns the PUT response body as a string whatever the status code.
    /// </summary>
    public static async Task<string> PutHttpResponseContent(string url, AuthenticationHeaderValue authHeader, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      var httpResponseMessage = await PutHttpResponse(url, authHeader, content, contentType, additionalHeader, additionalHeaderValue);
      return await httpResponseMessage.Content.ReadAsStringAsync();
    }

    public static async Task<HttpResponseMessage> PostHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      // The token is sent as given after the Bearer scheme, and an extra header such as a
      // subscription key can be passed alongside it.
      return await PostHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
    }

    public static async Task<HttpResponseMessage> PutHttpResponseWithBearerToken(string url, string token, string content, string contentType = "application/json", string additionalHeader = null, string additionalHeaderValue = null) {
      return await PutHttpResponse(url, new AuthenticationHeaderValue("Bearer", token), content, contentType, additionalHeader, additionalHeaderValue);
    }
  }
}

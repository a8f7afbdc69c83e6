using System.Net.Http.Headers;
using System.Text;

using IdentityModel.Client;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.CloudLink.Broker.Orchestration;

internal static class HttpClientExtensions
{
    public static async Task<string> GetPasswordToken(
        this HttpClient client, HttpMethod method, string endpoint, string userName, string password, string clientId, string secret)
    {
        // OAuth2 resource owner password grant, sent as form fields.
        Dictionary<string, string> tokenRequest = new() { ["grant_type"] = "password", ["username"] = userName, ["password"] = password };
        HttpRequestMessage http = new()
        {
            Method = method,
            RequestUri = new Uri(endpoint),
            Content = new FormUrlEncodedContent(tokenRequest)
        };

        // Client credentials go in a Basic header; this sets the default header on the passed
        // client, so it applies to every later request made with that client.
        client.DefaultRequestHeaders.Authorization
            = new AuthenticationHeaderValue("basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{clientId}:{secret}")));

        HttpResponseMessage response = await client.SendAsync(http);
        response.EnsureSuccessStatusCode();
        string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // Returns null when the response has no access_token.
        return JObject.Parse(json).Value<string>("access_token");
    }


    public static async Task<TResponse?> GetRequest<TResponse>(this HttpClient client, string endpoint, string token, string identifier)
    {
        string url = string.Format(endpoint, Uri.EscapeDataString(identifier));
        UriBuilder builder = new(url);
        HttpRequestMessage requestMessage = new()
        {
            Method = HttpMethod.Get,
            RequestUri = builder.Uri
        };
        client.SetBearerToken(token);
        HttpResponseMessage response = await client.SendAsync(requestMessage);
        // Non-success status codes throw HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();
        string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<TResponse?>(content);
    }

    /// <summary>
    /// Sends an HTTP request to certain endpoint with the <paramref name="method"/>. The request will be encapsulated
    /// into the body of the HTTP request. This function is using the given access <paramref name="token"/> to perform
    /// the request.
    /// </summary>
    /// <typeparam name="TRequest">Generic type of the argument.</typeparam>
    /// <typeparam name="TResponse">Generic type of the response.</typeparam>
    /// <param name="client">This "<see cref="HttpClient"/>" argument.</param>
    /// <param name="method">The HTTP method to be used in request.</param>
    /// <param name="endpoint">The URL of the end point.</param>
    /// <param name="token">Access bearer token to access the service.</param>
    /// <param name="request">The argument value to be passed with the request.</param>
    /// <returns>The HTTP response value as a <see cref="TResponse"/> instance.</returns>
    public static async Task<TResponse?> RequestResponse<TRequest, TResponse>(
        this HttpClient client,
        HttpMethod method,
        string endpoint,
        string token,
        TRequest request)
    {
        HttpResponseMessage response = await client.SendRequest(method, endpoint, token, request);
        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // An empty body deserializes to null.
        return JsonConvert.DeserializeObject<TResponse>(body);
    }

    /// <summary>
    /// The request is serialized as JSON in the body with UTF-8 encoding.
    /// </summary>
    public static async Task<HttpResponseMessage> SendRequest<T>(this HttpClient client, HttpMethod method, string endpoint, string token, T request)
    {
        HttpRequestMessage http = new()
        {
            Method = method,
            RequestUri = new Uri(endpoint),
            Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
        };

        client.SetBearerToken(token);
        HttpResponseMessage response = await client.SendAsync(http);
        response.EnsureSuccessStatusCode();
        return response;
    }
}

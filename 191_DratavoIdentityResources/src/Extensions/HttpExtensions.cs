using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Extensions;

/// <summary>
/// Header and body helpers of the API request handler.
/// </summary>
public static class HttpExtensions
{
    /// <summary>
    /// Asks for the given API version through the api-version header, replacing any earlier one.
    /// </summary>
    public static void SetVersionHeader(this HttpClient httpClient, string apiVersion)
    {
        httpClient.DefaultRequestHeaders.Remove("api-version");
        httpClient.DefaultRequestHeaders.Add("api-version", apiVersion);
    }

    public static void SetBearerToken(this HttpClient httpClient, string accessToken)
    {
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
    }

    public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content)
    {
        string json = await content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonConvert.DeserializeObject<T>(json);
    }
}

using System.Net;
using Dratavo.Identity.Resources.Model;
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Exceptions;

/// <summary>
/// Turns a failed API response into the exception the request handler throws.
/// </summary>
internal static class ExceptionHandler
{
    /// <summary>
    /// 400 gives InvalidApiRequestDataException, any other status an HttpRequestException carrying the
    /// status code. The message is the wrapped response's message, else its exception part, else the raw body.
    /// </summary>
    internal static System.Exception CreateExceptionFromResponseErrors(HttpResponseMessage response)
    {
        string content = response.Content?.ReadAsStringAsync().Result;
        string message = ReadMessage(content) ?? response.ReasonPhrase;

        if (response.StatusCode == HttpStatusCode.BadRequest)
        {
            return new InvalidApiRequestDataException(message);
        }

        return new HttpRequestException(message, null, response.StatusCode);
    }

    private static string ReadMessage(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return null;
        }

        try
        {
            ApiResponse apiResponse = JsonConvert.DeserializeObject<ApiResponse>(content);
            return apiResponse?.Message ?? apiResponse?.ResponseException?.ToString() ?? content;
        }
        catch (JsonException)
        {
            return content;
        }
    }
}

/*
 * Shared helpers for argument checks, HTTP client header setup, and JSON response handling that
 * picks between a success shape and an error shape. Also covers int-to-enum conversion with a
 * fallback and random password generation.
 */
namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    public static class CommonUtils
    {
        public static void ValidateParam(
            object param,
            string parameterName)
        {
            // A null argument does not match the typed string pattern, so it falls through to case
            // null. A non-null value of any other type, such as an empty list, passes.
            switch (param)
            {
                // For example, "   " throws ArgumentException, while " a " passes.
                case string str when string.IsNullOrWhiteSpace(str):
                    throw new ArgumentException($"{parameterName} parameter is empty or contain only whitespaces");
                case null:
                    throw new ArgumentNullException($"{parameterName} parameter is null");
            }
        }

        public static string ToCommaSeparatedString(this string[] values)
        {
            ValidateParam(values, nameof(values));
            // Joins with a comma and a space: ["a","b"] gives "a, b", and an empty array gives an
            // empty string.
            return string.Join(", ", values);
        }

        public static void AddHeadersToHttpClient(
            HttpClient httpClient,
            bool setExpectContinueHeader,
            Dictionary<string, string> headers = null)
        {
            CommonUtils.ValidateParam(httpClient, nameof(httpClient));

            if (setExpectContinueHeader)
            {
                // Passing false leaves any existing ExpectContinue value as it was.
                httpClient.DefaultRequestHeaders.ExpectContinue = true;
            }

            if (headers == null)
            {
                return;
            }

            foreach (var header in headers)
            {
                // DefaultRequestHeaders apply to every later request on this client, and Add
                // appends, so a key already present gains a second value rather than being
                // replaced.
                httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
            }
        }

        public static async Task<(T response, TError errorResponse)> CheckAndDeserializeHttpResponse<T, TError>(this HttpResponseMessage response, bool readErrorResponse = false)
            where T : class
            where TError : class
        {
            CommonUtils.ValidateParam(response, nameof(response));
            if (response.IsSuccessStatusCode)
            {
                var responseValue = await response.Content.ReadFromJsonAsync<T>();
                return (responseValue, default);
            }
            else if (readErrorResponse)
            {
                var responseValue = await response.Content.ReadFromJsonAsync<TError>();
                return (null, responseValue);
            }
            // A non-success response without readErrorResponse throws; for a 404, the message ends
            // with NotFound.
            throw new HttpRequestException($"Got error while reading response. Status code: {response.StatusCode}");
        }

        public static T EnumTryParse<T>(int value, T defaultValue)
        where T : struct
        {
            // IsDefined only accepts named values, so for a flags enum with members 1 and 2, the
            // value 3 returns defaultValue. It also throws if T is not based on int.
            return Enum.IsDefined(typeof(T), value) ? (T)Enum.ToObject(typeof(T), value) : defaultValue;
        }

        public static string GenerateRandomPassword(int length = 10)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[length];
                rng.GetBytes(buffer);
                // The length counts random bytes, not characters. The default of 10 bytes encodes
                // to 16 Base64 characters ending in "==", and a length of 0 gives an empty string.
                return Convert.ToBase64String(buffer);
            }
        }
    }
}

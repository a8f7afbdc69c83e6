using System.Net;
using Dratavo.Identity.Resources.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// A token endpoint response: the JSON body, read by name, or the error that replaced it.
    /// </summary>
    public class AuthorizationResponse
    {
        private readonly JObject json;

        public AuthorizationResponse(string raw)
        {
            try
            {
                json = string.IsNullOrWhiteSpace(raw) ? null : JObject.Parse(raw);
            }
            catch (JsonReaderException ex)
            {
                Exception = ex;
                ErrorType = ErrorTypes.Exception;
            }
        }

        public AuthorizationResponse(System.Exception exception)
        {
            Exception = exception;
            ErrorType = ErrorTypes.Exception;
        }

        public AuthorizationResponse(HttpStatusCode statusCode, string reason, string content) : this(content)
        {
            HttpStatusCode = statusCode;
            ErrorType = ErrorTypes.Http;
        }

        public ErrorTypes ErrorType { get; }

        public System.Exception Exception { get; }

        public HttpStatusCode HttpStatusCode { get; }

        /// <summary>
        /// The named value as text, or null; names match without regard to case.
        /// </summary>
        protected string TryGet(string name)
        {
            JToken token = Find(name);
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        /// <summary>
        /// A JSON array gives its items; a string gives its space-separated parts (as an OAuth scope does).
        /// </summary>
        protected IEnumerable<string> TryGetStringArray(string name)
        {
            JToken token = Find(name);
            if (token is JArray array)
            {
                return array.Select(item => item.ToString()).ToList();
            }

            string value = token?.Type == JTokenType.String ? token.ToString() : null;
            return string.IsNullOrEmpty(value)
                ? Enumerable.Empty<string>()
                : value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        protected int TryGetInteger(string name)
        {
            return int.TryParse(TryGet(name), out int value) ? value : 0;
        }

        private JToken Find(string name)
        {
            return json?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}

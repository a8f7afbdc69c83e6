using System.Text.Json.Serialization;

namespace Dratavo.Connect.FileStoreService.ErrorHandling
{
    /// <summary>
    /// Represents an error view with a specific error code and optional parameter.
    /// </summary>
    public class ErrorView
    {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        [JsonPropertyName("errorCode")]
        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Gets the parameter associated with the error, if any.
        /// </summary>
        [JsonPropertyName("parameter")]
        public string? Parameter { get; set; }
    }

}

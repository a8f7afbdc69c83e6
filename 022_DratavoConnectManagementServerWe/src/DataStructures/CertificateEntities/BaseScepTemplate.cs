using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    /// <summary>
    /// Shared SCEP settings. UseScepClient defaults to true, so JSON that omits useClient
    /// deserializes as true rather than false. RetryDelayInSeconds is in seconds, e.g. 3 attempts
    /// at 10 gives up to 30 seconds of waiting.
    /// </summary>
    public class BaseSCEPTemplate
    {
        /// <summary>
        /// Gets or sets the unique name for this SCEP configuration, typically used as a lookup alias in SCEP proxy contexts
        /// </summary>
        [JsonPropertyName("scepName")]
        public string ScepName { get; set; }

        /// <summary>
        /// Gets or sets the SCEP service URL
        /// </summary>
        [JsonPropertyName("serviceUrl")]
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the number of retry attempts
        /// </summary>
        [JsonPropertyName("retryAttempts")]
        public int RetryAttempts { get; set; }

        /// <summary>
        /// Gets or sets the retry delay in seconds
        /// </summary>
        [JsonPropertyName("retryDelayInSeconds")]
        public int RetryDelayInSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use SCEP Client to hosted CA.
        /// </summary>
        [JsonPropertyName("useClient")]
        public bool UseScepClient { get; set; } = true;
    }
}

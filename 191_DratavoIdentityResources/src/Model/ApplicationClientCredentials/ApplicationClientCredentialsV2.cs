namespace Dratavo.Identity.Resources.Model.ApplicationClientCredentials
{
    using Newtonsoft.Json;

    /// <summary>
    /// Application client credentials.
    /// </summary>
    public class ApplicationClientCredentialsV2
    {
        /// <summary>
        /// Application reference id.
        /// </summary>
        [JsonProperty]
        public string ApplicationReferenceId { get; private set; }

        /// <summary>
        /// Client Id
        /// </summary>
        [JsonProperty]
        public string ClientId { get; private set; }

        /// <summary>
        /// Client Secret
        /// </summary>
        [JsonProperty]
        public string ClientSecret { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationClientCredentialsV2()
        {
        }
    }
}

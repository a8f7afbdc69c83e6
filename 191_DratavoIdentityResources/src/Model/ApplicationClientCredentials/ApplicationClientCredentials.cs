namespace Dratavo.Identity.Resources.Model.ApplicationClientCredentials
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Application client credentials.
    /// </summary>
    public class ApplicationClientCredentials: ApplicationClientCredentialsV2
    {
        /// <summary>
        /// Application id.
        /// </summary>
        [JsonProperty]
        public int ApplicationId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationClientCredentials()
        {
        }
    }
}

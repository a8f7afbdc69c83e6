using Newtonsoft.Json;
using System;

namespace Dratavo.Identity.Resources.Model.ApplicationClientCredentials
{
    /// <summary>
    /// Dynamic OIDC Client Registration Response
    /// </summary>
    public class DynamicOidcClientRegistrationResponse
    {
        /// <summary>
        /// Client Id
        /// </summary>
        [JsonProperty]
        public string ClientId { get; set; }

        /// <summary>
        /// Client secret
        /// </summary>
        [JsonProperty]
        public string ClientSecret { get; set; }

        /// <summary>
        ///  Creation Date
        /// </summary>
        [JsonProperty]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Updated Date
        /// </summary>
        [JsonProperty]
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public DynamicOidcClientRegistrationResponse()
        {
        }
    }
}

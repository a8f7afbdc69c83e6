using Newtonsoft.Json;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which defines the authentication schemes supported by the provider configuration.
    /// </summary>
    public sealed class AuthenticationScheme
    {
        /// <summary>
        /// Authentication Type Identifier.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string AuthenticationType { get; set; }

        /// <summary>
        /// Description of the Authentication Scheme.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Name of the Authentication Scheme.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}

using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// Represents the Web Entity Authentication Options.
    /// </summary>
    public class AuthenticationOptionsView
    {
        /// <summary>
        /// Gets or sets the AuthenticationOptionsDRATAVOConnect.
        /// </summary>
        /// <value>
        /// The dratavoConnectAuthEnabled.
        /// </value>
        [JsonProperty("dratavoConnect")]
        [JsonPropertyName("dratavoConnect")]
        public AuthenticationOptionsDRATAVOConnectView DratavoConnect { get; set; }

        /// <summary>
        /// Gets or sets the AuthenticationOptionsDRATAVOIdentity.
        /// </summary>
        /// <value>
        /// The dratavoIdentityAuthEnabled.
        /// </value>
        [JsonProperty("dratavoIdentity")]
        [JsonPropertyName("dratavoIdentity")]
        public AuthenticationOptionsDRATAVOIdentityView DratavoIdentity { get; set; }

        /// <summary>
        /// Gets or sets the AuthenticationOptionsIdentityProviders.
        /// </summary>
        /// <value>
        /// The identityProvider.
        /// </value>
        [JsonProperty("identityProvider")]
        [JsonPropertyName("identityProvider")]
        public AuthenticationOptionsIdentityProvidersView IdentityProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationOptionsView"/> class.
        /// </summary>
        public AuthenticationOptionsView()
        {
            // All three option groups start non-null, so serialization always emits every section
            // even when nothing is configured.
            DratavoConnect = new AuthenticationOptionsDRATAVOConnectView();
            DratavoIdentity = new AuthenticationOptionsDRATAVOIdentityView();
            IdentityProvider = new AuthenticationOptionsIdentityProvidersView();
        }
    }
}

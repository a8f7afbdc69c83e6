using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.SamlMetadataExchangeApiResponse
{
    /// <summary>
    /// Saml metadata exchange api response;
    /// </summary>
    public class SamlMetadataExchangeApiResponse
    {
        /// <summary>
        /// Saml metadata exchange api response constructor;
        /// </summary>
        [JsonConstructor]
        public SamlMetadataExchangeApiResponse()
        {
        }

        /// <summary>
        /// Application Id.
        /// </summary>
        [JsonProperty]
        public int ApplicationId { get; private set; }
    }
}

using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.SamlMetadataExchangeApiResponse
{
    /// <summary>
    /// Saml metadata exchange api response;
    /// </summary>
    public class SamlMetadataExchangeApiResponseV2
    {
        /// <summary>
        /// Saml metadata exchange api response constructor;
        /// </summary>
        [JsonConstructor]
        public SamlMetadataExchangeApiResponseV2()
        {
        }

        /// <summary>
        /// Application Reference Id.
        /// </summary>
        [JsonProperty]
        public string ApplicationReferenceId { get; private set; }
    }
}

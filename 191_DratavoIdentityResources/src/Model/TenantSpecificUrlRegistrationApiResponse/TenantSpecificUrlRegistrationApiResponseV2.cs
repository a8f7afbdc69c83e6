using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationApiResponse
{
    /// <summary>
    /// Class for holding tenant specifc url registration api response
    /// </summary>
    public class TenantSpecificUrlRegistrationApiResponseV2
    {
        /// <summary>
        ///  Tenant reference id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantReferenceId { get; private set; }

        /// <summary>
        ///  Application reference id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ApplicationReferenceId { get; private set; }

        /// <summary>
        /// Issuer name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Issuer { get; private set; }
    }
}

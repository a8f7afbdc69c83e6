using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantDetailsApiResponse
{
    /// <summary>
    /// Class for holding tenant api response
    /// </summary>
    public class TenantDetailsApiResponseV2
    {
        /// <summary>
        /// Tenant Reference Id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Tenant Name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantName { get; private set; }

        /// <summary>
        /// Company Name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CompanyName { get; private set; }

        /// <summary>
        /// Country Iso Code
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CountryIsoCode { get; private set; }

        /// <summary>
        /// Tenant identity url
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantIdentityUrl { get; private set; }
    }
}

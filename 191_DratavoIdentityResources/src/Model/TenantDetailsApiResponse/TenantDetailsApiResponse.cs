using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantDetailsApiResponse
{
    /// <summary>
    /// Class for holding tenant api response
    /// </summary>
    public class TenantDetailsApiResponse: TenantDetailsApiResponseV2
    {
        /// <summary>
        /// Tenant Id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; private set; }
    }
}

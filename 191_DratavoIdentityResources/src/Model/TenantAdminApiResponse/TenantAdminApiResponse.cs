using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantAdminApiResponse
{
    /// <summary>
    /// Class for holding tenant admin api response
    /// </summary>
    public class TenantAdminApiResponse: TenantAdminApiResponseV2
    {
        /// <summary>
        /// Tenant admin id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; private set; }
    }
}

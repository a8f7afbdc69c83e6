using Newtonsoft.Json;
using Dratavo.Identity.Resources.Model.TenantAdminApiResponse;
using Dratavo.Identity.Resources.Model.TenantDetailsApiResponse;

namespace Dratavo.Identity.Resources.Model.TenantApiResponse
{
    /// <summary>
    /// Class for holding tenant information
    /// </summary>
    public class TenantApiResponseV2
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public TenantApiResponseV2()
        {
            // Both parts are created up front, so the properties are not null even when the JSON
            // leaves them out.
            TenantDetails = new TenantDetailsApiResponseV2();
            // TenantAdminDetails is skipped when null on output, but it is never null unless the
            // JSON sets it so.
            TenantAdminDetails = new TenantAdminApiResponseV2();
        }

        /// <summary>
        /// Tenant details.
        /// </summary>
        [JsonProperty]
        public TenantDetailsApiResponseV2 TenantDetails { get; private set; }

        /// <summary>
        /// Tenant admin details.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TenantAdminApiResponseV2 TenantAdminDetails { get; private set; }
    }
}

using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantApiResponse
{
    /// <summary>
    /// Class for holding tenant information
    /// </summary>
    public class TenantApiResponse
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public TenantApiResponse()
        {
            // Both parts are created up front, so the properties are not null even when the JSON
            // leaves them out.
            TenantDetails = new TenantDetailsApiResponse.TenantDetailsApiResponse();
            // TenantAdminDetails is skipped when null on output, but it is never null unless the
            // JSON sets it so.
            TenantAdminDetails = new TenantAdminApiResponse.TenantAdminApiResponse();
        }

        /// <summary>
        /// Tenant details.
        /// </summary>
        [JsonProperty]
        public TenantDetailsApiResponse.TenantDetailsApiResponse TenantDetails { get; private set; }

        /// <summary>
        /// Tenant admin details.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TenantAdminApiResponse.TenantAdminApiResponse TenantAdminDetails { get; private set; }
    }
}

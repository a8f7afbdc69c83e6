/*
 * Reference-id form of the tenant rename request; the constructor's tenantId argument becomes
 * TenantReferenceId.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.UpdateTenantRequest
{
    /// <summary>
    /// Update tenant request.
    /// </summary>
    public class UpdateTenantRequestV2
    {
        /// <summary>
        /// Tenant reference id.
        /// </summary>
        [JsonProperty]
        public string TenantReferenceId { get; set; }

        /// <summary>
        /// Tenant name.
        /// </summary>
        [JsonProperty]
        public string TenantName { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateTenantRequestV2(string tenantId, string tenantName)
        {
            // Only null is rejected for the reference id: "" passes here, unlike tenantName, for
            // which "" also throws.
            if (tenantId == null)
            {
                throw new System.ArgumentException(nameof(tenantId));
            }

            if (string.IsNullOrEmpty(tenantName))
            {
                throw new System.ArgumentNullException(nameof(tenantName));
            }

            // The string passed as tenantId is stored unchanged as TenantReferenceId, with no
            // trimming or format check.
            TenantReferenceId = tenantId;
            TenantName = tenantName;
        }
    }
}

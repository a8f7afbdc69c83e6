    /*
     * Request to rename a tenant identified by a positive integer id; the constructor checks both
     * inputs, while the public setters allow later changes without checks.
     */
    using Newtonsoft.Json;

    namespace Dratavo.Identity.Resources.Model.UpdateTenantRequest
    {
        /// <summary>
        /// Update tenant request.
        /// </summary>
        public class UpdateTenantRequest
        {
            /// <summary>
            /// Tenant identifier.
            /// </summary>
            [JsonProperty]
            public int TenantId { get; set; }

            /// <summary>
            /// Tenant name.
            /// </summary>
            [JsonProperty]
            public string TenantName { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            public UpdateTenantRequest(int tenantId, string tenantName)
            {
                // tenantId of 0 or below fails with ArgumentException, whereas a null or empty
                // name fails with ArgumentNullException, so callers must catch both types.
                if (tenantId <= 0)
                {
                    throw new System.ArgumentException(nameof(tenantId));
                }

                // A whitespace-only name such as " " passes this check.
                if (string.IsNullOrEmpty(tenantName))
                {
                    throw new System.ArgumentNullException(nameof(tenantName));
                }

                TenantId = tenantId;
                TenantName = tenantName;
            }
        }
    }

/*
 * Request to apply an ApplicationActionTypes action to one application of one tenant; the
 * constructor accepts only ids of 1 or more, while the public setters let later code overwrite the
 * values with no checks.
 */
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model.ApplicationUpdateRequest
{
    /// <summary>
    /// Application update request.
    /// </summary>
    public class ApplicationUpdateRequest
    {
        /// <summary>
        ///  Tenant id.
        /// </summary>
        [JsonProperty]
        public int TenantId { get; set; }

        /// <summary>
        ///  Application id.
        /// </summary>
        [JsonProperty]
        public int ApplicationId { get; set; }

        /// <summary>
        ///  Application action.
        /// </summary>
        [JsonProperty]
        public ApplicationActionTypes Action { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationUpdateRequest(
            int tenantId,
            int applicationId,
            ApplicationActionTypes action)
        {
            // Tenant is checked before application, so when both are 0 the ArgumentException names
            // tenantId, carried as its message text.
            if (tenantId < 1)
            {
                throw new System.ArgumentException(nameof(tenantId));
            }

            if (applicationId < 1)
            {
                throw new System.ArgumentException(nameof(applicationId));
            }

            TenantId = tenantId;
            ApplicationId = applicationId;
            // The action is stored as given; any enum value, including an undefined number, is
            // accepted.
            Action = action;
        }
    }
}

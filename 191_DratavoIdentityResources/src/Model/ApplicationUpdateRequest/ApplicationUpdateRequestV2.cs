/*
 * Reference-id form of the update request: both ids are strings that must be non-empty when
 * constructed, though the public setters allow later changes unchecked.
 */
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model.ApplicationUpdateRequest
{
    /// <summary>
    /// Application update request.
    /// </summary>
    public class ApplicationUpdateRequestV2
    {
        /// <summary>
        ///  Tenant reference id.
        /// </summary>
        [JsonProperty]
        public string TenantReferenceId { get; set; }

        /// <summary>
        ///  Application reference id.
        /// </summary>
        [JsonProperty]
        public string ApplicationReferenceId { get; set; }

        /// <summary>
        ///  Application action.
        /// </summary>
        [JsonProperty]
        public ApplicationActionTypes Action { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationUpdateRequestV2(
            string tenantReferenceId,
            string applicationReferenceId,
            ApplicationActionTypes action)
        {
            // string.IsNullOrEmpty turns away null and "" but lets a whitespace-only id such as "
            // " through; with both ids empty, the exception names tenantReferenceId because it is
            // tested first.
            if (string.IsNullOrEmpty(tenantReferenceId))
            {
                throw new System.ArgumentException(nameof(tenantReferenceId));
            }

            if (string.IsNullOrEmpty(applicationReferenceId))
            {
                throw new System.ArgumentException(nameof(applicationReferenceId));
            }

            TenantReferenceId = tenantReferenceId;
            ApplicationReferenceId = applicationReferenceId;
            // Action is stored without validation, so an undefined enum number passes through
            // unchanged.
            Action = action;
        }
    }
}

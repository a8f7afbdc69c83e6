/*
 * Reference-id form of the credential request: both ids are strings checked in the constructor and
 * kept behind private setters.
 */
namespace Dratavo.Identity.Resources.Model.ApplicationCredentialRequest
{
    /// <summary>
    /// Application credential request.
    /// </summary>
    public class ApplicationCredentialRequestV2
    {
        public ApplicationCredentialRequestV2(string tenantReferenceId, string applicationReferenceId)
        {
            // string.IsNullOrEmpty rejects null and "" alike, but a whitespace-only id such as " "
            // passes; the tenant is checked first, so when both ids are missing the exception
            // names tenantReferenceId.
            if (string.IsNullOrEmpty(tenantReferenceId))
            {
                throw new System.ArgumentNullException(nameof(tenantReferenceId));
            }

            if (string.IsNullOrEmpty(applicationReferenceId))
            {
                throw new System.ArgumentNullException(nameof(applicationReferenceId));
            }

            ApplicationReferenceId = applicationReferenceId;
            TenantReferenceId = tenantReferenceId;
        }

        public string TenantReferenceId { get; private set; }

        public string ApplicationReferenceId { get; private set; }
    }
}

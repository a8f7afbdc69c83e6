/*
 * Request carrying a tenant id and an application id, each required to be 1 or greater; the
 * setters are private, so the values are fixed once the constructor returns.
 */
namespace Dratavo.Identity.Resources.Model.ApplicationCredentialRequest
{
    /// <summary>
    /// Application credential request.
    /// </summary>
    public class ApplicationCredentialRequest
    {
        public ApplicationCredentialRequest(int tenantId, int applicationId)
        {
            // Zero or a negative id throws before any property is assigned, and the tenant is
            // checked first.
            if ((tenantId < 1))
            {
                throw new System.ArgumentNullException(nameof(tenantId));
            }

            if ((applicationId < 1))
            {
                throw new System.ArgumentNullException(nameof(applicationId));
            }

            ApplicationId = applicationId;
            TenantId = tenantId;
        }

        public int TenantId { get; private set; }

        public int ApplicationId { get; private set; }
    }
}

/*
 * Request pairing a tenant id and an application id with an issuer string; the constructor
 * validates all three before storing any, and private setters keep them fixed afterward.
 */
namespace Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationRequest
{
    using System;

    /// <summary>
    ///    Tenant specific url registration request.
    /// </summary>
    public class TenantSpecificUrlRegistrationRequest
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TenantSpecificUrlRegistrationRequest(
            int tenantId,
            int applicationId,
            string issuer)
        {
            // Checks run issuer, tenant, application, so with several bad arguments the exception
            // reports issuer.
            if (string.IsNullOrEmpty(issuer))
            {
                // The formatted ErrorMessages.ParamCanNotBeNull text is passed as the paramName
                // argument of ArgumentNullException, so it appears in ParamName rather than as a
                // bare name.
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(issuer)));
            }

            // An id of 0 or below is treated as missing and throws the same exception type as an
            // empty issuer.
            if (tenantId < 1)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(tenantId)));
            }

            if (applicationId < 1)
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(applicationId)));
            }

            Issuer = issuer;
            TenantId = tenantId;
            ApplicationId = applicationId;
        }

        /// <summary>
        /// Tenant id.
        /// </summary>
        public int TenantId { get; private set; }

        /// <summary>
        /// Issuer.
        /// </summary>
        public string Issuer { get; private set; }

        /// <summary>
        /// Application id.
        /// </summary>
        public int ApplicationId { get; private set; }
    }
}

/*
 * Reference-id form of the URL registration request; all three inputs are strings that must be
 * non-null and non-empty, then are fixed behind private setters.
 */
using System;

namespace Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationRequest
{
    /// <summary>
    ///    Tenant specific url registration request.
    /// </summary>
    public class TenantSpecificUrlRegistrationRequestV2
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TenantSpecificUrlRegistrationRequestV2(
            string tenantReferenceId,
            string applicationReferenceId,
            string issuer)
        {
            // Order is issuer, tenant reference, application reference, so the first empty one in
            // that order is reported.
            if (string.IsNullOrEmpty(issuer))
            {
                // The formatted ErrorMessages.ParamCanNotBeNull text goes in as
                // ArgumentNullException's paramName argument.
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(issuer)));
            }

            // Only null and "" fail here; a whitespace-only reference id such as " " is accepted
            // and stored.
            if (string.IsNullOrEmpty(tenantReferenceId))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(tenantReferenceId)));
            }

            if (string.IsNullOrEmpty(applicationReferenceId))
            {
                throw new ArgumentNullException(string.Format(ErrorMessages.ParamCanNotBeNull, nameof(applicationReferenceId)));
            }

            Issuer = issuer;
            TenantReferenceId = tenantReferenceId;
            ApplicationReferenceId = applicationReferenceId;
        }

        /// <summary>
        /// Tenant reference id.
        /// </summary>
        public string TenantReferenceId { get; private set; }

        /// <summary>
        /// Issuer.
        /// </summary>
        public string Issuer { get; private set; }

        /// <summary>
        /// Application reference id.
        /// </summary>
        public string ApplicationReferenceId { get; private set; }
    }
}

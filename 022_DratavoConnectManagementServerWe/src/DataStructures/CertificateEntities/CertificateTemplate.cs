/*
 * Defines how certificates are issued from the certificate authority template that CaTemplateId
 * refers to. It covers subject names, key size and protection, usage, renewal and notification
 * timing, retries, and a deploy window given as a TimeOnly start and end. JsonIgnore keeps the
 * creating and modifying users out of JSON output, while the CertificateAuthorityTemplate
 * navigation is still serialized.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public class CertificateTemplate : IDatabaseEntity
    {
        public int Id { get; set; }

        public int CaTemplateId { get; set; }
        public string Name { get; set; }

        public string CaAuthorityName { get; set; }

        public string SubjectName { get; set; }

        public string SubjectAlternativeName { get; set; }

        public int CreatedBy { get; set; }

        public int LastModifiedBy { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public DateTimeOffset LastModifiedDate { get; set; }

        public DateTimeOffset? LastUsedForCertificationGeneration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this certificate will be provisioned only to authenticated users.
        /// </summary>
        public bool ProvisionToAuthenticatedUsersOnly { get; set; }

        public bool PreservePrivateKey { get; set; }

        public CertificateUsage CertificateUsage { get; set; }

        public KeySize KeySize { get; set; }

        public int DaysBeforeAutomaticRenewal { get; set; }

        public bool PublishCertificateToLdap { get; set; }

        public KeyProtection KeyProtection { get; set; }

        public CertificateCategory CertificateCategory { get; set; }

        public string? Description { get; set; }

        public CertificateAutoRenewalAction AutoRenewalAction { get; set; }

        public DateTimeOffset? AutoRenewalDeployAfter { get; set; }
        
        public CertificateFileExpirationMode CertificateFileExpirationMode { get; set; }
        
        /// <summary>
        /// ExpiryPeriodDays is nullable, unlike DaysBeforeAutomaticRenewal and
        /// DaysBeforeNotification, which default to 0.
        /// </summary>
        public int? ExpiryPeriodDays { get; set; }

        public bool AutoRenew { get; set; }

        public int DaysBeforeNotification { get; set; }

        public int RetryAttempts { get; set; }

        public int RetryDelayInSeconds { get; set; }

        /// <summary>
        /// TimeOnly carries no date or offset, so the window start and end are plain times of day.
        /// </summary>
        public TimeOnly DeployTimeWindowStart { get; set; }

        public TimeOnly DeployTimeWindowEnd { get; set; }

        public virtual CertificateAuthorityTemplate CertificateAuthorityTemplate { get; set; }

        [JsonIgnore]
        public virtual SecurityUser CreatedByUser { get; set; }

        [JsonIgnore]
        public virtual SecurityUser LastModifiedByUser { get; set; }

        /// <summary>
        /// Shallow copy: CertificateAuthorityTemplate and the user navigations are shared with the
        /// source, so changing those objects through the clone also changes them for the original.
        /// </summary>
        public CertificateTemplate Clone()
        {
            return (CertificateTemplate)MemberwiseClone();
        }
    }
}

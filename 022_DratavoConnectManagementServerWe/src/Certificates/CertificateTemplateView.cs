using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Certificate Template view class
    /// </summary>
    public class CertificateTemplateView
    {
        public CertificateTemplateView()
        { }

        /// <summary>
        /// CertificateAuthorityTemplate and the two user references must not be null, because they
        /// are dereferenced directly.
        /// </summary>
        public CertificateTemplateView(CertificateTemplate certificateTemplate)
        {
            Id = certificateTemplate.Id;
            Name = certificateTemplate.Name;
            Description = certificateTemplate.Description;
            CaTemplateId = certificateTemplate.CaTemplateId;
            CaAuthorityType = certificateTemplate.CertificateAuthorityTemplate.AuthorityType;
            CaAuthorityName = certificateTemplate.CaAuthorityName;
            CreatedBy = certificateTemplate.CreatedByUser.GetUserName();
            CreationDate = certificateTemplate.CreationDate;
            LastModifiedBy = certificateTemplate.LastModifiedByUser.GetUserName();
            LastModifiedDate = certificateTemplate.LastModifiedDate;
            SubjectName = certificateTemplate.SubjectName;
            // The stored alternative names are a single string that is split into an array for the
            // view.
            SubjectAlternativeName = CertificateUtilities.SplitDistinguishedNames(certificateTemplate.SubjectAlternativeName).ToArray();
            CertificateUsage = certificateTemplate.CertificateUsage;
            KeySize = certificateTemplate.KeySize;
            CertificateCategory = certificateTemplate.CertificateCategory;
            AutoRenew = certificateTemplate.AutoRenew;
            AutoRenewalAction = certificateTemplate.AutoRenewalAction;
            AutoRenewalDeployAfter = certificateTemplate.AutoRenewalDeployAfter;
            DaysBeforeAutomaticRenewal = certificateTemplate.DaysBeforeAutomaticRenewal;
            DaysBeforeNotification = certificateTemplate.DaysBeforeNotification;
            CertificateFileExpirationMode = certificateTemplate.CertificateFileExpirationMode;
            ExpiryPeriodDays = certificateTemplate.ExpiryPeriodDays;
            RetryAttempts = certificateTemplate.RetryAttempts;
            // Integer division truncates the stored seconds, so 150 seconds becomes 2 minutes and
            // anything under 60 seconds becomes 0. Saving a view back does not restore the
            // original seconds.
            RetryDelayInMinutes = certificateTemplate.RetryDelayInSeconds / 60;
            DeployTimeWindowStart = certificateTemplate.DeployTimeWindowStart;
            // LastUsedForCertificationGeneration is not set here and stays null.
            DeployTimeWindowEnd = certificateTemplate.DeployTimeWindowEnd;
        }

        /// <summary>
        /// Certificate Template Id property
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Certificate Template Name property
        /// </summary>
        [Required]
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Certificate Template Description property
        /// </summary>
        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Certificate Authority Template Id property
        /// </summary>
        [JsonProperty("caTemplateId")]
        [JsonPropertyName("caTemplateId")]
        public int CaTemplateId { get; set; }

        /// <summary>
        /// Certificate Authority Type property
        /// </summary>
        [JsonProperty("caAuthorityType")]
        [JsonPropertyName("caAuthorityType")]
        public CAType CaAuthorityType { get; set; }

        /// <summary>
        /// Name of the certificate authority type that is assigned to certificatetemplate property.
        /// </summary>
        [JsonProperty("caAuthorityName")]
        [JsonPropertyName("caAuthorityName")]
        public string? CaAuthorityName { get; set; }

        /// <summary>
        /// Created by user name property
        /// </summary>
        [JsonProperty("createdBy")]
        [JsonPropertyName("createdBy")]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// Creation date property
        /// </summary>
        [JsonProperty("creationDate")]
        [JsonPropertyName("creationDate")]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Last modified by user name property
        /// </summary>
        [JsonProperty("lastModifiedBy")]
        [JsonPropertyName("lastModifiedBy")]
        public string? LastModifiedBy { get; set; }

        /// <summary>
        /// Last modified date property.
        /// </summary>
        [JsonProperty("lastModifiedDate")]
        [JsonPropertyName("lastModifiedDate")]
        public DateTimeOffset LastModifiedDate { get; set; }

        /// <summary>
        /// Certificate Template Subject Name
        /// </summary>
        [Required]
        [JsonProperty("subjectName")]
        [JsonPropertyName("subjectName")]
        public string SubjectName { get; set; }

        /// <summary>
        /// Certificate Template Subject Alternative Name
        /// </summary>
        [JsonProperty("subjectAlternativeName")]
        [JsonPropertyName("subjectAlternativeName")]
        public string[]? SubjectAlternativeName { get; set; }
        
        /// <summary>
        /// Certificate Template Usage property
        /// </summary>
        [JsonProperty("certificateUsage")]
        [JsonPropertyName("certificateUsage")]
        public CertificateUsage CertificateUsage { get; set; }

        /// <summary>
        /// Key Size of the certificate
        /// </summary>
        [JsonProperty("keySize")]
        [JsonPropertyName("keySize")]
        public KeySize KeySize { get; set; }

        /// <summary>
        /// Last Used for certificate generations
        /// </summary>
        [JsonProperty("lastUsedForCertificationGeneration")]
        [JsonPropertyName("lastUsedForCertificationGeneration")]
        public DateTimeOffset? LastUsedForCertificationGeneration { get; set; }

        /// <summary>
        /// What type certificate generation is supported for this CA
        /// </summary>
        [JsonProperty("certificateCategory")]
        [JsonPropertyName("certificateCategory")]
        public CertificateCategory CertificateCategory { get; set; }

        /// <summary>
        /// Auto Renew
        /// </summary>
        [JsonProperty("autoRenew")]
        [JsonPropertyName("autoRenew")]
        public bool AutoRenew { get; set; }

        /// <summary>
        /// Action taken when the certificate is about to expire
        /// </summary>
        [JsonProperty("autoRenewalAction")]
        [JsonPropertyName("autoRenewalAction")]
        public CertificateAutoRenewalAction AutoRenewalAction { get; set; }

        /// <summary>
        /// Scheduled time for deployment of a renewed certificate
        /// </summary>
        [JsonProperty("autoRenewalDeployAfter")]
        [JsonPropertyName("autoRenewalDeployAfter")]
        public DateTimeOffset? AutoRenewalDeployAfter { get; set; }

        /// <summary>
        /// Days before automatic renewal
        /// </summary>
        [JsonProperty("daysBeforeAutomaticRenewal")]
        [JsonPropertyName("daysBeforeAutomaticRenewal")]
        public int DaysBeforeAutomaticRenewal { get; set; }

        /// <summary>
        /// Days before notification
        /// </summary>
        [JsonProperty("daysBeforeNotification")]
        [JsonPropertyName("daysBeforeNotification")]
        public int DaysBeforeNotification { get; set; }

        /// <summary>
        /// Expiration mode for certificate file creation
        /// </summary>
        [JsonProperty("certificateFileExpirationMode")]
        [JsonPropertyName("certificateFileExpirationMode")]
        public CertificateFileExpirationMode CertificateFileExpirationMode { get; set; }

        /// <summary>
        /// Time until the certificate expires
        /// </summary>
        [JsonProperty("expiryPeriodDays")]
        [JsonPropertyName("expiryPeriodDays")]
        public int? ExpiryPeriodDays { get; set; }

        /// <summary>
        /// Retry deployment attempts
        /// </summary>
        [JsonProperty("retryAttempts")]
        [JsonPropertyName("retryAttempts")]
        public int RetryAttempts { get; set; }

        /// <summary>
        /// Set the retry delay in minutes
        /// </summary>
        [JsonProperty("retryDelayInMinutes")]
        [JsonPropertyName("retryDelayInMinutes")]
        public int RetryDelayInMinutes { get; set; }

        /// <summary>
        /// Deployment start time
        /// </summary>
        [JsonProperty("deployTimeWindowStart")]
        [JsonPropertyName("deployTimeWindowStart")]
        public TimeOnly DeployTimeWindowStart { get; set; }

        /// <summary>
        /// Deployment end time
        /// </summary>
        [JsonProperty("deployTimeWindowEnd")]
        [JsonPropertyName("deployTimeWindowEnd")]
        public TimeOnly DeployTimeWindowEnd { get; set; }
    }
}

using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Contains template view details.
    /// </summary>
    public class CertificateTemplateView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateTemplateView"/> class.
        /// </summary>
        public CertificateTemplateView()
        {
        }

        /// <summary>
        /// Preliminary setup of requires components for certificate template view.
        /// </summary>
        /// <param name="certificateTemplate">The certificateTemplate.</param>
        [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity",
            Justification = "Constructor just initializes all the properties")]
           public CertificateTemplateView(CertificateTemplate certificateTemplate)
        {
            // Every field is copied straight from the entity, so the view is a snapshot taken at
            // construction; later changes to the template are not reflected.
            Id = certificateTemplate.Id;
            Name = certificateTemplate.Name;
            Description = certificateTemplate.Description;
            CaTemplateId = certificateTemplate.CaTemplateId;
            // Reads through the navigation property, so CertificateAuthorityTemplate must be
            // loaded on the entity or this line throws a NullReferenceException.
            CaAuthorityType = certificateTemplate.CertificateAuthorityTemplate.AuthorityType;
            // The authority name comes from the template itself, while the authority type above
            // comes from the linked authority template; the two are read from different sources.
            CaAuthorityName = certificateTemplate.CaAuthorityName;
            // CreatedByUser must be loaded before this call; what GetUserName returns for a
            // missing user is decided by that extension, not here.
            CreatedBy = certificateTemplate.CreatedByUser.GetUserName();
            CreationDate = certificateTemplate.CreationDate;
            // Same requirement as for the creator: LastModifiedByUser must be loaded when the view
            // is built.
            LastModifiedBy = certificateTemplate.LastModifiedByUser.GetUserName();
            LastModifiedDate = certificateTemplate.LastModifiedDate;
            SubjectName = certificateTemplate.SubjectName;
            // Unlike CertificateView, there is no IsNullOrWhiteSpace guard here, so behaviour on a
            // null or blank value depends entirely on SplitDistinguishedNames. ToArray makes the
            // result a fixed array that the view owns.
            SubjectAlternativeName = certificateTemplate.SubjectAlternativeName.SplitDistinguishedNames().ToArray();
            // Enum fields are assigned as they are, with no mapping, so the enum values of the
            // entity and the view must stay the same.
            CertificateUsage = certificateTemplate.CertificateUsage;
            KeySize = certificateTemplate.KeySize;
            CertificateCategory = certificateTemplate.CertificateCategory;
            AutoRenewalAction = certificateTemplate.AutoRenewalAction;
            // Nullable on both sides; null passes through unchanged.
            AutoRenewalDeployAfter = certificateTemplate.AutoRenewalDeployAfter;
            DaysBeforeAutomaticRenewal = certificateTemplate.DaysBeforeAutomaticRenewal;
            CertificateFileExpirationMode = certificateTemplate.CertificateFileExpirationMode;
            // Nullable; null is kept as null and is not turned into zero.
            ExpiryPeriodDays = certificateTemplate.ExpiryPeriodDays;
        }

        /// <summary>
        /// Gets or sets the Id of the entity.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets name of the template.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets description of the template.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the id of the CA Template that is used to issue a certificate with this certificate template.
        /// </summary>
        [JsonProperty(PropertyName = "caTemplateId")]
        [JsonPropertyName("caTemplateId")]
        public int CaTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the authority type of configured connection between Dratavo Onegate and CA.
        /// </summary>
        [JsonProperty(PropertyName = "caAuthorityType")]
        [JsonPropertyName("caAuthorityType")]
        public CAType CaAuthorityType { get; set; }

        /// <summary>
        /// Gets or sets the authority name that payloads of the device will bind to.
        /// </summary>
        [JsonProperty(PropertyName = "caAuthorityName")]
        [JsonPropertyName("caAuthorityName")]
        public string CaAuthorityName { get; set; }

        /// <summary>
        /// Gets or sets the name of the user who created the entity.
        /// </summary>
        [JsonProperty(PropertyName = "createdBy")]
        [JsonPropertyName("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the creation date of the entity.
        /// </summary>
        [JsonProperty(PropertyName = "creationDate")]
        [JsonPropertyName("creationDate")]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the user who updated the entity.
        /// </summary>
        [JsonProperty(PropertyName = "lastModifiedBy")]
        [JsonPropertyName("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the update date of the entity.
        /// </summary>
        [JsonProperty(PropertyName = "lastModifiedDate")]
        [JsonPropertyName("lastModifiedDate")]
        public DateTimeOffset LastModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets subject name.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Newtonsoft.Json.JsonProperty(PropertyName = "subjectName")]
        [System.Text.Json.Serialization.JsonPropertyName("subjectName")]
        public string SubjectName { get; set; }

        /// <summary>
        /// Gets or sets subject alternative names.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "subjectAlternativeName")]
        [System.Text.Json.Serialization.JsonPropertyName("subjectAlternativeName")]
        public string[] SubjectAlternativeName { get; set; }

        /// <summary>
        /// Gets or sets certificate usage type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "certificateUsage")]
        [System.Text.Json.Serialization.JsonPropertyName("certificateUsage")]
        public CertificateUsage CertificateUsage { get; set; }

        /// <summary>
        /// Gets or sets the size of the key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "keySize")]
        [System.Text.Json.Serialization.JsonPropertyName("keySize")]
        public KeySize KeySize { get; set; }

        /// <summary>
        /// Gets or sets the last date of when it was used for certificate generation.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "lastUsedForCertificationGeneration")]
        [System.Text.Json.Serialization.JsonPropertyName("lastUsedForCertificationGeneration")]
        public DateTimeOffset? LastUsedForCertificationGeneration { get; set; }

        /// <summary>
        /// Gets or sets the certificate category.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "certificateCategory")]
        [System.Text.Json.Serialization.JsonPropertyName("certificateCategory")]
        public CertificateCategory CertificateCategory { get; set; }

        /// <summary>
        /// Gets or sets the action to be taken when the certificate is about to expire.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "autoRenewalAction")]
        [System.Text.Json.Serialization.JsonPropertyName("autoRenewalAction")]
        public CertificateAutoRenewalAction AutoRenewalAction { get; set; }

        /// <summary>
        /// Gets or sets days before automatic renewal.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "daysBeforeAutomaticRenewal")]
        [System.Text.Json.Serialization.JsonPropertyName("daysBeforeAutomaticRenewal")]
        public int DaysBeforeAutomaticRenewal { get; set; }

        /// <summary>
        /// Gets or sets the scheduled time for deployment of renewed certificate.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "autoRenewalDeployAfter")]
        [System.Text.Json.Serialization.JsonPropertyName("autoRenewalDeployAfter")]
        public DateTimeOffset? AutoRenewalDeployAfter { get; set; }

        /// <summary>
        /// Gets or sets expiration mode of certificate files.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "certificateFileExpirationMode")]
        [System.Text.Json.Serialization.JsonPropertyName("certificateFileExpirationMode")]
        public CertificateFileExpirationMode CertificateFileExpirationMode { get; set; }

        /// <summary>
        /// Gets or sets expiry period in days.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "expiryPeriodDays")]
        [System.Text.Json.Serialization.JsonPropertyName("expiryPeriodDays")]
        public int? ExpiryPeriodDays { get; set; }
    }
}

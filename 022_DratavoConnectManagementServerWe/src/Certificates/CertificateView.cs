/*
 * Builds a flat JSON view of one certificate for the web layer. Every property carries both a
 * Newtonsoft and a System.Text.Json attribute, so both serializers emit the same camel-case keys.
 * The values come from a chain of constructors. The base-entity constructor copies the stored
 * fields and derives Expired and the subject alternative names array. The history-view constructor
 * runs it first, then overwrites or adds the template, device, deployment and status fields. The
 * two-argument constructor sets LatestDeployed on top. The empty constructor leaves all properties
 * at their defaults.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

using System.Text.Json.Serialization;

using Dratavo.Connect.Common.Certificate;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;


namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates
{
    public class CertificateView
    {
        [JsonProperty("certificateId")]
        [JsonPropertyName("certificateId")]
        public int CertificateId { get; set; }

        [JsonProperty("templateId")]
        [JsonPropertyName("templateId")]
        public int? TemplateId { get; set; }

        [JsonProperty("issuedBy")]
        [JsonPropertyName("issuedBy")]
        public string IssuedBy { get; set; }

        [JsonProperty("format")]
        [JsonPropertyName("format")]
        public CertificateFormat Format { get; set; }

        [JsonProperty("generatedDateTime")]
        [JsonPropertyName("generatedDateTime")]
        public DateTimeOffset GeneratedDateTime { get; set; }

        [JsonProperty("expirationDateTime")]
        [JsonPropertyName("expirationDateTime")]
        public DateTimeOffset ExpirationDateTime { get; set; }

        [JsonProperty("category")]
        [JsonPropertyName("category")]
        public CertificateCategory Category { get; set; }

        [JsonProperty("description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("revocationReason")]
        [JsonPropertyName("revocationReason")]
        public RevocationReason RevocationReason { get; set; }

        [JsonProperty("revocationStatus")]
        [JsonPropertyName("revocationStatus")]
        public RevocationStatus RevocationStatus { get; set; }

        [JsonProperty("revocationDateTime")]
        [JsonPropertyName("revocationDateTime")]
        public DateTimeOffset? RevocationDateTime { get; set; }

        [JsonProperty("serialNumber")]
        [JsonPropertyName("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// The JSON key "templateName" differs from the property name. Only the history-view
        /// constructor sets this value, so a view built from a plain base entity leaves it null.
        /// </summary>
        [JsonProperty("templateName")]
        [JsonPropertyName("templateName")]
        public string CertificateTemplateName { get; set; }

        /// <summary>
        /// Filled from the entity's CommonName, not from a field with the same name.
        /// </summary>
        [JsonProperty("subjectName")]
        [JsonPropertyName("subjectName")]
        public string SubjectName { get; set; }

        /// <summary>
        /// Stays null rather than an empty array when the stored string is null or whitespace,
        /// because the split only runs past that check.
        /// </summary>
        [JsonProperty("subjectAlternativeNames")]
        [JsonPropertyName("subjectAlternativeNames")]
        public string[] SubjectAlternativeNames { get; set; }

        [JsonProperty("certificateFileNameInFileStore")]
        [JsonPropertyName("certificateFileNameInFileStore")]
        public string CertificateFileNameInFileStore { get; set; }

        [JsonProperty("renewOfCertificateId")]
        [JsonPropertyName("renewOfCertificateId")]
        public int? RenewOfCertificateId { get; set; }

        [JsonProperty("renewDate")]
        [JsonPropertyName("renewDate")]
        public DateTimeOffset? RenewDate { get; set; }

        [JsonProperty("deployDate")]
        [JsonPropertyName("deployDate")]
        public DateTimeOffset? DeployDate { get; set; }

        [JsonProperty("errorMessage")]
        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("renewalIsAllowed")]
        [JsonPropertyName("renewalIsAllowed")]
        public bool? RenewalIsAllowed { get; set; }

        [JsonProperty("deletedDateTime")]
        [JsonPropertyName("deletedDateTime")]
        public DateTimeOffset? DeletedDateTime { get; set; }

        [JsonProperty("deleted")]
        [JsonPropertyName("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("activeStatus")]
        [JsonPropertyName("activeStatus")]
        public ActiveStatus ActiveStatus { get; set; }

        [JsonProperty("renewalStatus")]
        [JsonPropertyName("renewalStatus")]
        public RenewalStatus RenewalStatus { get; set; }

        [JsonProperty("deploymentStatus")]
        [JsonPropertyName("deploymentStatus")]
        public DeploymentStatus DeploymentStatus { get; set; }

        [JsonProperty("deploymentDateTime")]
        [JsonPropertyName("deploymentDateTime")]
        public DateTimeOffset? DeploymentDateTime { get; set; }

        [JsonProperty("deviceId")]
        [JsonPropertyName("deviceId")]
        public int? DeviceId { get; set; }

        [JsonProperty("deviceName")]
        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Computed from the clock in the base-entity constructor; the history-view constructor
        /// replaces it with the stored value.
        /// </summary>
        [JsonProperty("expired")]
        [JsonPropertyName("expired")]
        public bool Expired { get; set; }

        /// <summary>
        /// True for the certificate most recently deployed to its device in its category.
        /// </summary>
        [JsonProperty("latestDeployed")]
        [JsonPropertyName("latestDeployed")]
        public bool LatestDeployed { get; set; }

        /// <summary>
        /// Initializes an empty instance of the <see cref="CertificateView"/> class.
        /// </summary>
        public CertificateView()
        {
        }


        /// <summary>
        /// Initializes a partial instance of the <see cref="CertificateView"/> class.
        /// </summary>
        public CertificateView(CertificateBaseEntity certificate)
        {
            CertificateId = certificate.Id;
            TemplateId = certificate.TemplateId;
            IssuedBy = certificate.IssuedBy;
            Format = certificate.Format;
            GeneratedDateTime = certificate.GeneratedDateTime;
            ExpirationDateTime = certificate.ExpirationDateTime;
            Category = certificate.Category;
            Description = certificate.Description;
            RevocationStatus = certificate.RevocationStatus;
            RevocationDateTime = certificate.RevocationDateTime;
            RevocationReason = certificate.RevocationReason;
            CertificateFileNameInFileStore = certificate.CertificateFileNameInFileStore;
            SubjectName = certificate.CommonName;
            SerialNumber = certificate.SerialNumber;
            RenewOfCertificateId = certificate.RenewOfCertificateId;
            RenewDate = certificate.RenewDate;
            DeployDate = certificate.DeployDate;
            ErrorMessage = certificate.ErrorMessage;
            // Uses <=, so a certificate expiring at exactly the current instant already counts as
            // expired. DateTimeOffset compares UTC instants, so the stored offset does not matter:
            // 10:00+02:00 and 08:00Z compare equal.
            Expired = certificate.ExpirationDateTime <= DateTimeOffset.UtcNow;

            // Skipping the split for blank input keeps the property null and avoids calling the
            // splitter on empty text.
            if (!string.IsNullOrWhiteSpace(certificate.SubjectAlternativeNames))
                SubjectAlternativeNames = CertificateUtilities.SplitDistinguishedNames(certificate.SubjectAlternativeNames).ToArray();
        }

        /// <summary>
        /// Initializes an instance of the <see cref="CertificateView"/> class from dbView.
        /// </summary>
        public CertificateView(CertificateHistoryDbView certificate) : this((CertificateBaseEntity)certificate)
        {
            // By this point the base-entity constructor has already run through the cast and
            // copied entity Id into CertificateId. This line overwrites it with the view's
            // CertificateId, so the view's column wins.
            CertificateId = certificate.CertificateId;
            CertificateTemplateName = certificate.TemplateName;
            DeletedDateTime = certificate.DeletedDateTime;
            Deleted = certificate.Deleted;
            DeviceId = certificate.DeviceId;
            DeploymentDateTime = certificate.DeploymentDateTime;
            DeploymentStatus = certificate.DeploymentStatus;
            DeviceName = certificate.DeviceName;
            // Takes Expired from the stored row, replacing the clock-based value the base-entity
            // constructor computed.
            Expired = certificate.Expired;
            ActiveStatus = certificate.ActiveStatus;
            RenewalStatus = certificate.RenewalStatus;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="CertificateView"/> class from dbView, marking
        /// whether it is the latest certificate deployed to its device.
        /// </summary>
        public CertificateView(CertificateHistoryDbView certificate, bool isLatestDeploy) : this(certificate)
        {
            // Runs after the whole constructor chain. Only this overload sets LatestDeployed;
            // every other constructor leaves it false.
            LatestDeployed = isLatestDeploy;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Represents a certificate.
    /// </summary>
    public class CertificateView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateView"/> class.
        /// </summary>
        public CertificateView()
        {
        }

        /// <summary>
        /// Preliminary setup of required components for certificate view.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity",
            Justification = "Constructor just initializes all the properties")]
        public CertificateView(CertificateBaseEntity certificate)
        {
            // The plain entity carries no template name, deletion time or device association;
            // those are filled only by the history constructor below.
            Id = certificate.Id;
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
            // Always starts as an empty list, never null, so callers and the history constructor
            // can add to it without a null check.
            DeviceCertificateAssociationViews = new List<DeviceCertificateAssociationView>();
            CertificateFileNameInFileStore = certificate.CertificateFileNameInFileStore;
            // The view exposes the entity's CommonName under the name SubjectName.
            SubjectName = certificate.CommonName;
            SerialNumber = certificate.SerialNumber;
            IsRenewed = certificate.IsRenewed;
            RenewOfCertificateId = certificate.RenewOfCertificateId;
            RenewDate = certificate.RenewDate;
            DeployDate = certificate.DeployDate;
            ErrorMessage = certificate.ErrorMessage;

            // When the stored value is null, empty or only whitespace, the split is skipped and
            // SubjectAlternativeNames stays null rather than an empty array; clients must handle
            // both.
            if (!string.IsNullOrWhiteSpace(certificate.SubjectAlternativeNames))
            {
                SubjectAlternativeNames = certificate.SubjectAlternativeNames.SplitDistinguishedNames().ToArray();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateView"/> class.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="isLatestDeploy">The boolean to indicate if the certificate is the latest one deployed to the device from the same certificate template.</param>
        [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity",
            Justification = "Constructor just initializes all the properties")]
        public CertificateView(CertificateHistoryDbView certificate, bool isLatestDeploy) : this(certificate)
        {
            // This runs after the base constructor has set Id from the entity's own Id, so the
            // history record's CertificateId overrides it. Removing this line would expose the
            // history row's id instead of the certificate's id.
            Id = certificate.CertificateId;
            CertificateTemplateName = certificate.TemplateName;
            DeletedDateTime = certificate.DeletedDateTime;

            // A history row without a device adds no association, so the list stays empty; it
            // never holds more than one entry from this constructor.
            if (certificate.DeviceId.HasValue)
            {
                // When isLatestDeploy is true, the stored status is replaced by RepushedInstalled
                // whatever it was. Otherwise the stored status is cast to the view enum, so both
                // enums must keep matching numeric values.
                DeviceCertificateAssociationViews.Add(
                    new DeviceCertificateAssociationView
                    {
                        DeviceId = certificate.DeviceId.Value,
                        DeploymentDateTime = certificate.DeploymentDateTime,
                        DeploymentStatus = isLatestDeploy ? DeploymentStatusView.RepushedInstalled : (DeploymentStatusView?)certificate.DeploymentStatus,
                        AssociationDateTime = certificate.AssociationDateTime,
                        DeviceName = certificate.Device?.Name
                    }
                );
            }
        }

        /// <summary>
        /// Gets or sets id of the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the template used to create the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "templateId")]
        [JsonPropertyName("templateId")]
        public int? TemplateId { get; set; }

        /// <summary>
        /// Gets or sets the name of the certificate issuer.
        /// </summary>
        [JsonProperty(PropertyName = "issuedBy")]
        [JsonPropertyName("issuedBy")]
        public string IssuedBy { get; set; }

        /// <summary>
        /// Gets or sets the format of the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "format")]
        [JsonPropertyName("format")]
        public CertificateFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the date time of when the certificate got generated.
        /// </summary>
        [JsonProperty(PropertyName = "generatedDateTime")]
        [JsonPropertyName("generatedDateTime")]
        public DateTimeOffset GeneratedDateTime { get; set; }

        /// <summary>
        /// Gets or sets expiration date of certificate.
        /// </summary>
        [JsonProperty(PropertyName = "expirationDateTime")]
        [JsonPropertyName("expirationDateTime")]
        public DateTimeOffset ExpirationDateTime { get; set; }

        /// <summary>
        /// Gets or sets the category of the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "category")]
        [JsonPropertyName("category")]
        public CertificateCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the description of the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the revocation reason.
        /// </summary>
        [JsonProperty(PropertyName = "revocationReason")]
        [JsonPropertyName("revocationReason")]
        public RevocationReason RevocationReason { get; set; }

        /// <summary>
        /// Gets or sets the revocation status.
        /// </summary>
        [JsonProperty(PropertyName = "revocationStatus")]
        [JsonPropertyName("revocationStatus")]
        public RevocationStatus RevocationStatus { get; set; }

        /// <summary>
        /// Gets or sets the revocation date time.
        /// </summary>
        [JsonProperty(PropertyName = "revocationDateTime")]
        [JsonPropertyName("revocationDateTime")]
        public DateTimeOffset? RevocationDateTime { get; set; }

        /// <summary>
        /// Gets or sets serial number of the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "serialNumber")]
        [JsonPropertyName("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the device to certificate association view.
        /// </summary>
        [JsonProperty(PropertyName = "deviceCertificateAssociationViews")]
        [JsonPropertyName("deviceCertificateAssociationViews")]
        public List<DeviceCertificateAssociationView> DeviceCertificateAssociationViews { get; set; }

        /// <summary>
        /// Gets or sets the name of the template used to create the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "templateName")]
        [JsonPropertyName("templateName")]
        public string CertificateTemplateName { get; set; }

        /// <summary>
        /// Gets or sets subject name.
        /// </summary>
        [JsonProperty(PropertyName = "subjectName")]
        [JsonPropertyName("subjectName")]
        public string SubjectName { get; set; }

        /// <summary>
        /// Gets or sets subject alternative names.
        /// </summary>
        [JsonProperty(PropertyName = "subjectAlternativeNames")]
        [JsonPropertyName("subjectAlternativeNames")]
        public string[] SubjectAlternativeNames { get; set; }

        /// <summary>
        /// Gets or sets the file name of the certificate file as stored by the file store service.
        /// </summary>
        [JsonProperty(PropertyName = "certificateFileNameInFileStore")]
        [JsonPropertyName("certificateFileNameInFileStore")]
        public string CertificateFileNameInFileStore { get; set; }

        /// <summary>
        /// Gets or sets if certificate renew is created.
        /// </summary>
        [JsonProperty(PropertyName = "isRenewed")]
        [JsonPropertyName("isRenewed")]
        public bool IsRenewed { get; set; }

        /// <summary>
        /// Gets or sets id of renewed certificate.
        /// </summary>
        [JsonProperty(PropertyName = "renewOfCertificateId")]
        [JsonPropertyName("renewOfCertificateId")]
        public int? RenewOfCertificateId { get; set; }

        /// <summary>
        /// Gets or sets renew date of certificate.
        /// </summary>
        [JsonProperty(PropertyName = "renewDate")]
        [JsonPropertyName("renewDate")]
        public DateTimeOffset? RenewDate { get; set; }

        /// <summary>
        /// Gets or sets certificate deploy date.
        /// </summary>
        [JsonProperty(PropertyName = "deployDate")]
        [JsonPropertyName("deployDate")]
        public DateTimeOffset? DeployDate { get; set; }

        /// <summary>
        /// Gets or sets error message from certificate process.
        /// </summary>
        [JsonProperty(PropertyName = "errorMessage")]
        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether certificate renewal is allowed.
        /// </summary>
        [JsonProperty(PropertyName = "renewalIsAllowed")]
        [JsonPropertyName("renewalIsAllowed")]
        public bool? RenewalIsAllowed { get; set; }

        /// <summary>
        /// Gets or sets the date time of when the certificate got deleted.
        /// </summary>
        [JsonProperty(PropertyName = "deletedDateTime")]
        [JsonPropertyName("deletedDateTime")]
        public DateTimeOffset? DeletedDateTime { get; set; }
    }
}

/*
 * Presents a stored ConnectCertificate as a JSON view. The copying constructor maps the fields
 * across and fills in a far-future expiry when none is stored. It keeps ComponentConnectedTo only
 * for transfer certificates. EarliestExpiryDate and ValidationResult are left for the caller to
 * set afterwards.
 */
using System;
using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class CertificateInfoView
    {
        /// <summary>
        /// Lets serializers and callers create an empty view and then fill in its properties one by
        /// one.
        /// </summary>
        public CertificateInfoView() { }

        /// <summary>
        /// Reads certificate's members without a null check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public CertificateInfoView(ConnectCertificate certificate)
        {
            Id = certificate.Id;
            CertificateType = certificate.CertificateType;
            FileName = certificate.FileName;
            UploadedTimeStamp = certificate.UploadedTimeStamp;
            IsActive = certificate.IsActive;
            // ExpiryDate is not nullable here, so a missing expiry becomes the current UTC time
            // plus 1000 years. Such a certificate then compares as later than any real expiry.
            ExpiryDate = certificate.ExpiryDate ?? DateTimeOffset.UtcNow.AddYears(1000);
            Thumbprint = certificate.Thumbprint;
            Label = certificate.Label;
            Protocol = certificate.Protocol;
            Component = certificate.Component;
            IsDeployed = certificate.IsDeployed;
            // The stored type is a string, so it is compared with the enum member's name. For
            // every other type, ComponentConnectedTo stays null.
            if (certificate.CertificateType == Common.Certificate.CertificateType.ForTransfer.ToString())
            {
                ComponentConnectedTo = certificate.ComponentConnectedTo;
            }

            ReadyToSwitch = certificate.ReadyToSwitch;
            CertificateActionFailed = certificate.CertificateActionFailed;
        }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Kept as text rather than the CertificateType enum, matching the string that
        /// ConnectCertificate holds.
        /// </summary>
        [JsonProperty("certificateType")]
        [JsonPropertyName("certificateType")]
        public string CertificateType { get; set; }

        [JsonProperty("fileName")]
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonProperty("uploadedTimeStamp")]
        [JsonPropertyName("uploadedTimeStamp")]
        public DateTimeOffset UploadedTimeStamp { get; set; }

        [JsonProperty("isActive")]
        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("expiryDate")]
        [JsonPropertyName("expiryDate")]
        public DateTimeOffset ExpiryDate { get; set; }

        /// <summary>
        /// The copying constructor does not set this, so it stays null unless assigned afterwards.
        /// </summary>
        [JsonProperty("earliestExpiryDate")]
        [JsonPropertyName("earliestExpiryDate")]
        public DateTimeOffset? EarliestExpiryDate { get; set; }

        [JsonProperty("thumbprint")]
        [JsonPropertyName("thumbprint")]
        public string Thumbprint { get; set; }

        [JsonProperty("label")]
        [JsonPropertyName("label")]
        public string Label { get; set; }
        
        [JsonProperty("protocol")]
        [JsonPropertyName("protocol")]
        public string Protocol { get; set; }

        [JsonProperty("component")]
        [JsonPropertyName("component")]
        public string Component { get; set; }

        [JsonProperty("isDeployed")]
        [JsonPropertyName("isDeployed")]
        public bool IsDeployed { get; set; }

        [JsonProperty("readyToSwitch")]
        [JsonPropertyName("readyToSwitch")]
        public bool ReadyToSwitch { get; set; }

        [JsonProperty("componentConnectedTo")]
        [JsonPropertyName("componentConnectedTo")]
        public string ComponentConnectedTo { get; set; }

        [JsonProperty("certificateActionFailed")]
        [JsonPropertyName("certificateActionFailed")]
        public bool CertificateActionFailed { get; set; }

        /// <summary>
        /// Likewise left unset by the copying constructor.
        /// </summary>
        [JsonProperty("validationResult")]
        [JsonPropertyName("validationResult")]
        public CertificateItemValidationResult ValidationResult { get; set; }
    }
}

using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates
{
    /// <summary>
    /// Represents device to certificate association.
    /// </summary>
    public class DeviceCertificateAssociationView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCertificateAssociationView"/> class.
        /// </summary>
        public DeviceCertificateAssociationView()
        {
        }

        /// <summary>
        /// Preliminary setup of required components for device to certificate association view.
        /// </summary>
        /// <param name="deviceToCertificate">The device to certificate association.</param>
        public DeviceCertificateAssociationView(DeviceToCertificate deviceToCertificate)
        {
            // Device must be loaded on the association; this line reads Device.Name and Device.Id
            // without a null check and throws if Device is null.
            DeploymentDateTime = deviceToCertificate.DeploymentDateTime;
            DeploymentStatus = deviceToCertificate.DeploymentStatus;
            AssociationDateTime = deviceToCertificate.AssociationDateTime;
            DeviceName = deviceToCertificate.Device.Name;
            // The device id is taken from the navigation property, not from a foreign key column,
            // which is another reason Device has to be loaded.
            DeviceId = deviceToCertificate.Device.Id;
        }

        /// <summary>
        /// Gets or sets id of the device.
        /// </summary>
        [JsonProperty(PropertyName = "deviceId")]
        [JsonPropertyName("deviceId")]
        public int DeviceId { get; set; }

        /// <summary>
        /// Gets or sets certificate deployment date time.
        /// </summary>
        [JsonProperty(PropertyName = "deploymentDateTime")]
        [JsonPropertyName("deploymentDateTime")]
        public DateTimeOffset? DeploymentDateTime { get; set; }

        /// <summary>
        /// Gets or sets certificate deployment status.
        /// </summary>
        [JsonProperty(PropertyName = "deploymentStatus")]
        [JsonPropertyName("deploymentStatus")]
        public DeploymentStatusView? DeploymentStatus { get; set; }

        /// <summary>
        /// Gets or sets associated date.
        /// </summary>
        [JsonProperty(PropertyName = "associationDateTime")]
        [JsonPropertyName("associationDateTime")]
        public DateTimeOffset? AssociationDateTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        [JsonProperty(PropertyName = "deviceName")]
        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }
    }
}

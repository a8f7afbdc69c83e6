using System;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

/// <summary>
/// Device certificate association view that represents device association details via the REST API.
/// </summary>
public class DeviceCertificateAssociationView
{
    /// <summary>
    /// Initializes a new <see cref="DeviceCertificateAssociationView"/>
    /// </summary>
    public DeviceCertificateAssociationView()
    {
    }

    /// <summary>
    /// Initializes a new <see cref="DeviceCertificateAssociationView"/> from <see cref="DeviceToCertificate"/>
    /// </summary>
    /// <param name="deviceToCertificate">The device to certificate association.</param>
    public DeviceCertificateAssociationView(DeviceToCertificate deviceToCertificate)
    {
        // The view copies these values once. Later changes to the link record do not reach an
        // existing view. A null deployment time is passed through as null, not replaced with a
        // default.
        DeploymentDateTime = deviceToCertificate.DeploymentDateTime;
        DeploymentStatus = (DeploymentStatusView)deviceToCertificate.DeploymentStatus;
        AssociationDateTime = deviceToCertificate.AssociationDateTime;
        // Device must be loaded with the link record (for example, included in the query). If it
        // is null, reading Name here throws a NullReferenceException and the view is never built.
        // Nothing in this constructor guards against that, so callers must ensure it.
        DeviceName = deviceToCertificate.Device.Name;
        // DeviceId comes from the same Device reference as DeviceName, so both always describe one
        // device.
        DeviceId = deviceToCertificate.Device.Id;
    }

    /// <summary>Gets or sets the device id.</summary>
    [JsonProperty("deviceId")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
    public int DeviceId { get; set; }

    /// <summary>Gets or sets the device certificate deployment date.</summary>
    [JsonProperty("deploymentDateTime")]
    [System.Text.Json.Serialization.JsonPropertyName("deploymentDateTime")]
    public DateTimeOffset? DeploymentDateTime { get; set; }

    /// <summary>Gets or sets the device certificate deployment status.</summary>
    [JsonProperty("deploymentStatus")]
    [System.Text.Json.Serialization.JsonPropertyName("deploymentStatus")]
    public DeploymentStatusView? DeploymentStatus { get; set; }

    /// <summary>The date the device certificate was associated with the device.</summary>
    [JsonProperty("associationDateTime")]
    [System.Text.Json.Serialization.JsonPropertyName("associationDateTime")]
    public DateTimeOffset? AssociationDateTime { get; set; }

    /// <summary>
    /// Gets or sets the device name.
    /// </summary>
    [JsonProperty("deviceName")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceName")]
    public string? DeviceName { get; set; }
}

namespace Dratavo.Connect.ManagementServer.WebEntities;

using System.Collections.Generic;

/// <summary>
/// Class to capture the supported protocol adapters of a device.
/// </summary>
public class SupportedProtocolAdaptersView
{
    /// <summary>
    /// Gets or sets a device id.
    /// </summary>
    /// <example>1</example>
    [Newtonsoft.Json.JsonProperty("deviceId")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceId")]
    public int DeviceId { get; set; }

    /// <summary>
    /// Gets or sets a remote control protocol adapter associated with a device.
    /// </summary>
    /// <example>1</example>
    [Newtonsoft.Json.JsonProperty("remoteControlPaId")]
    [System.Text.Json.Serialization.JsonPropertyName("remoteControlPaId")]
    public int? RemoteControlPaId { get; set; }

    /// <summary>
    /// Gets or sets a list of supported protocol adapters.
    /// </summary>
    /// <example>[1, 2]</example>
    [Newtonsoft.Json.JsonProperty("supportedProtocolAdapters")]
    [System.Text.Json.Serialization.JsonPropertyName("supportedProtocolAdapters")]
    public IEnumerable<ProtocolAdapterView> SupportedProtocolAdapters { get; set; }
}

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Contains list of protocol adapters that are supported for specific device identifier
/// </summary>
public class SupportedProtocolAdaptersView
{
    /// <summary>
    /// Adapter list offered for one device.
    /// </summary>
    [JsonProperty("deviceId")]
    [JsonPropertyName("deviceId")]
    public int DeviceId { get; set; }

    /// <summary>
    /// Null when no adapter is assigned for remote control.
    /// </summary>
    [JsonProperty("remoteControlPaId")]
    [JsonPropertyName("remoteControlPaId")]
    public int? RemoteControlPaId { get; set; }

    [JsonProperty("supportedProtocolAdapters")]
    [JsonPropertyName("supportedProtocolAdapters")]
    public IEnumerable<ProtocolAdapterView> SupportedProtocolAdapters { get; set; }
}

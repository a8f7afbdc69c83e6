/*
 * Describes one device found by a network scan, serialized with camel-case JSON property names.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.NetworkInventory;

public class NetworkScanResult
{
    [JsonPropertyName("ip")]
    public string Ip { get; set; }

    [JsonPropertyName("macAddress")]
    public string MacAddress { get; set; }

    [JsonPropertyName("manufacturer")]
    public string Manufacturer { get; set; }

    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("protocolAdapter")]
    public string ProtocolAdapter { get; set; }

    [JsonPropertyName("hostName")]
    public string HostName { get; set; }

    [JsonPropertyName("model")]
    public string Model { get; set; }

    /// <summary>
    /// Lists every property as a name: value pair, separated by commas. Null strings appear as
    /// empty text, and Timestamp uses its default string form.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(Ip)}: {Ip}, {nameof(MacAddress)}: {MacAddress}, {nameof(Manufacturer)}: {Manufacturer}, {nameof(Timestamp)}: {Timestamp}, {nameof(ProtocolAdapter)}: {ProtocolAdapter}, {nameof(HostName)}: {HostName}, {nameof(Model)}: {Model}";
    }
}

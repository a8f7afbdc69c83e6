/*
 * Data types for results of a network scan, serialized with camel-case keys. The container groups
 * one search id with a string-keyed dictionary of results.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Common.NetworkInventory;

public class NetworkScanResult
{
    [JsonPropertyName("ip")]
    public string? Ip { get; set; }

    [JsonPropertyName("macAddress")]
    public string? MacAddress { get; set; }

    [JsonPropertyName("manufacturer")]
    public string? Manufacturer { get; set; }

    /// <summary>
    /// Not nullable, so a payload without "timestamp" yields default(DateTimeOffset) instead of
    /// null.
    /// </summary>
    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("protocolAdapter")]
    public string? ProtocolAdapter { get; set; }

    [JsonPropertyName("hostName")]
    public string? HostName { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// Lists every property as "Name: value" pairs in declaration order. String interpolation
    /// writes null properties as empty text, so this never throws on missing values.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(Ip)}: {Ip}, {nameof(MacAddress)}: {MacAddress}, {nameof(Manufacturer)}: {Manufacturer}, " +
               $"{nameof(Timestamp)}: {Timestamp}, {nameof(ProtocolAdapter)}: {ProtocolAdapter}, {nameof(HostName)}: {HostName}, {nameof(Model)}: {Model}";
    }
}

public class NetworkScanResultContainer
{
    [JsonPropertyName("searchId")]
    public string? SearchId { get; set; }

    [JsonPropertyName("networkScanResults")]
    public Dictionary<string, NetworkScanResult>? NetworkScanResults { get; set; }
}

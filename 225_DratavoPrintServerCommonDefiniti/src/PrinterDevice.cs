/*
 * Describes one network printer by id, address, port and TLS flag. Manufacturer and model are
 * optional and use the short JSON names mf and mdl.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrinterDevice
{
    [JsonPropertyName("deviceId")]
    public required string DeviceId { get; set; }

    [JsonPropertyName("address")]
    public required string Address { get; set; }

    [JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonPropertyName("useTls")]
    public bool UseTls { get; set; }

    [JsonPropertyName("mf")]
    public string? Manufacturer { get; set; }

    [JsonPropertyName("mdl")]
    public string? Model { get; set; }

    /// <summary>
    /// Joins Address and Port as address:port. A null Manufacturer or Model prints as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"Printer<DeviceId={this.DeviceId} Address={this.Address}:{this.Port} UseTls={this.UseTls} Manufacturer={this.Manufacturer} Model={this.Model}>";
    }
}

/*
 * Update payload that pairs an optional printer settings object with an optional operation id.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Epson
{
    public class PutPayload
    {
        [JsonPropertyName("PrinterSettings")]
        public PrinterSettings? PrinterSettings { get; set; }

        [JsonPropertyName("OperationID")]
        public string? OperationID { get; set; }
    }
}

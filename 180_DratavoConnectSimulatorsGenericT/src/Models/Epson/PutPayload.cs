/*
 * Body with printer settings and an operation id. PrinterSettings stays null when absent, unlike
 * the group EpsonDeviceState always creates.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Epson
{
    public class PutPayload
    {
        [JsonPropertyName("PrinterSettings")]
        public PrinterSettings PrinterSettings { get; set; }
        
        [JsonPropertyName("OperationID")]
        public string OperationID { get; set; }
    }
}

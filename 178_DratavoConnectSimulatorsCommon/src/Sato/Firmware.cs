/*
 * Firmware section that nests print-module version details under the JSON key "printmodule",
 * created non-null by default.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class Firmware
    {
        [JsonPropertyName("printmodule")]
        public PrintModule Printmodule { get; set; } = new PrintModule();
    }
}

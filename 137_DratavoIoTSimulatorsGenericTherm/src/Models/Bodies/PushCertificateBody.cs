/*
 * Body carrying certificate content as a string under "content".
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class PushCertificateBody
    {
        [JsonPropertyName("content")]
        public string? Content { get; set; }
    }
}

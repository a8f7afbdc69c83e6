/*
 * Body carrying webhook certificate content as a string under "content".
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class UpdateWebhookCertificateBody
    {
        [JsonPropertyName("content")]
        public string? content { get; set; }
    }
}

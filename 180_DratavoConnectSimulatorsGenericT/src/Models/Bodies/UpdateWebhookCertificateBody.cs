/*
 * Body with one string field, read and written under the JSON name content.
 */
namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    using System.Text.Json.Serialization;

    public class UpdateWebhookCertificateBody
    {
        [JsonPropertyName("content")]
        public string content { get; set; }
    }
}

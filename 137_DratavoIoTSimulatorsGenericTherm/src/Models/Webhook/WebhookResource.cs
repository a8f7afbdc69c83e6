/*
 * Result body of a webhook operation: arbitrary JSON under "aepDmOperationResult" plus an error
 * text that defaults to an empty string. It is read and written with the shared serializer
 * options.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Webhook;

public class WebhookResource
{
    [JsonPropertyName("aepDmOperationResult")]
    public JsonNode Value { get; set; }

    [JsonPropertyName("error_msg")]
    public string ErrorMsg { get; set; } = string.Empty;

    public static WebhookResource FromJson(string data)
    {
        return JsonSerializer.Deserialize<WebhookResource>(data, SerializerSettings.Settings);
    }
    public string ToJson()
    {
        return JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}

/*
 * Operation result sent in a webhook: result text, message id, an operation token written as
 * "operationId", and a nested resource. The token defaults to a new random Guid for each instance.
 * Deserialization or an object initializer replaces it when a value is given.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Webhook;

public class WebhookOperation
{
    [JsonPropertyName("operationResult")]
    public string OperationResult { get; set; }

    [JsonPropertyName("operationMessageId")]
    public string OperationMessageId { get; set; }

    [JsonPropertyName("operationId")]
    public Guid OperationToken { get; set; } = Guid.NewGuid();

    [JsonPropertyName("resource")]
    public WebhookResource Resource { get; set; }

    public static WebhookOperation FromJson(string data)
    {
        return System.Text.Json.JsonSerializer.Deserialize<WebhookOperation>(data, SerializerSettings.Settings);
    }

    public string ToJson()
    {
        return System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);
    }
}

/*
 * Carries a webhook receiver address, server certificate file and optional password;
 * JsonPropertyName pins each JSON name, so renaming a property keeps the wire format.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class UpdateWebhookReceiverSettingsMessage
{
    [JsonPropertyName("WebhookReceiverAddress")]
    public string WebhookReceiverAddress { get; set; }
    [JsonPropertyName("WebhookReceiverServerCertificate")]
    public FileType WebhookReceiverServerCertificate { get; set; }
    [JsonPropertyName("WebhookReceiverServerCertificatePassword")]
    public string? WebhookReceiverServerCertificatePassword { get; set; }
}

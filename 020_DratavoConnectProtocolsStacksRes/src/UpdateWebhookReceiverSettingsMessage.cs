/*
 * JSON payload for updating the webhook receiver address, its server certificate and the
 * certificate password, with property names fixed by attributes.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class UpdateWebhookReceiverSettingsMessage
{
    [JsonPropertyName("WebhookReceiverAddress")]
    public string? WebhookReceiverAddress { get; set; }

    [JsonPropertyName("WebhookReceiverServerCertificate")]
    public FileType? WebhookReceiverServerCertificate { get; set; }

    [JsonPropertyName("WebhookReceiverServerCertificatePassword")]
    public string? WebhookReceiverServerCertificatePassword { get; set; }
}

/*
 * Stands in for a live MQTT connection: publishes never reach a broker, and subclasses turn each
 * publish into an optional reply that goes back through the inbound-message handler. Stream
 * publishes are flattened to a byte array and routed through the list overload. Subscribe,
 * unsubscribe and connect return at once without doing anything.
 */
using System.Buffers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Microsoft.IO;
using MQTTnet;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;

public abstract class MockMqttConnection : MqttConnection
{
    protected MockMqttConnection() : base(true)
    {
    }

    public override bool IsClientConnected(MqttConnectionType connectionType)
    {
        return HasExistingClient;
    }
    public abstract MqttResponseData? CreateMockPublishResponseMessage(string topic, IList<byte> message, byte qos, bool retain);

    public override async Task PublishAsync(string topic, IList<byte> message, byte qos, bool retain = false)
    {
        MqttResponseData? response = CreateMockPublishResponseMessage(topic, message, qos, retain);
        // A null reply means no inbound message is produced for this publish.
        if (response == null)
        {
            return;
        }
        // The reply runs on a thread-pool task that is not awaited, so PublishAsync returns before
        // the handler runs.
        Task.Run(async () =>
        {
            await HandleReceivedMessageAsync(response.Value).ConfigureAwait(false);
        });
    }

    public override async Task PublishAsync(string topic, Stream message, byte qos, bool retain = false)
    {
        byte[] messageInArray;

        // A RecyclableMemoryStream is copied out through its read-only sequence instead of the
        // generic ToArray extension.
        if (message is RecyclableMemoryStream rms)
        {
            messageInArray = rms.GetReadOnlySequence().ToArray();
        }
        else
        {
            messageInArray = message.ToArray();
        }

        await PublishAsync(topic, messageInArray, qos, retain).ConfigureAwait(false);
    }

    public override async Task SubscribeAsync(string[] topics, byte[] qos, MqttConnectionType connectionType)
    {
        return;
    }

    public override async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
    {
        return;
    }

    protected override async Task<bool> ConnectAsync(IMqttClient client, string clientId, MqttSettings settings, bool reconnect = false)
    {
        return true;
    }
}

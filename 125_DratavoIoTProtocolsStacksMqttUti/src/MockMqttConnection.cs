/*
 * Base for test connections that stand in for a live MQTT client: connecting, subscribing and
 * unsubscribing do nothing, and a connection counts as up whenever a client object exists.
 * Publishing asks the subclass for an optional reply message. If one is produced, it is passed to
 * the received-message handler on a background task, so replies arrive asynchronously and are not
 * awaited by the publisher.
 */
using System.Buffers;
using Microsoft.IO;
using MQTTnet.Client;
using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

public abstract class MockMqttConnection : MqttConnection
{
    protected MockMqttConnection() : base(isMockConnection: true)
    {
    }

    public override bool IsClientConnected(MqttConnectionType connectionType)
    {
        return HasExistingClient;
    }

    public override async Task PublishAsync(string topic, IList<byte> message, byte qos, bool retain = false)
    {
        var response = CreateMockPublishResponseMessage(topic, message, qos, retain);
        // No reply means the publish ends here and nothing is delivered.
        if (response.HasValue == false)
        {
            return;
        }

        // Simulate the response through a task
        Task.Run(async () => await HandleReceivedMessageAsync(response.Value).ConfigureAwait(false));
    }

    public override async Task PublishAsync(string topic, Stream message, byte qos, bool retain = false)
    {
        // A RecyclableMemoryStream is copied out through its read-only sequence, and any other
        // stream through the ToArray extension; both become one byte array for the list-based
        // overload.
        var buffer = message is RecyclableMemoryStream rms ? rms.GetReadOnlySequence().ToArray() : message.ToArray();
        await PublishAsync(topic, buffer, qos, retain).ConfigureAwait(false);
    }

    protected override async Task<bool> ConnectAsync(IMqttClient client, string clientId, MqttSettings settings, bool reconnect = false)
    {
        return true;
    }

    public override async Task SubscribeAsync(string[] topics, byte[] qos, MqttConnectionType connectionType)
    {
    }

    public override async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
    {
    }

    public abstract MqttResponseData? CreateMockPublishResponseMessage(string topic, IList<byte> message, byte qos, bool retain);
}

/*
 * Delivers payloads to connected consumers through the message handler, addressing each consumer
 * by its connection id. SendEventAsync wraps a JSON-serialized object in an XTSResponse under the
 * caller's key for consumers subscribed to that key. SendMessageAsync sends raw text under the key
 * "Message". The synchronous wrappers block on the async versions with one five-second token.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Ipc.Controller;

/// <summary>
/// Pushes keyed events to subscribed consumers and sends text messages to every consumer or to the listed connections.
/// </summary>
internal class Transmitter : ITransmitter
{
    readonly IConsumersDictionary consumers;
    readonly IMessageHandler messageHandler;
    readonly ILogger<Transmitter> logger;

    public Transmitter(IConsumersDictionary consumers, IMessageHandler messageHandler, ILogger<Transmitter> logger = null)
    {
        this.consumers = consumers;
        this.messageHandler = messageHandler;
        this.logger = logger ?? NullLogger<Transmitter>.Instance;
    }

    /// <summary>
    /// Blocks the calling thread, and the five-second budget covers all deliveries together.
    /// Cancellation raised inside a single delivery is caught by DeliverData, so the loop moves on
    /// to later consumers with the already-cancelled token. Exceptions other than cancellation,
    /// such as from serialization, reach the caller.
    /// </summary>
    public void SendEvent(string key, object data)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            SendEventAsync(key, data, cts.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, "SendEvent timed out");
        }
    }

    public async Task SendEventAsync(string key, object data, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("Send event to Client: {key}", key);

        foreach (var consumer in consumers.GetAll().Values)
        {
            if (consumer.subscriptions.Contains(key))
            {
                // The data is serialized again for each subscribed consumer; a null data becomes
                // the JSON text "null".
                var xtsData = new XTSResponse(
                    key,
                    JsonConvert.SerializeObject(data),
                    null
                );
                await DeliverData(xtsData, consumer, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }

    public void SendMessage(string content, List<string>? to = null)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            SendMessageAsync(content, to, cts.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, "SendEvent timed out");
        }
    }

    public async Task SendMessageAsync(string content, List<string>? to = null, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("Send Message to {count} Clients: {content}", consumers.GetAll().Count, content);

        // Every consumer, or only those listed in "to" as "xts:processId", receives the message under
        // the fixed key "Message". Deliveries run one after another, so one slow consumer delays the rest.
        foreach (var consumer in consumers.GetAll().Values)
        {
            // A null list sends to everyone, while an empty list sends to no one. A consumer
            // without process data is matched against "xts:" alone.
            if (to != null && !to.Contains("xts:" + consumer.connectionData.processData?.processId))
                continue;
            var data = new XTSResponse(
                "Message",
                content,
                null
            );
            await DeliverData(data, consumer, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Swallows every exception, cancellation included, so one failing consumer never stops the
    /// loop in its caller.
    /// </summary>
    private async Task DeliverData(XTSResponse data, Consumer consumer, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("Delivering Data {data} to consumer {process}", data, consumer.connectionData.processData);
        try
        {
            await messageHandler.SendAsync(consumer.connectionData.connectionId, data, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to deliver data to Client: {data}", data.ToString());
        }
    }
}

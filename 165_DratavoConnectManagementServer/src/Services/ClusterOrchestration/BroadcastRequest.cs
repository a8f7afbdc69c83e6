using System.Text;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Keeps information about publishing the broadcast message: who asked, from whom is waits a reply, etc.
/// </summary>
public class BroadcastRequest
{
    /// <summary>
    /// Completes with true only after every recipient has answered or failed. A timeout is observed
    /// through IsExpired.
    /// </summary>
    private readonly AwaitableEvent<bool> awaitableEvent;
    private readonly object syncObj = new ();

    private readonly int recipientsCount; // totally we expect that number of responses
    private int receivedResponses;
    private bool isCompleted;

    public BroadcastRequest(IEnumerable<string> clientIds)
    {
        this.awaitableEvent = new AwaitableEvent<bool>();
        this.Responses = new Dictionary<string, OrchestrationMessage>();
        // The recipients are enumerated once here. With zero recipients the request never
        // completes and can only end by timeout.
        this.recipientsCount = clientIds.Count();
        this.ClientIds = clientIds;
    }

    /// <summary>
    /// Async wait for completion response from every client.
    /// </summary>
    public IAwaitableEvent<bool> AwaitableEvent => this.awaitableEvent;

    /// <summary>
    /// Collected "successful" responses (he has no errors).
    /// </summary>
    public Dictionary<string, OrchestrationMessage> Responses { get; private set; }

    /// <summary>
    /// A list of destinations to send a message to.
    /// </summary>
    public IEnumerable<string> ClientIds { get; private set; }

    /// <summary>
    /// Registration of a response.
    /// </summary>
    public void RegisterResponse(OrchestrationMessage message)
    {
        RegisterResultInternal(message);
    }

    /// <summary>
    /// Registration of a possible error (for example a timeout error), meaning an unsuccessful response.
    /// </summary>
    public void RegisterFailedRequest()
    {
        RegisterResultInternal(null);
    }

    /// <summary>
    /// Registration of a response or, when the message is null, of an unsuccessful response.
    /// </summary>
    public void RegisterResultInternal(OrchestrationMessage? message)
    {
        lock (this.syncObj)
        {
            // Results arriving after completion or after expiry are dropped, so a late reply never
            // changes the outcome.
            if (this.isCompleted || this.awaitableEvent.IsExpired)
                return;

            // Failed results count toward completion but are not stored. A duplicate reply from
            // one sender is counted twice but overwrites its entry.
            this.receivedResponses++;
            if (message != null)
                this.Responses[message.SenderId] = message;

            // An exact equality check, so extra duplicate results after completion are ignored by
            // the isCompleted guard.
            if (this.recipientsCount == this.receivedResponses)
            {
                this.isCompleted = true;
                this.awaitableEvent.NotifyFinished(true);
            }
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine($"Total recipients: {this.recipientsCount}, total responses: {this.Responses?.Count ?? 0}, is expired = {this.awaitableEvent.IsExpired}");
        builder.AppendLine($"Recipients: {string.Join(", ", this.ClientIds ?? Array.Empty<string>())}");
        if (this.Responses != null)
        {
            builder.AppendLine("Responses:");
            foreach (var response in this.Responses)
            {
                builder.AppendLine($"{response.Key}: {response.Value.ToString()}");
            }
        }

        return builder.ToString();
    }
}

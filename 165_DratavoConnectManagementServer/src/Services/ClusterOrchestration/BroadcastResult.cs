/*
 * Packages the outcome of a broadcast: whether the wait timed out, the responses keyed by sender,
 * and the intended recipients. ToString renders only the responses, for logging.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// Interaction result...
/// </summary>
[ExcludeFromCodeCoverage]
public class BroadcastResult
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public BroadcastResult(bool timeOutExpired, Dictionary<string, OrchestrationMessage> responses, IEnumerable<string> recipients)
    {
        this.TimeOutExpired = timeOutExpired;
        // A null responses or recipients argument is replaced by an empty collection, so both
        // properties are non-null after construction and callers can enumerate them without
        // checks.
        this.Responses = responses ?? new Dictionary<string, OrchestrationMessage>();
        this.Recipients = recipients ?? new List<string>();
    }

    /// <summary>
    /// Everything is expired.
    /// </summary>
    public bool TimeOutExpired { get; private set; }

    /// <summary>
    /// Set of responses from instances.
    /// </summary>
    public Dictionary<string, OrchestrationMessage> Responses { get; }

    /// <summary>
    /// Destinations of this broadcast message.
    /// </summary>
    public IEnumerable<string> Recipients { get; }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendLine($"Total responses: {this.Responses?.Count ?? 0}");
        if (this.Responses != null)
        {
            builder.AppendLine("Responses:");
            foreach (var response in this.Responses)
            {
                // A null message is written as "key: -", so each entry still takes exactly one
                // line.
                builder.AppendLine($"{response.Key}: {response.Value?.ToString() ?? "-"}");
            }
        }

        return builder.ToString();
    }
}

using Serilog;

namespace Dratavo.Connect.GoogleCloud;

/// <summary>
/// Creation only builds the client and checks nothing remotely. An invalid key or a failed client
/// build throws instead of returning a Result.
/// </summary>
public interface IGoogleCloudPubSubModuleFactory
{
    /// <summary>
    ///     Creates an instance of the <see cref="IGoogleCloudPubSubModule"/> using the specified service account key JSON, the project id, and the topic names by event type.
    /// </summary>
    /// <param name="serviceAccountKeyJson">The string contents of the service account key JSON file downloaded from Google Cloud.</param>
    /// <param name="projectId">The id of the Google Cloud project to publish to.</param>
    /// <param name="topicsByEventType">A map of topics by event type.</param>
    /// <param name="externalLogger">An optional externally-specified Serilog logger to use as the module's parent logger. If none is specified, this class will use a static logger to make logs.</param>
    Task<IGoogleCloudPubSubModule> CreateFromServiceAccountKeyAsync(string serviceAccountKeyJson, string projectId, Dictionary<string, string> topicsByEventType, ILogger? externalLogger = null);
}

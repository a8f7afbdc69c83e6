using Serilog;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.GoogleCloud;

/// <summary>
/// Publish and test methods report failures, including unknown event types and missing topics, as a
/// failed Result rather than by throwing.
/// </summary>
public interface IGoogleCloudPubSubModule
{
    /// <summary>
    ///     Checks that the provided Google Cloud credentials are valid, have the necessary permissions to publish to the configured topics, and that the configured topics exist.
    /// </summary>
    public Task<Result> TestCredentialsAndPermissionsAsync();
    
    /// <summary>
    ///     Publishes a message to the Google Cloud Pub/Sub topic associated with the provided event type.
    /// </summary>
    public Task<Result> PublishAsync(string eventType, string message);
    
    /// <summary>
    ///     Publishes a message to the Google Cloud Pub/Sub topic associated with the provided event type.
    /// </summary>
    public Task<Result> PublishAsync(string eventType, byte[] message);
}

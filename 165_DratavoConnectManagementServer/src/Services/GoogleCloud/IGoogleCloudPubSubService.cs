using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

/// <summary>
/// Represents a service to interact with Google Cloud Pub/Sub API.
/// </summary>
public interface IGoogleCloudPubSubService
{
    /// <summary>
    /// Creates a GooogleCloudPubSubClient from the given Google Cloud Pub/Sub configuration.
    /// Encrypts the service account--also saves settings to the DB.
    /// </summary>
    /// <param name="config">The Google Cloud Pub/Sub Configuration.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task CreateFromConfigAsync(GoogleCloudPubSubConfig config);

    /// <summary>
    /// Restores the client from settings saved in the database.
    /// </summary>
    Task LoadExistingConfigFromDbAsync(ApplicationDbContext context);
    /// <summary>
    /// Checks the stored credentials without changing them.
    /// </summary>
    Task TestSavedCredentialsAsync();
    /// <summary>
    /// Checks the given config without saving it or replacing the client.
    /// </summary>
    Task TestCredentialsWithoutSavingAsync(GoogleCloudPubSubConfig config);
    /// <summary>
    /// Drops the client, after which IsEnabled reports false.
    /// </summary>
    void RemoveClient();

    /// <summary>
    /// Publishing needs a configured client.
    /// </summary>
    bool IsEnabled();
    /// <summary>
    /// Publish message to Google Cloud PubSub
    /// </summary>
    /// <param name="eventType">GC eventType. Currently print event or health event</param>
    /// <param name="message">The message built with device data and print action arguments</param>
    Task PublishAsync(string eventType, string message);

    /// <summary>
    /// Publish byte array to Google Cloud PubSub
    /// </summary>
    /// <param name="eventType">GC eventType. Currently print event or health event</param>
    /// <param name="message">The message built with device data and print action arguments</param>
    Task<bool> PublishAsync(string eventType, byte[] message);
}

namespace Dratavo.Connect.RalroFen.Notifications;

using System;
using System.Threading.Tasks;

using Dratavo.Connect.RalroFen.Notifications.Model;
using Dratavo.NotificationService.Api.Contracts;
using Dratavo.NotificationService.Client;
using Dratavo.NotificationService.Client.Implementation;
using Dratavo.NotificationService.Client.Model;

/// <summary>
/// Notification service client.
/// </summary>
public class DratavoNotificationServiceClient : IDratavoNotificationServiceClient
{
    /// <summary>
    /// Notification Service Uri.
    /// </summary>
    private readonly Uri notificationServiceUri;

    /// <summary>
    /// Initializes a new instance of the <see cref="DratavoNotificationServiceClient"/> class.
    /// </summary>
    /// <param name="notificationServiceUri">Notification service url.</param>
    public DratavoNotificationServiceClient(string notificationServiceUri)
    {
        this.notificationServiceUri = new Uri(notificationServiceUri);
    }

    /// <summary>
    /// Get notifications for Dratavo Connect.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    /// <param name="installationId">Installation id.</param>
    /// <param name="registrationCode">Registration code.</param>
    /// <param name="versionString">Version assembly string.</param>
    /// <returns>Notifications.</returns>
    public async Task<Notification[]> GetNotificationsAsync(string userId, string installationId, string registrationCode, string versionString)
    {
        // A new configuration and client are built on every call, because the installation id,
        // registration code and version can differ per request. A version string that
        // Version.Parse rejects throws here, before any network call is made.
        var notificationServerClientConfiguration = new ConnectNotificationServerClientConfiguration(this.notificationServiceUri, installationId, registrationCode, versionString);
        var notificationServiceClient = new NotificationServiceClient(notificationServerClientConfiguration);
        var productUser = new ProductUser(userId);
        // The false flag is passed straight to the library call and is not chosen by the caller.
        return await notificationServiceClient.GetNotificationsAsync(productUser, false).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends feedback for notification with Dratavo Connect specific information.
    /// </summary>
    /// <param name="notificationId">Notification Id.</param>
    /// <param name="feedback">Feedback value.</param>
    /// <param name="installationId">Installation id.</param>
    /// <param name="registrationCode">Registration code.</param>
    /// <param name="versionString">Version string.</param>
    public void SendFeedback(string notificationId, NotificationFeedback feedback, string installationId, string registrationCode, string versionString)
    {
        // Same per-call construction as for fetching, so feedback is sent with the same product
        // identity that fetched the notification.
        var notificationServerClientConfiguration = new ConnectNotificationServerClientConfiguration(this.notificationServiceUri, installationId, registrationCode, versionString);
        var notificationServiceClient = new NotificationServiceClient(notificationServerClientConfiguration);
        notificationServiceClient.SendFeedback(notificationId, feedback);
    }
}

/// <summary>
/// Adapts the Connect installation data to the notification library's configuration interface.
/// </summary>
internal class ConnectNotificationServerClientConfiguration : INotificationServerClientConfiguration
{
    public ConnectNotificationServerClientConfiguration(Uri notificationServiceUri, string installationId, string registrationCode, string version)
    {
        // This throws if the version does not parse, or if the installation id or registration
        // code is blank.
        this.Product = new ConnectProduct(installationId, registrationCode, Version.Parse(version));
        this.NotificationServiceUri = notificationServiceUri;
    }

    public Uri NotificationServiceUri { get; }

    public Product Product { get; }
}

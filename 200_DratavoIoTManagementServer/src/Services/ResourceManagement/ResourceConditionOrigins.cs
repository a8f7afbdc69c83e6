namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

/// <summary>
/// Identifies the source of a soft resource condition. The monitor cleans and sets conditions by
/// these values, so each origin names one registered condition group.
/// </summary>
public enum ResourceConditionOrigins
{
    /// <summary>
    /// The soft condition was found for the common actions queue.
    /// </summary>
    CommonActionsQueue,

    /// <summary>
    /// The soft condition was found for the file system related actions queue.
    /// </summary>

    FsRelatedActionsQueue,

    /// <summary>
    /// The soft condition was found for the actions queue for devices with limited connectivity.
    /// </summary>
    LimitedConnectivityDevicesActionsQueue,

    /// <summary>
    /// The soft condition was found for the database operations.
    /// </summary>

    DbOperations,

    /// <summary>
    /// The soft condition was found for the emails.
    /// </summary>

    Emails,

    /// <summary>
    /// The soft condition was found for the slack messages.
    /// </summary>

    SlackMessages,

    /// <summary>
    /// The soft condition was found for the SMS messages.
    /// </summary>

    SmsMessages,

    /// <summary>
    /// The soft condition was found on the Workflows queue.
    /// </summary>

    WorkflowsQueue,

    /// <summary>
    /// The soft condition was found on the certificate generation queue.
    /// </summary>
    CertificateGenerationQueue
}

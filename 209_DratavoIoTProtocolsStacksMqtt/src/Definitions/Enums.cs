/*
 * Enumerations that select the message kind, the authorization mode, how payload fields are
 * handled and how requests and notifications are processed.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions
{
    /// <summary>
    /// Each concrete definition's constructor sets one of these values.
    /// </summary>
    public enum MessageType
    {
        Publish,
        Subscribe,
        Observe,
        CancelObserve,
        Notify
    }

    public enum AuthorizationType
    {
        NoSecurity,
        Basic,
        AccessToken,
        Certificate
    }

    /// <summary>
    /// PublishDefinition defaults to IgnoreMissingFields.
    /// </summary>
    public enum PayloadHandlingFlag
    {
        Strict,
        IgnoreMissingFields,
        IgnoreMissingNullAndEmptyFields
    }

    public enum NotificationProcessingFlag
    {
        Notification,
        Response,
        DiscoverDevices,
        Disconnect
    }

    public enum RequestProcessingFlag
    {
        Regular,
        Connect,
        Disconnect
    }
}

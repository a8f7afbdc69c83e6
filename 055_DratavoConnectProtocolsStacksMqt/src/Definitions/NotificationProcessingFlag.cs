using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using System.Linq;


namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// Says how an incoming message is handled: as a plain notification, as a reply to a request,
    /// as a reply to device discovery, or as a signal to disconnect from the broker.
    /// </summary>
    public enum NotificationProcessingFlag
    {
        /// <summary>
        /// Regular notification.
        /// </summary>
        Notification,
        /// <summary>
        /// Response to a request.
        /// </summary>
        Response,
        /// <summary>
        /// Response to discover devices command.
        /// </summary>
        DiscoverDevices,
        /// <summary>
        /// Disconnect from the broker.
        /// </summary>
        Disconnect
    }
}

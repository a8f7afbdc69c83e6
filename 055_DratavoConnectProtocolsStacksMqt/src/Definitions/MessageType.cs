using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// Defines Types of messages that can be processed by the generic message handler.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Publish MQTT Message.
        /// </summary>
        Publish,
        /// <summary>
        /// Subscribe to MQTT Topic.
        /// </summary>
        Subscribe,
        /// <summary>
        /// Observe DRATAVO definition.
        /// </summary>
        Observe,
        /// <summary>
        /// Stop observing DRATAVO definition.
        /// </summary>
        CancelObserve,
        /// <summary>
        /// Publish of a status message in response to an observe instruction.
        /// </summary>
        Notify
    }
}

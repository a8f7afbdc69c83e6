using System;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    /// <summary>
    /// Describes one device alert with its identity, type and time of the last occurrence.
    /// </summary>
    public class MqttRpcAlert
    {

        /// <summary>
        /// Has no description of its own; Description holds the friendly name.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Alert friendly name.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Alert type (identifier of the operator).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Timestamp of the last generated alert. The broker can persist this value between restarts.
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}

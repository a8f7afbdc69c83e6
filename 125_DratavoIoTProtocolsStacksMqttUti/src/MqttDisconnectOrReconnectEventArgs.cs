/*
 * Event data for an MQTT disconnect or reconnect. It records which connection type it concerns and
 * whether this is the first disconnection or the last reconnection.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    using System;

    public class MqttDisconnectOrReconnectEventArgs : EventArgs
    {
        /// <summary>
        /// Both flags default to false, so callers pass them only for the first-disconnection and
        /// last-reconnection cases.
        /// </summary>
        public MqttDisconnectOrReconnectEventArgs(MqttConnectionType connectionType, bool isFirstDisconnection = false, bool isLastReconnection = false)
        {
            ConnectionType = connectionType;
            IsFirstDisconnection = isFirstDisconnection;
            IsLastReconnection = isLastReconnection;
        }

        public MqttConnectionType ConnectionType { get; set; }

        public bool IsFirstDisconnection { get; set; }

        public bool IsLastReconnection { get; set; }
    }
}

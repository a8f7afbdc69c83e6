/*
 * Event data for an MQTT disconnect or reconnect: the connection type it concerns, and whether it
 * is the first disconnection or the last reconnection, both false unless passed.
 */
using System;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public class MqttDisconnectOrReconnectEventArgs : EventArgs
    {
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

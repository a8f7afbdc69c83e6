/*
 * Event data that carries the ID of the client whose connection was closed.
 */
using System;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public class ClientConnClosedEventArgs : EventArgs
    {
        public ClientConnClosedEventArgs(string clientId)
        {
            ClientId = clientId;
        }
        public string ClientId { get; set; }
    }
}

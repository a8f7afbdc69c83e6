/*
 * Event data carrying a client identifier string, set at construction and writable afterwards.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

public class ClientConnClosedEventArgs : EventArgs
{
    public ClientConnClosedEventArgs(string clientId)
    {
        ClientId = clientId;
    }

    public string ClientId { get; set; }
}

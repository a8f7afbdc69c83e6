namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections
{
    /// <summary>
    /// Kind of channel a message arrived on.
    /// </summary>
    public enum ConnectionType
    {
        TransactionEngine,
        Snmp,
        Http,
        Mqtt,
        Onvif,
        Tcp,
        PrintServer,
        None,
        // Transports a REST API definition names (RestAPI.ConnectionType): STOMP over a web socket, or polled (pull) APIs.
        WebSocket,
        Pull
    }
}

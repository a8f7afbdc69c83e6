namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

/// <summary>
/// Kinds of connections a message handler can use
/// </summary>
public enum ConnectionType
{
    /// <summary>
    /// TransactionEngine is the first value, so it is also the default of the enum.
    /// </summary>
    TransactionEngine,
    Snmp,
    Http,
    Mqtt,
    Onvif,
}

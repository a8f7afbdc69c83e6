namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

/// <summary>
/// Names of events
/// </summary>
public enum ListenerEventNames
{
    /// <summary>
    /// No Event
    /// </summary>
    None,

    /// <summary>
    /// Disconnection
    /// </summary>
    Disconnection,

    /// <summary>
    /// Reconnection
    /// </summary>
    Reconnection,
}

namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

/// <summary>
/// Events of transaction engine connection
/// </summary>
public class TransactionEngineConnectionEvent
{
    /// <summary>
    /// Type of the event
    /// </summary>
    public TransactionEngineConnectionEventType EventType { get; init; }

    /// <summary>
    /// depends on the <see cref="EventType"/>
    /// </summary>
    public uint AckId { get; init; }
}

/// <summary>
/// Types of transaction engine connection events
/// </summary>
public enum TransactionEngineConnectionEventType
{
    /// <summary>
    /// Acknowledgement received (data in <see cref="TransactionEngineConnectionEvent.AckId"/>)
    /// </summary>
    Ack,
    /// <summary>
    /// Active connection between PA and TE has changed
    /// </summary>
    ActiveTeConnectionStatusChanged,
}

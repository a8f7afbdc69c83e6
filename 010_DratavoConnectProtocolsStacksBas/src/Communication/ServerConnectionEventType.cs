/*
 * Event kinds carried in ServerConnectionEvent.EventType; Ack is the zero default.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public enum ServerConnectionEventType
{
    Ack,

    ActiveTeConnectionStatusChanged,

    ActivePrintServerConnectionStatusChanged,
}

/*
 * Listener event names, where None is zero, followed by Disconnection and Reconnection.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public enum ListenerEventNames
{
    None = 0,
    Disconnection,
    Reconnection
}

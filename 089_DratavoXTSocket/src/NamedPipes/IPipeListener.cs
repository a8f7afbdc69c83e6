/*
 * Listener callbacks for incoming pipe messages, disconnection and closing.
 */
namespace Dratavo.XTSocket.NamedPipes;

internal interface IPipeListener
{
    void OnMessageReceived(MessageReceivedEventArgs msg);
    void NotifyDisconnection();
    void OnClose();
}

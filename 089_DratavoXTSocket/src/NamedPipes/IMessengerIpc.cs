/*
 * Named-pipe messenger that starts or connects, sends strings asynchronously, and raises
 * connection and message events.
 */
namespace Dratavo.XTSocket.NamedPipes;

public interface IMessengerIpc : IDisposable
{
    event EventHandler<bool> MessengerConnected;
    event EventHandler<MessageReceivedEventArgs> MessageReceived;
    void StartOrConnect();
    Task Send(string message);
    void Stop();
}

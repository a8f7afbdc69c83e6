/*
 * Connection lifecycle of Init, Start and Close with listener management; the generic form adds
 * sending data along with the sending handler.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public interface IConnection : IListenerManager
{
    void Init();

    void Start();

    void Close();
}

public interface IConnection<in TData> : IConnection, IListenerManager
{
    void Send(TData data, IMessageHandler sender);
}

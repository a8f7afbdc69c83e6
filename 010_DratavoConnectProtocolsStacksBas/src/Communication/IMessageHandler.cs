/*
 * Message handler contract covering the lifecycle, connections kept per ConnectionType, and, in
 * the generic form, an async entry point for incoming data.
 */
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public interface IMessageHandler
{
    void Init();

    void Start();

    void Close();

    void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None);

    IConnection? GetConnection(ConnectionType type = ConnectionType.None);

    void RemoveConnection(ConnectionType type = ConnectionType.None);
}

public interface IMessageHandler<in TData> : IMessageHandler
{
    /// <summary>
    /// TransactionEngineConnectionNG passes itself as sender and discards the returned bool.
    /// </summary>
    Task<bool> HandleMessageAsync(TData data, IListenerManager sender);
}

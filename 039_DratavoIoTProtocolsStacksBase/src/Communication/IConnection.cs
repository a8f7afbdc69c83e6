namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;


/// <summary>
/// Protocol agnostic communication (& listening) channel
/// </summary>
/// <typeparam name="TData"> Generic data coming and sending out</typeparam>
public interface IConnection<in TData> : IConnection
{
    /// <summary>
    /// Implementations may accept null data; the transaction engine connection logs and drops a
    /// null message.
    /// </summary>
    void Send(TData data, IMessageHandler sender);
}

/// <summary>
/// Protocol agnostic communication (& listening) channel
/// </summary>
public interface IConnection : IListenerManager
{
    /// <summary>
    /// Set parameters of the channel
    /// </summary>
    void Init();

    /// <summary>
    /// Start listener
    /// </summary>
    void Start();

    /// <summary>
    /// Close the connection
    /// </summary>
    void Close();
}

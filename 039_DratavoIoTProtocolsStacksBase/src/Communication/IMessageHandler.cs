namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Message hander as in handling the pipeline from ingress to egress of the protocol
/// </summary>
/// <typeparam name="TData"> Generic data coming and sending out</typeparam>
public interface IMessageHandler<in TData> : IMessageHandler
{
    /// <summary>
    /// Handle coming message
    /// </summary>
    /// <returns>Success</returns>
    /// <param name="sender">Need to know because in some cases the callback to the parser needs to go to the same object</param>
    Task<bool> HandleMessageAsync(TData data, IListenerManager sender);
}

/// <summary>
/// Protocol agnostic communication (& listening) channel
/// </summary>
public interface IMessageHandler
{
    /// <summary>
    /// Set parameters of the handler
    /// </summary>
    void Init();

    /// <summary>
    /// Start listening
    /// </summary>
    void Start();

    /// <inheritdoc/>
    void Close();

    /// <summary>
    /// To set up the connection and sets the event loop up for printer event listening
    /// for the prot handler
    /// </summary>
    void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine);

    /// <summary>
    /// Find connection for this message if more than one channel is used
    /// </summary>
    IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine);

    /// <summary>
    /// With no argument, the transaction engine connection is the one removed, matching the
    /// defaults of AddConnection and GetConnection.
    /// </summary>
    void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine);
}

/*
 * Pairs with IConnectionsHandler: each SetMsgHandler accepts the other, and both share
 * ProcessMessageAsync and the Init, Start, Close lifecycle.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections
{
    public interface IConnectionsMessageHandler
    {
        Task ProcessMessageAsync(IConnectionInfo connection, string json);

        void Init();
        void Start();
        void Close();

        void SetMsgHandler(IConnectionsHandler handler);
    }
}

/*
 * Counterpart to IConnectionsHandler that takes JSON messages tagged with their connection; each
 * side receives the other through SetMsgHandler.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    using System.Threading.Tasks;

    public interface IConnectionsMessageHandler
    {
        Task ProcessMessageAsync(
            IConnectionInfo connection,
            string json);

        void Init();

        void Start();

        void Close();

        void SetMsgHandler(IConnectionsHandler handler);
    }
}

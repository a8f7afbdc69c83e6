/*
 * Contract for the side that manages connections to management servers and receives their JSON
 * messages; it is paired with an IConnectionsMessageHandler through SetMsgHandler.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IConnectionsHandler
    {
        bool UpdateConnectionsCollection(
            IEnumerable<ManagementServerInfo> endpoints);

        Task ProcessMessageAsync(IConnectionInfo connection, string json);

        void Init();

        void Start();

        void Close();

        void SetMsgHandler(IConnectionsMessageHandler handler);
    }
}

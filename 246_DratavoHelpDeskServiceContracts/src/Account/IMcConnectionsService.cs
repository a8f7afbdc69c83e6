using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    /// <summary>
    /// The account service's MC connections.
    /// </summary>
    public interface IMcConnectionsService : IBasicConnection
    {
        /// <summary>
        /// The connections with the given ids, or all of them for null.
        /// </summary>
        Task<IEnumerable<McConnectionModel>> GetMcConnections(IEnumerable<int> mcConnectionIds);

        Task<McConnectionModel> GetMcConnection(int mcConnectionId);

        /// <summary>
        /// Reads the connection's MC again (its version), with MC tokens by connection id where the caller has them.
        /// </summary>
        Task<McConnectionModel> RefreshAsync(int mcConnectionId, IDictionary<string, string> mcTokens);
    }
}

using Dratavo.CloudLink.Abstractions.Data;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.DiscoveryService.HttpHandlers
{
    public interface IDiscoveryServiceHandler
    {
        /// <summary>
        /// Adds a cloud link agent broker connection info.
        /// </summary>
        Task<HttpResponseMessage> AddCloudLinkAgentBrokerConnectionInfo(CloudLinkAgentBrokerConnectionInfo cloudLinkAgentBrokerConnectionInfo);

        /// <summary>
        /// Deletes a cloudlink agent broker connection info.
        /// </summary>
        Task DeleteCloudLinkAgentBrokerConnectionInfo(string cloudLinkAgentIdentifier, string connectionId);

        /// <summary>
        /// Gets the cloudlink agent broker connection infos.
        /// </summary>
        Task<CloudLinkAgentBrokerConnectionInfo[]> GetCloudLinkAgentBrokerConnectionInfo(string cloudLinkAgentIdentifier);
    }
}

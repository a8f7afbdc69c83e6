/*
 * Declares management of cloud link agents. It covers creating API clients, paging and reading
 * agents, checking dependencies before deletion, renewing credentials and certificates, answering
 * agent configure and metadata requests, and the broker address and its health check.
 * Administrative calls address an agent by integer id, while the configure and metadata calls
 * identify it by client id string.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.CloudLink;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using System.Threading.Tasks;
using System;

namespace Dratavo.Connect.ManagementServer.Services.CloudLink
{
    public interface ICloudLinkService
    {
        /// <summary>
        /// Creates an agent from a name alone and returns its view, including anything generated
        /// for it.
        /// </summary>
        Task<CloudLinkAgentView> CreateCloudLinkApiClientAsync(ApplicationDbContext context, string claName);

        Task<PaginatedItems<CloudLinkAgentView>> GetCloudLinkAgentsAsync(ApplicationDbContext dbContext, ItemsPaginateOpt itemQuery);

        Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Reports what depends on the agent, so a caller can show this before calling
        /// DeleteCloudLinkAgentAsync.
        /// </summary>
        Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id);

        Task<CloudLinkAgentView> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id);

        Task<CloudLinkAgentView> RenewCloudLinkAgentCredentialsAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Called on behalf of an agent, which identifies itself by client id and sends a configure
        /// request.
        /// </summary>
        Task<CloudLinkAgentConfigureResponse> ConfigureCloudLinkAgentAsync(ApplicationDbContext context, string clientId, CloudLinkAgentConfigureRequest configRequest);

        Task<CloudLinkAgentMetadataResponse> GetClaMetadataAsync(ApplicationDbContext context, string clientId);

        /// <summary>
        /// Operates on a loaded CloudLinkAgent entity, unlike the id-based calls above.
        /// </summary>
        Task RenewCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgent cla);

        Task DeleteCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgentCertificate certs);

        /// <summary>
        /// Synchronous read, while setting the address is asynchronous and goes through the
        /// database context.
        /// </summary>
        string GetBrokerAddress();

        Task SetBrokerAddressAsync(ApplicationDbContext context, string address);

        /// <summary>
        /// Takes a full Uri, not the stored address string.
        /// </summary>
        Task CheckBrokerHealthStatusAsync(Uri brokerUri);
    }
}

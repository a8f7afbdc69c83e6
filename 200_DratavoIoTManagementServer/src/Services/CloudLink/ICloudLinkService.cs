using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.CloudLink;
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.CloudLink
{
    /// <summary>
    /// Service for managing CloudLink Agents (CLAs) in the Cloud Link services registry.
    /// </summary>
    public interface ICloudLinkService
    {
        #region Command Methods (Write Operations)

        /// <summary>
        /// Creates a new CLA entity for API client registration.
        /// </summary>
        Task<CloudLinkAgentView> CreateCloudLinkApiClientAsync(ApplicationDbContext context, string claName);

        /// <summary>
        /// Deletes a CLA by its internal System UID.
        /// </summary>
        Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Configures a CLA with the specified configuration.
        /// </summary>
        Task<CloudLinkAgentConfigureResponse> ConfigureCloudLinkAgentAsync(ApplicationDbContext context, string clientId, CloudLinkAgentConfigureRequest configRequest);

        /// <summary>
        /// Renews credentials for a CLA.
        /// </summary>
        Task<CloudLinkAgentView> RenewCloudLinkAgentCredentialsAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Renews certificates for a CLA.
        /// </summary>
        Task RenewCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgent cla);

        /// <summary>
        /// Deletes specified certificates for a CLA.
        /// </summary>
        Task DeleteCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgentCertificate certs);

        /// <summary>
        /// Sets the global broker address for all CLAs.
        /// </summary>
        Task SetBrokerAddressAsync(ApplicationDbContext context, string address);

        /// <summary>
        /// Checks the HTTP health status of the broker.
        /// </summary>
        Task CheckBrokerHealthStatusAsync(Uri brokerUri);

        #endregion

        #region Query Methods (Read Operations)

        /// <summary>
        /// Retrieves a paginated list of CLAs based on query parameters.
        /// </summary>
        Task<PaginatedItems<CloudLinkAgentView>> GetCloudLinkAgentsAsync(ApplicationDbContext dbContext, ItemsPaginateOpt itemQuery);

        /// <summary>
        /// Gets dependencies for a CLA.
        /// </summary>
        Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets a CLA by its internal System UID.
        /// </summary>
        Task<CloudLinkAgentView> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets a CLA by its public ClientId.
        /// </summary>
        Task<CloudLinkAgentMetadataResponse> GetClaMetadataAsync(ApplicationDbContext context, string clientId);

        /// <summary>
        /// Gets the global broker address.
        /// </summary>
        string GetBrokerAddress();

        #endregion
    }
}

using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Specifies the contract for a service that manages the creation, retrieval and update of cloud links in the database.
    /// </summary>
    public interface ICloudLinkDatabaseService
    {
        /// <summary>
        /// Create an entry in the CloudLinkAgents table for a new Cloud Link Agent.
        /// Also creates an entry in the ApiClients table (For Cloud Link agents to use API/Internal Queue).
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="claName">Name of agent.</param>
        /// <param name="apiClient">A properly populated and encrypted API client entry.</param>
        /// <param name="clientSigningCertBase64">Signing certificate for the new agent encoded in base 64.</param>
        /// <param name="clientEncryptionCertBase64">Encryption certificate for the new agent encoded in base 64.</param>
        /// <param name="earliestCertExpiryUtc">Expiry date and time of the earlier to expire of the agent certificates.</param>
        /// <returns>The new Cloud Link Agent + API client.</returns>
        Task<CloudLinkAgent> CreateCloudLinkApiClientAsync(ApplicationDbContext context, string claName, ApiClient apiClient,
            string clientSigningCertBase64, string clientEncryptionCertBase64, DateTimeOffset earliestCertExpiryUtc);

        /// <summary>
        /// Gets all available <see cref="CloudLinkAgent"/>.
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="query">Items query.</param>
        /// <returns>Paginated query of CloudLink agents.</returns>
        Task<PaginatedItems<CloudLinkAgent>> GetCloudLinkAgentsAsync(ApplicationDbContext context, ItemsPaginateOpt query);

        /// <summary>
        /// Deletes the <see cref="CloudLinkAgent"/>.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="id">Cloud Link Agent database identifier.</param>
        Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets the <see cref="CloudLinkAgentDependencyView"/> for cloud link agent that have dependent data.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="id">Cloud Link Agent database identifier.</param>
        Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets the Cloud Link which has matching CLA ID.
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="id">Database identifier for a CLA instance.</param>
        Task<CloudLinkAgent> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id);

        /// <summary>
        /// Gets the Cloud Link which has matching client ID.
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="clientId">Client ID for a CLA.</param>
        Task<CloudLinkAgent> GetCloudLinkAgentByClientIdAsync(ApplicationDbContext context, string clientId);

        /// <summary>
        /// Gets the Cloud Link Agent that uses matching CLA ID, if one exists. Otherwise returns null.
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="claId">CLA ID for a CLA.</param>
        CloudLinkAgent GetCloudLinkAgentByClaId(ApplicationDbContext context, string claId);

        /// <summary>
        /// Checks whether the provided name is already in use for a Cloud Link Agent.
        /// </summary>
        /// <param name="context">Db context.</param>
        /// <param name="name">Name of a CLA.</param>
        Task<bool> IsCloudLinkAgentNameInUseAsync(ApplicationDbContext context, string name);

        /// <summary>
        /// Sets API credentials for a Cloud Link Agent.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="id">Id(database) of cloud link agent.</param>
        /// <param name="clientId">Client Id.</param>
        /// <param name="encryptedClientSecret">Encrypted client secret.</param>
        Task<CloudLinkAgent> SetCloudLinkAgentApiCredentialsAsync(ApplicationDbContext context, int id, string clientId, string encryptedClientSecret);

        /// <summary>
        /// Get the _active_ agent certificate set for a given agent.
        /// </summary>
        CloudLinkAgentCertificate GetActiveCertificateSet(ApplicationDbContext context, int id);

        /// <summary>
        /// Switches the current "active" cert for an agent to the one provided, and sets that one as "active".
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="cla">The Cloud Link Agent to rotate the certificates for.</param>
        /// <param name="newClaId">CLA ID, deducible from the server-side signing certificate.</param>
        /// <param name="encryptedAgentSign">Thumbprint of the agent signing certificate.</param>
        /// <param name="encryptedAgentEncryption">Thumbprint of the agent encryption certificate.</param>
        /// <param name="earliestCertExpiryUtc">Expiry date and time of the earlier to expire of the agent certificates.</param>
        Task ConfigureAgentActiveCertificatesAsync(ApplicationDbContext context,
            CloudLinkAgent cla, string newClaId, string encryptedAgentSign, string encryptedAgentEncryption,
            DateTimeOffset earliestCertExpiryUtc);

        /// <summary>
        /// Create a new Agent Certificate Set (server and agent) in the database. By default, the new set is set to inactive.
        /// Other sets must be manually deleted before creating this one (i.e. a record with a 'claId' cannot already exist in the DB).
        /// </summary>
        Task CreateNewAgentCertificateSetAsync(ApplicationDbContext context, CloudLinkAgentCertificate newSet);

        /// <summary>
        /// Finds all Cloud Link Agents that need to renew their certificates.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="daysBeforeExpiry">The value to filter CLAs that have agent certificates expiring at or before this amount of days from now.</param>
        Task<IList<CloudLinkAgent>> GetCloudLinkAgentsNeedCertRenewAsync(ApplicationDbContext context, int daysBeforeExpiry);

        /// <summary>
        /// Gets an enumerable of Agent certificate sets that are inactive.
        /// </summary>
        /// <param name="context">Database context.</param>
        Task<IList<CloudLinkAgentCertificate>> GetCertificateSetsToDeleteAsync(ApplicationDbContext context);
    }
}

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Extends standard DB access service.
/// </summary>
public interface ICloudLinkDatabaseService
{
    /// <summary>
    /// Creates a new cloud link agent record in the database for the specified API client in a
    /// transaction, and returns the record.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="claName">The name of the cloud link agent</param>
    /// <param name="apiClient">The associated API client details</param>
    /// <param name="clientSigningCertBase64">Client signing certificate to be associated with the api client</param>
    /// <param name="clientEncryptionCertBase64">Client encryption certificate be associated with the api client</param>
    /// <param name="earliestCertExpiryUtc">Configured minimum certificate validity period</param>
    /// <returns>A new cloud link agent, which has been saved to the DB</returns>
    public Task<CloudLinkAgent> CreateCloudLinkApiClientAsync(
        ApplicationDbContext context,
        string claName,
        ApiClient apiClient,
        string clientSigningCertBase64,
        string clientEncryptionCertBase64,
        DateTimeOffset earliestCertExpiryUtc);

    /// <summary>
    /// Gets the cloud link agents from the db
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="query">The parameters with which to query</param>
    public Task<PaginatedItems<CloudLinkAgent>> GetCloudLinkAgentsAsync(
        ApplicationDbContext context,
        ItemsPaginateOpt query);

    /// <summary>
    /// Deletes the cloud link agent.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="id">The Ci of the cloud link agent to be deleted</param>
    /// <returns>Nothing</returns>
    public Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Gets the owned entity objects of the entity id provided.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="id">The Ci of the cloud link agent</param>
    public Task<CloudLinkAgentDependencyView?> GetDependenciesAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Gets the single cloud link agent entity via the database Ci property.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="id">The Ci of the cloud link agent</param>
    public Task<CloudLinkAgent?> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id);

    /// <summary>
    /// Gets the single cloud link agent entity via the API client ID (OAuth 'client_id').
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="clientId">API client ID</param>
    /// <returns>The cloud link agent</returns>
    public Task<CloudLinkAgent?> GetCloudLinkAgentByClientIdAsync(ApplicationDbContext context, string clientId);

    /// <summary>
    /// Gets the single cloud link agent entity via the CLA ID (from the API token 'subject' property).
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="claId">API client token subject comprised of the cla type, tenant ci and claId</param>
    public CloudLinkAgent? GetCloudLinkAgentByClaId(ApplicationDbContext context, string claId);

    /// <summary>
    /// Gets the boolean that defines if a name is already used.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="name">The name of the cloud link agent</param>
    public Task<bool> IsCloudLinkAgentNameInUseAsync(
        ApplicationDbContext context,
        string name);

    /// <summary>
    /// Attaches the API client credentials to the specified cloud link agent.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="id">The cloud link agent's Ci</param>
    /// <param name="clientId">The generated at registration time clientId</param>
    /// <param name="encryptedClientSecret">The encrypted client secret (using a Ts key)</param>
    /// <returns>The updated cloud link agent</returns>
    public Task<CloudLinkAgent?> SetCloudLinkAgentApiCredentialsAsync(
        ApplicationDbContext context,
        int id,
        string clientId,
        string encryptedClientSecret);

    /// <summary>
    /// Gets the currently active client certificate set (signing and encryption) for a specified cloud link agent.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="id">The cloud link agent's Ci</param>
    /// <returns>The active cloud link agent certificates</returns>
    public CloudLinkAgentCertificate GetActiveCertificateSet(
        ApplicationDbContext context,
        int id);

    /// <summary>
    /// Configures the certificates and activates the agent by setting the active keyset as part of one transaction.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="cla">Cloud link agent to get certificates for.</param>
    /// <param name="newClaId">CLA ID used for developer portal client.</param>
    /// <param name="encryptedAgentSign">Encrypted signing certificate for the agent.</param>
    /// <param name="encryptedAgentEncryption">Encrypted message encryption certificate for the agent.</param>
    /// <param name="earliestCertExpiryUtc">Earliest permitted certificate expiry</param>
    public Task ConfigureAgentActiveCertificatesAsync(
        ApplicationDbContext context,
        CloudLinkAgent cla,
        string newClaId,
        string encryptedAgentSign,
        string encryptedAgentEncryption,
        DateTimeOffset earliestCertExpiryUtc);

    /// <summary>
    /// Creates a CLA certificate set in the database.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="newSet">The new CLA certificate set. This is assumed to be active.</param>
    public Task CreateNewAgentCertificateSetAsync(
        ApplicationDbContext context,
        CloudLinkAgentCertificate newSet);

    /// <summary>
    /// Gets the cloud link agents that need a certificate renewal.
    /// </summary>
    /// <param name="context">An open database context</param>
    /// <param name="daysBeforeExpiry">Only get CLAs whose certs expire within this number of days</param>
    /// <returns>A list of the matching cloud link agents, only including the active certificate set.</returns>
    public Task<IList<CloudLinkAgent>> GetCloudLinkAgentsNeedCertRenewAsync(
        ApplicationDbContext context,
        int daysBeforeExpiry);

    /// <summary>
    /// Gets the set of cloud link agent certificate sets which should be deleted, i.e. they are
    /// inactive and no longer in use by the cloud link agent.
    /// </summary>
    /// <param name="context">An open database context</param>
    public Task<IList<CloudLinkAgentCertificate>> GetCertificateSetsToDeleteAsync(
        ApplicationDbContext context);
}

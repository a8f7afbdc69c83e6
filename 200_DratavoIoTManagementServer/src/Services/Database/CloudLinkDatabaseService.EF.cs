/*
 * Stores and queries cloud link agents, their API client and their certificate sets through an EF
 * Core context that the caller passes into every call. An agent is created together with one
 * active certificate set that holds only the client certificates. Pairing later assigns the ClaId
 * and fills in the agent-side certificates of that active set. Adding a new active set deactivates
 * the agent's earlier active sets, and inactive sets that were configured are later returned for
 * deletion. Every write method calls SaveChanges itself.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.CloudLink;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <inheritdoc cref="ICloudLinkDatabaseService" />
public class CloudLinkDatabaseService : ICloudLinkDatabaseService
{
    /// <summary>
    /// Builds the agent and its first certificate set as one object graph, so a single SaveChanges
    /// inserts both. The set starts active, with a fresh GUID string as its encryption id and the
    /// agent certificates left empty until ConfigureAgentActiveCertificatesAsync fills them.
    /// </summary>
    public async Task<CloudLinkAgent> CreateCloudLinkApiClientAsync(ApplicationDbContext context, string claName, ApiClient apiClient, string clientSigningCertBase64, string clientEncryptionCertBase64, DateTimeOffset earliestCertExpiryUtc)
    {
        var cla = new CloudLinkAgent
        {
            Name = claName, ApiClientId = apiClient.Id, ApiClient = apiClient
        };

        var certSet = new CloudLinkAgentCertificate
        {
            EncryptionId = Guid.NewGuid().ToString(),
            ClientEncryptionCert = clientEncryptionCertBase64,
            ClientSigningCert = clientSigningCertBase64,
            IsActive = true,
            EarliestExpiryUtc = earliestCertExpiryUtc
        };
        // Attaching the set through the navigation lets EF fill in the agent foreign key when both
        // rows are inserted.
        cla.Certificates = new List<CloudLinkAgentCertificate> { certSet };

        context.CloudLinkAgents.Add(cla);
        await context.SaveChangesAsync().ConfigureAwait(false);

        return cla;
    }

    /// <summary>
    /// Passes null as the filter argument, so every agent is paged and sorted by the query options,
    /// and ApiClient is loaded with each item.
    /// </summary>
    public async Task<PaginatedItems<CloudLinkAgent>> GetCloudLinkAgentsAsync(ApplicationDbContext context, ItemsPaginateOpt query)
    {
        return await context.CloudLinkAgents
            .Include(e => e.ApiClient)
            .PaginateAsync(query.Skip, query.Take, null, query.SortProperty, query.SortAsc, query.IsChildRequired, query.ChildPostFix)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The lookup throws EntityNotFoundException for an unknown id before anything is removed.
    /// </summary>
    public async Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id)
    {
        var cla = await GetCloudLinkAgentByIdAsync(context, id).ConfigureAwait(false);

        var apiClientId = cla.ApiClientId;
        // Permission rows keyed to the agent's API client are removed with it, so none are left
        // referring to the deleted client.
        var apiClientPermissions = await context.ApiClientPermissions
            .Where(x => x.ApiClientId == apiClientId)
            .ToListAsync()
            .ConfigureAwait(false);
        if (apiClientPermissions.Count > 0)
        {
            context.ApiClientPermissions.RemoveRange(apiClientPermissions);
        }

        // The null-forgiving operator relies on ApiClient having been loaded by the Include in
        // GetCloudLinkAgentByIdAsync.
        context.ApiClients.Remove(cla.ApiClient!);
        context.CloudLinkAgents.Remove(cla);

        // All removals are committed together in this one SaveChanges.
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns id-to-name maps of the CA templates and LDAP configurations that reference the
    /// agent. An unknown id yields two empty maps rather than an exception.
    /// </summary>
    public async Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id)
    {
        // Get directly related CA templates
        var directlyRelatedCaTemplatesDict = await context.CertificateAuthorityTemplates
            .Where(x => x.CloudLinkAgentId.HasValue && x.CloudLinkAgentId == id)
            .ToDictionaryAsync(x => x.Id, x => x.Name);

        // Get directly related LdapConnectionConfigurations
        var directlyRelatedLdapConfigsDict = await context.LdapConnectionConfigurations
            .Where(x => x.CloudLinkAgentId.HasValue && x.CloudLinkAgentId == id)
            .ToDictionaryAsync(x => x.Id, x => x.Name);

        return new CloudLinkAgentDependencyView
        {
            CertificateAuthorityTemplates = directlyRelatedCaTemplatesDict,
            LdapConfigurations = directlyRelatedLdapConfigsDict
        };
    }

    /// <summary>
    /// ApiClient is included so that callers such as SetCloudLinkAgentApiCredentialsAsync and
    /// DeleteCloudLinkAgentAsync can use it directly.
    /// </summary>
    public async Task<CloudLinkAgent> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id)
    {
        var agent = await context.CloudLinkAgents
            .Include(e => e.ApiClient)
            .FirstOrDefaultAsync(x => x.Id == id)
            .ConfigureAwait(false);

        if (agent == null)
        {
            throw new EntityNotFoundException(ErrorCode.InternalCloudLinkAgentNotFound, id);
        }

        return agent;
    }

    /// <summary>
    /// Unlike the other lookups, this yields null when no agent's client has the given client id.
    /// </summary>
    public async Task<CloudLinkAgent> GetCloudLinkAgentByClientIdAsync(ApplicationDbContext context, string clientId)
    {
        return await context.CloudLinkAgents
            .Include(e => e.ApiClient)
            .FirstOrDefaultAsync(x => x.ApiClient.ClientId == clientId).ConfigureAwait(false);
    }


    /// <summary>
    /// ClaId is assigned only by ConfigureAgentActiveCertificatesAsync, so agents that are not yet
    /// paired cannot be found here.
    /// </summary>
    public CloudLinkAgent GetCloudLinkAgentByClaId(ApplicationDbContext context, string claId)
    {
        var agent = context.CloudLinkAgents.Include(e => e.ApiClient).FirstOrDefault(x => x.ClaId == claId);

        if (agent == null)
        {
            throw new EntityNotFoundException(ErrorCode.InternalCloudLinkAgentNotFound, claId);
        }

        return agent;
    }

    /// <summary>
    /// Only names are projected. A matching name that is null or empty counts as not in use, so
    /// passing "" returns false.
    /// </summary>
    public async Task<bool> IsCloudLinkAgentNameInUseAsync(ApplicationDbContext context, string name)
    {
        return !string.IsNullOrEmpty(await context.CloudLinkAgents
            .Select(x => x.Name)
            .FirstOrDefaultAsync(x => x == name)
            .ConfigureAwait(false));
    }

    /// <summary>
    /// Overwrites the credentials on the tracked ApiClient and stores the secret exactly as it is
    /// passed in.
    /// </summary>
    public async Task<CloudLinkAgent> SetCloudLinkAgentApiCredentialsAsync(ApplicationDbContext context, int id, string clientId, string encryptedClientSecret)
    {
        var cla = await GetCloudLinkAgentByIdAsync(context, id).ConfigureAwait(false);

        cla.ApiClient.ClientId = clientId;
        cla.ApiClient.ClientSecret = encryptedClientSecret;

        await context.SaveChangesAsync().ConfigureAwait(false);

        return cla;
    }

    /// <summary>
    /// New active sets added through CreateNewAgentCertificateSetAsync deactivate the earlier ones,
    /// so normally only one row matches.
    /// </summary>
    public CloudLinkAgentCertificate? GetActiveCertificateSet(ApplicationDbContext context, int id)
    {
        return context.CloudLinkAgentCertificates.FirstOrDefault(x => x.CloudLinkAgentId == id && x.IsActive);
    }

    public async Task ConfigureAgentActiveCertificatesAsync(ApplicationDbContext context, CloudLinkAgent cla, string newClaId,
        string encryptedAgentSign, string encryptedAgentEncryption, DateTimeOffset earliestCertExpiryUtc)
    {
        var certSet = GetActiveCertificateSet(context, cla.Id);
        if (certSet == null)
        {
            throw new InvalidOperationException($"CLA {cla.Id} has no active certificate set");
        }

        cla.ClaId = newClaId;
        certSet.AgentSigningCert = encryptedAgentSign;
        certSet.AgentEncryptionCert = encryptedAgentEncryption;
        // Keeps the earlier of the two expiries. For example, a stored expiry 30 days out with a
        // new one 90 days out stays at 30 days, while a new one 10 days out replaces it.
        certSet.EarliestExpiryUtc = certSet.EarliestExpiryUtc < earliestCertExpiryUtc ? certSet.EarliestExpiryUtc : earliestCertExpiryUtc;

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// An inactive set is only added. An active one first deactivates the agent's current active
    /// sets, and the change is committed in the same SaveChanges as the insert.
    /// </summary>
    public async Task CreateNewAgentCertificateSetAsync(ApplicationDbContext context, CloudLinkAgentCertificate newSet)
    {
        // Deactivate existing active certificate sets for new one
        if (newSet.IsActive)
        {
            var activeSets = await context.CloudLinkAgentCertificates.Where(x => x.IsActive && x.CloudLinkAgentId == newSet.CloudLinkAgentId).ToListAsync().ConfigureAwait(false);
            activeSets.ForEach(x => x.IsActive = false);
        }

        context.CloudLinkAgentCertificates.Add(newSet);
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<IList<CloudLinkAgent>> GetCloudLinkAgentsNeedCertRenewAsync(ApplicationDbContext context, int daysBeforeExpiry)
    {
        // With daysBeforeExpiry set to 14, a set expiring in 10 days is returned and one expiring
        // in 20 days is not. Sets that have already expired are also returned.
        var compareDate = DateTimeOffset.UtcNow.AddDays(daysBeforeExpiry);

        return await context.CloudLinkAgentCertificates
            .Include(x => x.CloudLinkAgent)
            .Where(x => x.IsActive
                        && x.CloudLinkAgent.ClaId != null // CLA String Id means it is paired and active
                        && x.EarliestExpiryUtc <= compareDate)
            .Select(x => x.CloudLinkAgent)
            .ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns inactive sets whose agent certificates were both filled in, with the agent loaded on
    /// each set.
    /// </summary>
    public async Task<IList<CloudLinkAgentCertificate>> GetCertificateSetsToDeleteAsync(ApplicationDbContext context)
    {
        return await context.CloudLinkAgentCertificates
            .Include(x => x.CloudLinkAgent)
            .Where(x => !x.IsActive
                        && x.AgentSigningCert != null // Has been configured and never been deleted
                        && x.AgentEncryptionCert != null)
            .ToListAsync().ConfigureAwait(false);
    }
}

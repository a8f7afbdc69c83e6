/*
 * Stores and queries cloud link agents, their API clients and their certificate sets through an EF
 * Core context that each method takes from its caller. Creating an agent also stores its first
 * certificate set, which starts active. ConfigureAgentActiveCertificatesAsync later sets the agent
 * identifier and the agent-side certificates on that active set. CreateNewAgentCertificateSetAsync
 * adds a further set and, when the new set is active, deactivates the earlier ones. Lookups by
 * numeric id or agent identifier throw when nothing matches, while the client-id lookup returns
 * null.
 */
using Dratavo.Connect.Common;
namespace Dratavo.Connect.ManagementServer.Services.Database;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

public class CloudLinkDatabaseService : ICloudLinkDatabaseService
{
    /// <summary>
    /// Builds the agent and its certificate set as one object graph, so a single SaveChangesAsync
    /// inserts both. The set gets a fresh GUID string as its encryption id and holds only the
    /// client certificates; its agent certificates stay unset until
    /// ConfigureAgentActiveCertificatesAsync runs.
    /// </summary>
    public async Task<CloudLinkAgent> CreateCloudLinkApiClientAsync(
        ApplicationDbContext context, 
        string claName, 
        ApiClient apiClient, 
        string clientSigningCertBase64,
        string clientEncryptionCertBase64,
        DateTimeOffset earliestCertExpiryUtc)
    {
        var cloudLinkAgent = new CloudLinkAgent()
        {
            Name = claName,
            ApiClientId = apiClient.Id,
            ApiClient = apiClient,
        };

        var cloudLinkAgentCertificate = new CloudLinkAgentCertificate()
        {
            EncryptionId = Guid.NewGuid().ToString(),
            ClientEncryptionCert = clientEncryptionCertBase64,
            ClientSigningCert = clientSigningCertBase64,
            IsActive = true,
            EarliestExpiryUtc = earliestCertExpiryUtc,
        };

        // Attaching the set through the navigation collection lets EF Core fill in its foreign key
        // to the new agent when it saves.
        cloudLinkAgent.Certificates = [cloudLinkAgentCertificate];

        context.CloudLinkAgents.Add(cloudLinkAgent);
        await context.SaveChangesAsync().ConfigureAwait(false);

        return cloudLinkAgent;
    }

    public async Task<PaginatedItems<CloudLinkAgent>?> GetCloudLinkAgentsAsync(ApplicationDbContext context, ItemsPaginateOpt query)
    {
        // Includes ApiClient so that each agent on the returned page carries its client.
        return await context.CloudLinkAgents.Include(e => e.ApiClient)
            .PaginateAsync(query.Skip, query.Take, null, query.SortProperty, query.SortAsc,
                query.IsChildRequired, query.ChildPostFix).ConfigureAwait(false);
    }

    public async Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id)
    {
        // Throws before anything is removed if the id is unknown. The agent, its API client and
        // that client's permissions then go in one SaveChangesAsync.
        var cla = await GetCloudLinkAgentByIdAsync(context, id).ConfigureAwait(false);
        var apiClientId = cla.ApiClientId;

        var apiClientPermissions = await context.ApiClientPermissions
            .Where(x => x.ApiClientId == apiClientId).ToListAsync().ConfigureAwait(false);

        if (apiClientPermissions.Count > 0)
        {
            context.ApiClientPermissions.RemoveRange(apiClientPermissions);
        }

        context.ApiClients.Remove(cla.ApiClient);
        context.CloudLinkAgents.Remove(cla);

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id)
    {
        // Returns id-to-name maps of the CA templates and LDAP configurations that reference the
        // agent; empty maps mean that nothing references it.
        var dependentCaTemplates = await context.CertificateAuthorityTemplates
            .Where(x => x.CloudLinkAgentId.HasValue && x.CloudLinkAgentId == id)
            .ToDictionaryAsync(x => x.Id, x => x.Name);

        var dependentLdapConfigurations = await context.LdapConnectionConfigurations
            .Where(x => x.CloudLinkAgentId.HasValue && x.CloudLinkAgentId == id)
            .ToDictionaryAsync(x => x.Id, x => x.Name);

        return new CloudLinkAgentDependencyView
        {
            CertificateAuthorityTemplates = dependentCaTemplates,
            LdapConfigurations = dependentLdapConfigurations
        };
    }

    public async Task<CloudLinkAgent> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id)
    {
        // Includes ApiClient, because DeleteCloudLinkAgentAsync and
        // SetCloudLinkAgentApiCredentialsAsync work on cla.ApiClient directly.
        var cloudLinkAgent = await context.CloudLinkAgents.Include(e => e.ApiClient)
            .FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);

        if (cloudLinkAgent == null)
            throw new EntityNotFoundException(ErrorCode.NotFoundCloudLinkAgent,
                    id);

        return cloudLinkAgent;
    }

    public async Task<CloudLinkAgent?> GetCloudLinkAgentByClientIdAsync(ApplicationDbContext context, string clientId)
    {
        return await context.CloudLinkAgents.Include(e => e.ApiClient)
            .FirstOrDefaultAsync(x => x.ApiClient.ClientId == clientId).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs synchronously. An agent whose ClaId is still null cannot match a non-null claId.
    /// </summary>
    public CloudLinkAgent GetCloudLinkAgentByClaId(ApplicationDbContext context, string claId)
    {
        var cloudLinkAgent = context.CloudLinkAgents.Include(e => e.ApiClient)
            .FirstOrDefault(x => x.ClaId == claId);

        if (cloudLinkAgent == null)
            throw new EntityNotFoundException(ErrorCode.NotFoundCloudLinkAgent,
                claId);

        return cloudLinkAgent;
    }

    public async Task<bool> IsCloudLinkAgentNameInUseAsync(ApplicationDbContext context, string name)
    {
        // Loads only the name column. An empty name argument always yields false, because a match
        // of "" counts as not in use.
        var isNameUsed = await context.CloudLinkAgents.Select(x => x.Name).FirstOrDefaultAsync(x => x == name).ConfigureAwait(false);
        return !string.IsNullOrEmpty(isNameUsed);
    }

    public async Task<CloudLinkAgent> SetCloudLinkAgentApiCredentialsAsync(
            ApplicationDbContext context,
            int id,
            string clientId,
            string encryptedClientSecret)
    {
        var cla = await GetCloudLinkAgentByIdAsync(context, id).ConfigureAwait(false);
        // Changes the tracked ApiClient in place. The secret is stored exactly as passed in,
        // already encrypted by the caller.
        cla.ApiClient.ClientId = clientId;
        cla.ApiClient.ClientSecret = encryptedClientSecret;
        await context.SaveChangesAsync().ConfigureAwait(false);

        return cla;
    }

    public CloudLinkAgentCertificate? GetActiveCertificateSet(
        ApplicationDbContext context,
        int id)
    {
        // Returns null when the agent has no active set. If more than one set were active,
        // whichever row the database returns first would be used.
        return context.CloudLinkAgentCertificates
            .FirstOrDefault(x => x.CloudLinkAgentId == id && x.IsActive == true);
    }

    public async Task ConfigureAgentActiveCertificatesAsync(
        ApplicationDbContext context,
        CloudLinkAgent cla,
        string newClaId,
        string encryptedAgentSign,
        string encryptedAgentEncryption,
        DateTimeOffset earliestCertExpiryUtc)
    {
        var activeCertSet = GetActiveCertificateSet(
            context,
            cla.Id);

        // Throws InvalidOperationException rather than EntityNotFoundException, so the caller sees
        // a different error type here than for an unknown agent.
        if (activeCertSet == null)
            throw new InvalidOperationException($"CLA {cla.Id} has no active certificate set");

        cla.ClaId = newClaId;
        activeCertSet.AgentSigningCert = encryptedAgentSign;
        activeCertSet.AgentEncryptionCert = encryptedAgentEncryption;
        // Keeps the earlier of the stored expiry and the new one, so this step never moves the
        // expiry later. For example, if the stored expiry is 20 days away and the new one is 30
        // days away, the 20-day value stays; if the new one is 10 days away, it replaces the
        // stored value.
        activeCertSet.EarliestExpiryUtc = activeCertSet.EarliestExpiryUtc < earliestCertExpiryUtc
            ? activeCertSet.EarliestExpiryUtc
            : earliestCertExpiryUtc;

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task CreateNewAgentCertificateSetAsync(
        ApplicationDbContext context,
        CloudLinkAgentCertificate newSet)
    {
        // The deactivations and the insert share one SaveChangesAsync, so adding an active set
        // never stores two active sets for the agent. Adding an inactive set leaves the existing
        // sets unchanged.
        if (newSet.IsActive)
        {
            // deactivate all existing active certificates
            (await context.CloudLinkAgentCertificates
                .Where(x => x.IsActive && x.CloudLinkAgentId == newSet.CloudLinkAgentId)
                .ToListAsync().ConfigureAwait(false))
                .ForEach(x => x.IsActive = false);
        }

        context.CloudLinkAgentCertificates.Add(newSet);
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<IList<CloudLinkAgent>> GetCloudLinkAgentsNeedCertRenewAsync(
        ApplicationDbContext context,
        int daysBeforeExpiry)
    {
        // With daysBeforeExpiry set to 30, the query selects active sets that expire within the
        // next 30 days or have already expired. Agents whose ClaId is null are skipped, and an
        // agent appears once for each matching active set.
        var compareDate = DateTimeOffset.UtcNow.AddDays(daysBeforeExpiry);
        return await context.CloudLinkAgentCertificates
            .Include(x => x.CloudLinkAgent)
            .Where(x => x.IsActive
            && x.CloudLinkAgent.ClaId != null
            && x.EarliestExpiryUtc <= compareDate)
            .Select(x => x.CloudLinkAgent).ToListAsync().ConfigureAwait(false);
    }

    public async Task<IList<CloudLinkAgentCertificate>> GetCertificateSetsToDeleteAsync(
        ApplicationDbContext context)
    {
        // Selects inactive sets that still hold both agent certificates and includes each set's
        // agent. A set missing either certificate is not returned.
        return await context.CloudLinkAgentCertificates
            .Include(x => x.CloudLinkAgent)
            .Where(x => !x.IsActive
            && x.AgentSigningCert != null
            && x.AgentEncryptionCert != null)
            .ToListAsync().ConfigureAwait(false);
    }
}

/*
 * Serves the display names of a user's groups, read through the Graph connection of the enabled
 * SAML identity provider and kept in a response cache keyed by provider id and user id.
 * InitializeAsync must run before GetUserGroupsByUserIdAsync, which otherwise throws. A stored
 * provider id marks the instance as initialized. Update events from the SAML service call Reset,
 * which clears that id so the next InitializeAsync reads the settings again. Events from the
 * settings service change the cache lifetime.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Services.Communication;

public partial class GraphProvider : IGraphProvider
{
    /// <summary>
    /// The semaphore is static, so initialization is serialized across every GraphProvider instance
    /// in the process, not just this one.
    /// </summary>
    private static readonly SemaphoreSlim InitializationSemaphore = new(1, 1);

    private readonly ISAMLService samlService;
    private readonly ISettingsService settingsService;

    private GraphConnection graph;
    private ResponseCache<List<string>> userGroupsResponseCache;
    /// <summary>
    /// This field doubles as the initialized flag and as the cache key prefix, so cached entries
    /// from one provider are never returned for another.
    /// </summary>
    private int? samlIdentityProviderId;

    public bool IsGraphApiEnabled { get; private set; }

    /// <summary>InitializeAsync has read the settings since the last Reset.</summary>
    private bool IsInitialized => this.samlIdentityProviderId.HasValue;

    public GraphProvider(ISAMLService samlService, ISettingsService settingsService)
    {
        this.samlService = samlService;
        this.samlService.OnSamlIdentityProviderUpdated += this.ConditionalReset;

        this.settingsService = settingsService;
        // This handler can create the cache before InitializeAsync has ever run, because
        // SetResponseCacheLifeTime builds the cache when it is missing.
        this.settingsService.OnExternalPermissionCacheLifetimeUpdated +=
            (_, value) => this.SetResponseCacheLifeTime(value);
    }

    public async Task InitializeAsync(ApplicationDbContext context)
    {
        if (this.IsInitialized)
        {
            return;
        }

        await InitializationSemaphore.WaitAsync();

        try
        {
            // This is checked again after the lock is taken because another caller may have
            // finished initialization while this one was waiting.
            if (this.IsInitialized)
            {
                return;
            }

            var samlIdentityProvider = await this.samlService.GetEnabledSamlSettingsAsync(context, true);

            // The id is set before the enabled check, so a provider with the Graph API turned off
            // still counts as initialized and its settings are not read again on every call.
            this.samlIdentityProviderId = samlIdentityProvider.Id;
            this.IsGraphApiEnabled = samlIdentityProvider.IsGraphApiEnabled;

            // If IsGraphApiEnabled is false, no need to initialize Graph Api
            if (!this.IsGraphApiEnabled)
            {
                return;
            }

            this.graph = new GraphConnection(
                samlIdentityProvider.GraphTenantId,
                samlIdentityProvider.GraphClientId,
                samlIdentityProvider.GraphClientSecret.Secret);

            var externalPermissionCacheLifetimeConfig = this.settingsService.GetExternalPermissionCacheLifetimeConfig(context);
            this.SetResponseCacheLifeTime(externalPermissionCacheLifetimeConfig.ExternalPermissionCacheLifetimeMinutes);
        }
        finally
        {
            InitializationSemaphore.Release();
        }
    }

    private void ConditionalReset(object sender, (int SamlIdentityProviderId, bool IsAzureSAMLEnabled) settingsUpdate)
    {
        var (settingsUpdateSamlIdentityProviderId, isAzureSAMLEnabled) = settingsUpdate;

        // For example, with provider 3 loaded, an update (5, false) changes nothing, while (3,
        // false) or (5, true) resets. If nothing is loaded yet, the id is null and only the flag
        // can trigger a reset.
        if (settingsUpdateSamlIdentityProviderId == this.samlIdentityProviderId || isAzureSAMLEnabled)
        {
            this.Reset();
        }
    }

    /// <summary>
    /// The response cache is kept here. Its entries are keyed by provider id, so a newly loaded
    /// provider does not see the old provider's entries.
    /// </summary>
    public void Reset()
    {
        this.graph = null;
        this.samlIdentityProviderId = null;
        this.IsGraphApiEnabled = false;
    }

    public async Task<List<string>> GetUserGroupsByUserIdAsync(string userId)
    {
        if (!this.IsInitialized)
        {
            throw new NotSupportedException("Graph Provider called without initialization.");
        }

        var userGroupsCacheFind = this.userGroupsResponseCache.GetItem(this.samlIdentityProviderId.Value, userId);

        // An empty cached list counts as a miss, so users with no groups cause a Graph call on
        // every request.
        if (userGroupsCacheFind != null && userGroupsCacheFind.Count != 0)
        {
            return userGroupsCacheFind;
        }

        var userGroups = (await this.graph.GetUserGroupsByUserIdAsync(userId)).Select(x => x.DisplayName).ToList();

        this.userGroupsResponseCache.SetItem(this.samlIdentityProviderId.Value, userId, userGroups);

        return userGroups;
    }

    private void SetResponseCacheLifeTime(int durationMinutes)
    {
        var responseLifetime = TimeSpan.FromMinutes(durationMinutes);

        // Updating the existing cache changes only its expiration and keeps its entries. For
        // example, a value of 15 gives a lifetime of 00:15:00.
        if (this.userGroupsResponseCache != null)
        {
            this.userGroupsResponseCache.UpdateExpiration(responseLifetime);
        }
        else
        {
            this.userGroupsResponseCache = new ResponseCache<List<string>>(responseLifetime);
        }
    }
}

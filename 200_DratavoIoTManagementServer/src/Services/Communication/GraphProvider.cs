/*
 * Resolves a user's group display names through a Graph connection built from the enabled SAML
 * identity provider, and caches them by provider id and user id. InitializeAsync must run before
 * GetUserGroupsByUserIdAsync, which throws otherwise. SAML provider update events clear the
 * connection and provider id through Reset. Settings events change the cache expiration without
 * replacing the cache.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Settings;

namespace Dratavo.IoT.ManagementServer.Services.Communication;

public partial class GraphProvider : IGraphProvider
{
    private readonly ISAMLService samlService;
    private readonly ISettingsService settingsService;

    private GraphConnection graph;
    private ResponseCache<List<string>> userGroupsResponseCache;
    private int? samlIdentityProviderId;
    /// <summary>
    /// Static, so only one initialization runs at a time across every instance of the class.
    /// </summary>
    private static readonly SemaphoreSlim InitializationSemaphore = new(1,1);

    public bool IsGraphApiEnabled { get; private set; }

    public GraphProvider(ISAMLService samlService,ISettingsService settingsService)
    {
        this.samlService = samlService;
        this.samlService.OnSamlIdentityProviderUpdated += ConditionalReset;
        this.settingsService = settingsService;
        this.settingsService.OnExternalPermissionCacheLifetimeUpdated += (_, value) => SetResponseCacheLifeTime(value);
    }

    public async Task InitializeAsync(ApplicationDbContext context)
    {
        if (IsInitialized)
            return;

        await InitializationSemaphore.WaitAsync();

        try
        {
            // Checked again after the wait, because another caller may have finished initializing
            // while this one was blocked.
            if (IsInitialized)
                return;

            var provider = await samlService.GetEnabledSamlSettingsAsync(context, true);

            samlIdentityProviderId = provider.Id;
            IsGraphApiEnabled = provider.IsGraphApiEnabled;

            // When Graph is disabled, the provider id and flag are still stored, but no connection
            // is built and no cache lifetime is set.
            if (!IsGraphApiEnabled)
                return;

            graph = new GraphConnection(provider.GraphTenantId, provider.GraphClientId, provider.GraphClientSecret.Secret);

            var externalPermissionCacheViewModel = settingsService.GetExternalPermissionCacheLifetimeConfig(context);

            SetResponseCacheLifeTime(externalPermissionCacheViewModel.ExternalPermissionCacheLifetimeMinutes);
        }
        finally
        {
            InitializationSemaphore.Release();
        }
    }

    private void ConditionalReset(object sender, (int id, bool graphApiUpdated) settingsUpdate)
    {
        // Resets when the updated provider is the one in use, or when Graph settings changed on
        // any provider.
        if (settingsUpdate.id == samlIdentityProviderId || settingsUpdate.graphApiUpdated)
            Reset();
    }

    public void Reset()
    {
        graph = null;
        IsGraphApiEnabled = false;
        samlIdentityProviderId = null;
    }

    public async Task<List<string>> GetUserGroupsByUserIdAsync(string userId)
    {
        if (!IsInitialized)
            throw new NotSupportedException("Graph Provider called without initialization.");

        var cachedGroupIds = userGroupsResponseCache.GetItem(samlIdentityProviderId!.Value, userId, null);

        // An empty cached list counts as a miss, so a user with no groups queries Graph on every
        // call.
        if (cachedGroupIds is { Count: > 0 })
            return cachedGroupIds;
        
        var result = (await graph.GetUserGroupsByUserIdAsync(userId)).Select(x => x.DisplayName).ToList();
        
        userGroupsResponseCache.SetItem(samlIdentityProviderId.Value, userId, result);

        return result;
    }

    private void SetResponseCacheLifeTime(int durationMinutes)
    {
        var timeSpan = TimeSpan.FromMinutes(durationMinutes);

        // An existing cache keeps its entries and only gets the new expiration; for example, 30
        // minutes becomes a 0.5-hour TimeSpan.
        if (userGroupsResponseCache != null)
            userGroupsResponseCache.UpdateExpiration(timeSpan);
        else
            userGroupsResponseCache = new ResponseCache<List<string>>(timeSpan);
    }
}

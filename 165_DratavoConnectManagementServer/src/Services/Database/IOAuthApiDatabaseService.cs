/*
 * Declares storage for the OAuth API. It finds API clients by client id, keeps refresh tokens
 * under a token handle, manages external API clients and reads or sets a login timeout for each
 * client name. Each call uses the caller's ApplicationDbContext. The external-client and
 * bulk-delete methods return Tasks, while single-token lookups and storing are synchronous.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IOAuthApiDatabaseService
{
    /// <summary>
    /// includeDisabled defaults to false, so a caller must pass true explicitly to widen the
    /// lookup.
    /// </summary>
    ApiClient GetClientByClientId(ApplicationDbContext context, string clientId, bool includeDisabled = false);
    bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle, string refreshToken);
    ApiRefreshToken GetRefreshToken(ApplicationDbContext context, string tokenHandle);
    /// <summary>
    /// Refresh tokens can be removed for one user, for a set of users, or for one API client id.
    /// Each form returns an int.
    /// </summary>
    int DeleteRefreshTokens(ApplicationDbContext context, int userId);
    Task<int> DeleteRefreshTokensAsync(ApplicationDbContext context, IEnumerable<int> userIds);
    Task<int> DeleteRefreshTokensByApiClientIdAsync(ApplicationDbContext context, int apiClientId);

    Task<ApiClient> AddExternalApiClientAsync(ApplicationDbContext context, ApiClientView apiClientView, bool isEditable);
    Task<ApiClient> DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId);
    Task<(ApiClient apiClient, ApiClient oldValue)> UpdateExternalApiClientAsync(ApplicationDbContext context, int apiClientId, ApiClientView apiClientView);
    Task<(ApiClient apiClient, ApiClient oldValue)> UpdateExternalApiClientDescriptionAsync(ApplicationDbContext context, int apiClientId, string description);
    PaginatedItems<ApiClient> GetExternalApiClients(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);
    Task<ApiClient> EnableDisableExternalApiClientAsync(ApplicationDbContext context, int apiClientId, bool isEnabled);

    /// <summary>
    /// Returns the new timeout paired with the previous one. The client is chosen by name here, not
    /// by its numeric id.
    /// </summary>
    Task<(int timeout, int oldValue)> SetApiClientLoginTimeoutAsync(ApplicationDbContext context, string apiClientName, int timeoutInMin);
    Task<int> GetApiClientLoginTimeoutAsync(ApplicationDbContext context, string apiClientName);
}

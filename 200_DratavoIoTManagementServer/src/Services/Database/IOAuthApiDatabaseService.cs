using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// API clients for external applications, and the refresh tokens they hold. Reads are
    /// synchronous and most writes are async. Update methods return the client before and after the
    /// change as a tuple. A client's login timeout is set and read by client name, not by id, and
    /// setting it also returns a lower and an upper threshold.
    /// </summary>
    public interface IOAuthApiDatabaseService
    {
        /// <summary>
        /// Returns client info for a given client_id or null if invalid client id was provided.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="clientId">Internal client id of an app</param>
        /// <param name="includeDisabled">include disabled API clients</param>
        ApiClient GetClientByClientId(ApplicationDbContext context, string clientId, bool includeDisabled = false);

        /// <summary>
        /// Stores a refresh token.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="userId">User id.</param>
        /// <param name="clientId">Internal client id of an app</param>
        /// <param name="tokenHandle">API chosen token handle (a cookie key).</param>
        /// <param name="refreshToken">Refresh token value.</param>
        bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle, string refreshToken);

        /// <summary>
        /// Gets a stored refresh token for the passed in token handle.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="tokenHandle">API chosen token handle (a cookie key).</param>
        ApiRefreshToken GetRefreshToken(ApplicationDbContext context, string tokenHandle);

        /// <summary>
        /// Deletes refresh tokens for a user.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="userId">User id.</param>
        int DeleteRefreshTokens(ApplicationDbContext context, int userId);

        /// <summary>
        /// Deletes refresh tokens for API client.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientId">API client id.</param>
        Task<int> DeleteRefreshTokensByApiClientIdAsync(ApplicationDbContext context, int apiClientId);


        /// <summary>
        /// Adds new API client used by an external application
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientView">new API client</param>
        /// <param name="isEditable">boolean value for disallowing editing on System created clients.</param>
        Task<ApiClient> AddExternalApiClientAsync(ApplicationDbContext context, ApiClientView apiClientView, bool isEditable);

        /// <summary>
        /// Deletes an API client used by an external application
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientId">API client id</param>
        Task<ApiClient> DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId);

        /// <summary>
        /// Updates API client used by an external application
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientId">API client id</param>
        /// <param name="apiClientView">UI model for the API client configuration</param>
        Task<(ApiClient oldApiClient, ApiClient apiClient)> UpdateExternalApiClientAsync(ApplicationDbContext context, int apiClientId, ApiClientView apiClientView);

        /// <summary>
        /// Updates API client description used by an external application
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientId">API client id</param>
        /// <param name="description">Description of the API client</param>
        Task<(ApiClient oldApiClient, ApiClient apiClient)> UpdateExternalApiClientDescriptionAsync(ApplicationDbContext context, int apiClientId, string description);

        /// <summary>
        /// Gets all API clients
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="sortProperty">Sort property</param>
        /// <param name="sortAsc">Is order to sort is ascending</param>
        /// <param name="skip">Number of items that should be skipped</param>
        /// <param name="take">Number of items that should be taken</param>
        PaginatedItems<ApiClient> GetExternalApiClients(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Enables or disables an API client used by an external application
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="apiClientId">API client id</param>
        /// <param name="isEnabled">is enabled</param>
        Task<ApiClient> EnableDisableExternalApiClientAsync(ApplicationDbContext context, int apiClientId, bool isEnabled);

        /// <summary>
        /// Sets API client login timeout
        /// </summary>
        Task<(int lowerThreshold, int upperThreshold)> SetApiClientLoginTimeoutAsync(ApplicationDbContext context, string apiClientName, int timeoutInMin);

        /// <summary>
        /// Gets API client login timeout
        /// </summary>
        Task<int> GetApiClientLoginTimeoutAsync(ApplicationDbContext context, string apiClientName);
    }
}

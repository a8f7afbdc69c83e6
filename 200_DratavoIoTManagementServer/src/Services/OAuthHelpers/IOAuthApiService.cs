using Microsoft.EntityFrameworkCore;
using Quartz.Util;
using Dratavo.IoT.ManagementServer.Common;
using Dratavo.IoT.ManagementServer.Common.Constants;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Services.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
namespace Dratavo.IoT.ManagementServer.Services.OAuthHelpers;
/// <summary>
/// Contract for API client credential checks, refresh token storage and lookup, and management of
/// external API clients. Every member takes the caller's ApplicationDbContext rather than holding
/// its own, so the caller owns the context's lifetime and any transaction around these calls.
/// Refresh tokens are keyed by their handle and grouped by user id, so DeleteRefreshTokens removes
/// every handle stored for that user at once. GetExternalApiClients pages with skip and take after
/// sorting by sortProperty, returning a PaginatedItems page rather than the full set. Enabling or
/// disabling a client is separate from editing it, so UpdateExternalApiClientAsync is not the path
/// for toggling availability.
/// </summary>
public interface IOAuthApiService
{
    /// <summary>
    ///     Checks if the API Client is valid.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="clientId">API Client's Id.</param>
    /// <param name="clientSecret">API Client's secret.</param>
    /// <returns>True, if the API Client is valid; otherwise false.</returns>
    bool CheckClient(ApplicationDbContext context, string clientId, string clientSecret);

    /// <summary>
    ///     Stores an API Client's refresh token, after it is generated and encrypted.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="userId">User's Id.</param>
    /// <param name="clientId">API Client's Id.</param>
    /// <param name="tokenHandle">Refresh Token's handle.</param>
    /// <param name="refreshToken">Refresh Token.</param>
    /// <returns>True, if the refresh token was stored; otherwise false.</returns>
    bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle, string refreshToken);

    /// <summary>
    ///     Returns a refresh token based on the specified criteria.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="tokenHandle">Refresh Token's handle.</param>
    /// <returns>The stored refresh token for the specified handle.</returns>
    ApiRefreshToken GetRefreshToken(ApplicationDbContext context, string tokenHandle);

    /// <summary>
    ///     Deletes all stored refresh tokens for an User.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="userId">User's ID.</param>
    void DeleteRefreshTokens(ApplicationDbContext context, int userId);

    /// <summary>
    ///     Checks if a refresh token for an User is valid and it was signed by the Server.
    /// </summary>
    /// <param name="refreshToken">Refresh Token to validate.</param>
    /// <param name="context">ApplicationDbContext object.</param>
    bool IsRefreshTokenValid(ApplicationDbContext context, ApiRefreshToken refreshToken);

    /// <summary>
    /// Adds a new external API client.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="apiClientView">The external API client view entity.</param>
    /// <param name="category">Category the API client belongs to.</param>
    /// <param name="isEditable">The value to indicate if API client is editable or not.</param>
    /// <returns>The added API client.</returns>
    Task<ApiClient> AddExternalApiClientAsync(ApplicationDbContext context, ApiClientView apiClientView, ApiClientCategory category, bool isEditable);

    /// <summary>
    /// Deletes an existing external API client.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="apiClientId">The id of the API client to be deleted.</param>
    Task DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId);

    /// <summary>
    /// Edits an existing external API client.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="apiClientId">The id of the API client to be updated.</param>
    /// <param name="apiClientView">The external API client view entity.</param>
    /// <returns>The updated API client.</returns>
    Task<ApiClient> UpdateExternalApiClientAsync(ApplicationDbContext context, int apiClientId, ApiClientView apiClientView);

    /// <summary>
    /// Returns externals API clients.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="sortProperty">The sort field name used for sorting the results.</param>
    /// <param name="sortAsc">The sort order for the results.</param>
    /// <param name="skip">The number of external API clients to be skipped in the output.</param>
    /// <param name="take">The number of external API clients to take (for paging).</param>
    /// <returns>All API Clients, if no parameters were specified; otherwise the API Clients that satisfy the specified condition.</returns>
    PaginatedItems<ApiClientView> GetExternalApiClients(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Enables or disables an existing external API client.
    /// </summary>
    /// <param name="context">ApplicationDbContext object.</param>
    /// <param name="apiClientId">The id of the API client to be updated.</param>
    /// <param name="isEnabled">The boolean value flag to represent if API client is enabled or not.</param>
    Task EnableDisableExternalApiClientAsync(ApplicationDbContext context, int apiClientId, bool isEnabled);
}

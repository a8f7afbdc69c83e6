/*
 * Provides Entity Framework Core data access for OAuth API clients and their refresh tokens. Every
 * method works on the ApplicationDbContext passed in by the caller, and each method that changes
 * data saves it itself. Refresh tokens are stored per user and client, and a per-user cap is
 * enforced by deleting the oldest tokens. Operations on external clients treat System-category
 * clients as not found, and most of them also reject clients that are not editable. Update methods
 * return a clone of the entity as it was before the change.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Microsoft.EntityFrameworkCore;

using Serilog;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// The constructor argument sets the cap on refresh tokens that StoreRefreshToken keeps for one
    /// user and client pair.
    /// </summary>
    public class OAuthApiDatabaseService(int maxRefreshTokensPerUser) : IOAuthApiDatabaseService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// This lock is static, so StoreRefreshToken calls are serialized across all instances and
        /// contexts in the process, not just within one instance.
        /// </summary>
        private static readonly object _syncRoot = new();

        /// <summary>
        /// If the cap is zero, the surplus after an insert equals the full count, so every token
        /// for the pair is removed, including the one just added.
        /// </summary>
        private int MaxRefreshTokensPerUser { get; set; } = maxRefreshTokensPerUser;

        public ApiClient? GetClientByClientId(
            ApplicationDbContext context,
            string clientId,
            bool includeDisabled = false)
        {
            // This loads every client row only so that each one can be logged at Debug level, and
            // it does so whatever the log level is. The lookup below is a separate query.
            var apiClients = context.ApiClients.ToList();
            Log.Debug("All clients:");
            foreach (var client in apiClients)
            {
                Log.Debug("ClientId: {ClientClientId}, Enabled: {ClientIsEnabled}", client.ClientId, client.IsEnabled);
            }
            // Only an exact ClientId match is returned. A disabled client is skipped unless
            // includeDisabled is set.
            return context.ApiClients
                .FirstOrDefault(c =>
                    c.ClientId == clientId &&
                    (includeDisabled || c.IsEnabled));
        }

        public bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle,
            string refreshToken)
        {
            //locking to avoid (odd) threading issue that otherwise arises during high load.
            lock (_syncRoot)
            {
                // There is no IsEnabled filter here, so a disabled client can still have tokens
                // stored.
                var apiClient = context.ApiClients.FirstOrDefault(x => x.ClientId == clientId);

                //enforce max refresh token limit per user:
                var refreshTokens = context.ApiRefreshTokens.OrderBy(x => x.CreationDate)
                    .Where(x => x.UserId == userId && x.ApiClient.ClientId == clientId);

                if (apiClient != null)
                {
                    context.ApiRefreshTokens.Add(new ApiRefreshToken
                    {
                        UserId = userId,
                        ApiClient = apiClient,
                        CreationDate = DateTimeOffset.UtcNow,
                        RefreshTokenHandle = tokenHandle,
                        RefreshToken = refreshToken
                    });
                    // The save has to happen before counting, so that the new token is included in
                    // the total the cap is checked against.
                    context.SaveChanges();

                    // Because the query is sorted by ascending CreationDate, Take removes the
                    // oldest tokens first. For example, with a cap of 5 and 7 tokens after the
                    // insert, 7 - 5 = 2, so the two oldest are deleted.
                    var numTokensToRemove = refreshTokens.Count() - MaxRefreshTokensPerUser;
                    if (numTokensToRemove > 0)
                    {
                        var tokensToRemove = refreshTokens.Take(numTokensToRemove);
                        context.ApiRefreshTokens.RemoveRange(tokensToRemove);
                        context.SaveChanges();

                        Log.Debug("added refresh token and removed {NumToRemove}", numTokensToRemove);
                    }
                    else
                    {
                        Log.Debug("added refresh token");
                    }

                    return true;
                }

                // An unknown ClientId adds nothing and returns false instead of throwing.
                Log.Warning("ClientId {ClientId} not found. Will not store refresh token.", clientId);
                return false;
            }
        }

        public ApiRefreshToken? GetRefreshToken(ApplicationDbContext context, string tokenHandle)
        {
            // If more than one token shares the handle, the first match is returned. If none
            // matches, the result is null.
            return context.ApiRefreshTokens.FirstOrDefault(x => x.RefreshTokenHandle == tokenHandle);
        }

        public int DeleteRefreshTokens(ApplicationDbContext context, int userId)
        {
            // This removes the user's tokens across all clients. The tokens are loaded into memory
            // first, so the count returned is the number of tracked entities removed.
            var tokens = context.ApiRefreshTokens.Where(x =>
                    x.UserId == userId)
                .ToList();

            var removedTokenCount = tokens.Count;
            context.ApiRefreshTokens.RemoveRange(tokens);
            context.SaveChanges();

            return removedTokenCount;
        }

        public async Task<int> DeleteRefreshTokensByApiClientIdAsync(ApplicationDbContext context, int apiClientId)
        {
            var tokens = context.ApiRefreshTokens.Where(
                x => x.ApiClient.Id == apiClientId);
            // The count runs as its own query. RemoveRange then enumerates the same query again to
            // load the entities it removes.
            var removedTokenCount = tokens.Count();

            context.ApiRefreshTokens.RemoveRange(tokens);
            await context.SaveChangesAsync().ConfigureAwait(false);
            return removedTokenCount;
        }

        public async Task<int> DeleteRefreshTokensAsync(ApplicationDbContext context, IEnumerable<int> userIds)
        {
            // ExecuteDeleteAsync deletes the rows directly in the database, without tracking
            // entities or calling SaveChanges, and returns the number of rows affected. An empty
            // userIds list deletes nothing.
            return await context.ApiRefreshTokens
                .Where(x => userIds.Contains(x.UserId))
                .ExecuteDeleteAsync();
        }

        public async Task<ApiClient> AddExternalApiClientAsync(
            ApplicationDbContext context,
            ApiClientView apiClientView,
            bool isEditable)
        {
            // No check for a duplicate ClientId is made here. Entity is read from the Add result
            // so that the key generated by the database is filled in after the save.
            var apiClient = context.ApiClients.Add(new ApiClient
            {
                Description = apiClientView.Description,
                IsEnabled = apiClientView.IsEnabled,
                ClientId = apiClientView.ClientId,
                ClientSecret = apiClientView.ClientSecret,
                IsEditable = isEditable,
                Category = apiClientView.Category
            }).Entity;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return apiClient;
        }

        public async Task<ApiClient> DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId)
        {
            // The System category is excluded in the query itself, so a System client gives the
            // same not-found error as a missing id.
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Id == apiClientId && c.Category != ApiClientCategory.System)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            // A client that exists but is not editable throws an argument error, which keeps it
            // apart from the not-found case.
            if (!apiClient.IsEditable)
            {
                throw new InvalidArgumentException(ErrorCode.ApiClientNotEditable, nameof(apiClientId));
            }

            apiClient = context.ApiClients.Remove(apiClient).Entity;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return apiClient;
        }

        public async Task<(ApiClient apiClient, ApiClient oldValue)> UpdateExternalApiClientAsync(
            ApplicationDbContext context,
            int apiClientId,
            ApiClientView apiClientView)
        {
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Id == apiClientId && c.Category != ApiClientCategory.System)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            if(!apiClient.IsEditable)
            {
                throw new InvalidArgumentException(ErrorCode.ApiClientNotEditable, nameof(apiClientId));
            }

            // The clone is taken before any field changes, so oldValue keeps the values that were
            // stored before.
            var oldValue = apiClient.Clone();
            apiClient.Description = apiClientView.Description;
            apiClient.ClientId = apiClientView.ClientId;
            // The secret from the view is copied as it is, with the null-forgiving operator.
            apiClient.ClientSecret = apiClientView.ClientSecret!;
            apiClient.IsEnabled = apiClientView.IsEnabled;
            // IsEditable and Category are forced to fixed values here, and the view's Category is
            // ignored.
            apiClient.IsEditable = true;
            apiClient.Category = ApiClientCategory.TrustedApplication;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return (apiClient, oldValue);
        }

        public async Task<(ApiClient apiClient, ApiClient oldValue)> UpdateExternalApiClientDescriptionAsync(
            ApplicationDbContext context,
            int apiClientId,
            string description)
        {
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Id == apiClientId && c.Category != ApiClientCategory.System)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            // Unlike the full update, this only changes the description and skips the IsEditable
            // check, so a non-editable external client can still be renamed.
            var oldValue = apiClient.Clone();
            apiClient.Description = description;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return (apiClient, oldValue);
        }

        public PaginatedItems<ApiClient> GetExternalApiClients(
            ApplicationDbContext context,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take)
        {
            // System clients are filtered out before Paginate applies the sort property,
            // direction, skip and take.
            return context.ApiClients
                .Where(c => c.Category != ApiClientCategory.System)
                .Paginate(skip, take, sortProperty: sortProperty, sortAsc: sortAsc);
        }

        public async Task<ApiClient> EnableDisableExternalApiClientAsync(
            ApplicationDbContext context,
            int apiClientId,
            bool isEnabled)
        {
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Id == apiClientId && c.Category != ApiClientCategory.System)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            if(!apiClient.IsEditable)
            {
                throw new InvalidArgumentException(ErrorCode.ApiClientNotEditable, nameof(apiClientId));
            }

            // Only the flag changes here. Tokens already issued to the client are left in place.
            apiClient.IsEnabled = isEnabled;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return apiClient;
        }

        public async Task<(int timeout, int oldValue)> SetApiClientLoginTimeoutAsync(
            ApplicationDbContext context,
            string apiClientName,
            int timeoutInMin)
        {
            // This lookup matches on Description instead of ClientId and does not exclude System
            // clients. SingleOrDefaultAsync throws if two clients share the same description.
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Description == apiClientName)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            var oldValue = apiClient.LoginTimeoutInMin;
            apiClient.LoginTimeoutInMin = timeoutInMin;

            await context.SaveChangesAsync();

            // The tuple returns the new timeout first and the previous timeout second.
            return (apiClient.LoginTimeoutInMin, oldValue);
        }

        public async Task<int> GetApiClientLoginTimeoutAsync(
            ApplicationDbContext context,
            string apiClientName)
        {
            // This uses the same Description-based lookup as the setter, so the same duplicate and
            // not-found rules apply.
            var apiClient = await context.ApiClients
                .SingleOrDefaultAsync(c => c.Description == apiClientName)
                .ConfigureAwait(false);

            if (apiClient == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundApiClient);
            }

            return apiClient.LoginTimeoutInMin;
        }
    }
}

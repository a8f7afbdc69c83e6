/*
 * Manages OAuth API clients and their refresh tokens through a database service. Client secrets
 * are encrypted before they are stored and decrypted when they are checked or listed. Secret
 * checks compare in fixed time. Refresh-token validity depends on the client's login timeout and,
 * for the client described as "Front End", on the auto-logout setting. Add and update validate the
 * client view, reject a client id used by another client, and write an audit entry after the
 * database call. Delete removes the client's refresh tokens before the client. Every public method
 * works on the caller's ApplicationDbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.OAuthHelpers
{
    public class OAuthApiService : IOAuthApiService
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType!);

        public OAuthApiService(IOAuthApiDatabaseService apiClientsDatabaseService,
            IEncryptionService encryptionService,
            ISettingsDatabaseService settingsDatabaseService,
            IAuditLoggingService auditLoggingService)
        {
            ApiClientsDatabaseService = apiClientsDatabaseService;
            EncryptionService = encryptionService;
            SettingsDatabaseService = settingsDatabaseService;
            AuditLoggingService = auditLoggingService;
        }

        private IOAuthApiDatabaseService ApiClientsDatabaseService { get; }
        public IEncryptionService EncryptionService { get; }
        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Returns false for an unknown client id. A known client with no stored secret passes
        /// whatever secret is supplied. Otherwise the supplied secret must equal the stored one
        /// after decryption.
        /// </summary>
        public bool CheckClient(ApplicationDbContext context, string clientId, string clientSecret)
        {
            var client = ApiClientsDatabaseService.GetClientByClientId(context, clientId, false);

            if (client != null)
            {
                if (!string.IsNullOrEmpty(client.ClientSecret))
                {
                    // If decryption fails, the stored value is compared as it is, so a secret kept
                    // in plain text still matches.
                    var decryptedClientSecret = EnsureSecretIsDecrypted(client.ClientSecret);
                    Log.Debug("Checking client secret");
                    return SecretsMatch(decryptedClientSecret, clientSecret);
                }

                Log.Debug("No client secret for {ClientId}, checking client id only", clientId);
                return true;
            }

            Log.Debug("Client {ClientId} not found", clientId);
            return false;
        }

        public bool StoreRefreshToken(ApplicationDbContext context, int userId, string clientId, string tokenHandle,
            string refreshToken)
        {
            return ApiClientsDatabaseService.StoreRefreshToken(context, userId, clientId, tokenHandle, refreshToken);
        }

        public ApiRefreshToken GetRefreshToken(ApplicationDbContext context, string tokenHandle)
        {
            return ApiClientsDatabaseService.GetRefreshToken(context, tokenHandle);
        }

        public void DeleteRefreshTokens(ApplicationDbContext context, int userId)
        {
            var numDeleted = ApiClientsDatabaseService.DeleteRefreshTokens(context, userId);
            Log.Debug("{NumDeleted} refresh tokens deleted for userId {UserId}", numDeleted, userId);
        }

        public async Task DeleteRefreshTokensAsync(ApplicationDbContext context, IEnumerable<int> userIds)
        {
            var numDeleted = await ApiClientsDatabaseService.DeleteRefreshTokensAsync(context, userIds);
            Log.Debug("{NumDeleted} refresh tokens deleted for following userIds {UserId}", numDeleted, string.Join(',', userIds));
        }

        /// <summary>
        /// Reads Description and LoginTimeoutInMin from refreshToken.ApiClient, so that navigation
        /// must be loaded and not null.
        /// </summary>
        public bool IsRefreshTokenValid(ApplicationDbContext context, ApiRefreshToken refreshToken)
        {
            var apiClient = refreshToken.ApiClient;
            // if FE client, first type check auto logout config
            if (apiClient.Description == "Front End")
            {
                // If this lookup yields null, the pattern below does not match and the timeout
                // check still applies.
                var autoLogoutConfig =
                    SettingsDatabaseService.FindSettingByName<AutoLogoutConfig>(context, nameof(AutoLogoutConfig));
                // if auto logoff is disabled, don't log user out due to refresh token timeout
                if (autoLogoutConfig is { Enabled: false })
                {
                    return true;
                }
            }

            // 0 means lifetime of refresh token granted - it never times out
            if (apiClient.LoginTimeoutInMin == 0)
            {
                return true;
            }

            // The comparison is inclusive. A token created at 10:00 UTC for a client with a
            // 30-minute timeout is valid up to and at 10:30, and invalid after.
            return refreshToken.CreationDate.AddMinutes(apiClient.LoginTimeoutInMin) >= DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Checks run in this order, each throwing InvalidArgumentException with its own error
        /// code. ClientId and ClientSecret must be non-blank and at most 100 characters.
        /// Description may be empty, but if present it may not exceed 100.
        /// </summary>
        private static void ValidateApiClientView(ApiClientView? apiClientView)
        {
            if (apiClientView == null)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidApiClientView, nameof(apiClientView));
            }

            if (string.IsNullOrWhiteSpace(apiClientView.ClientId) || apiClientView.ClientId.Length > 100)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidApiClientId, nameof(apiClientView.ClientId));
            }

            if (string.IsNullOrWhiteSpace(apiClientView.ClientSecret) || apiClientView.ClientSecret.Length > 100)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidApiClientSecret, nameof(apiClientView.ClientSecret));
            }

            if (!string.IsNullOrWhiteSpace(apiClientView.Description) && apiClientView.Description.Length > 100)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidApiClientDescriptionLength, nameof(apiClientView.Description));
            }
        }

        public async Task<ApiClient> AddExternalApiClientAsync(ApplicationDbContext context,
            ApiClientView apiClientView, ApiClientCategory category, bool isEditable)
        {
            ValidateApiClientView(apiClientView);
            var existingApiClient = ApiClientsDatabaseService.GetClientByClientId(context, apiClientView.ClientId, true);
            if (existingApiClient != null)
            {
                throw new InvalidArgumentException(ErrorCode.ApiClientIdAlreadyExists, nameof(apiClientView.ClientId));
            }
            // Encryption comes after validation, so the 100-character limit applies to the plain
            // secret, not its encrypted form. The view is changed in place before it is passed on
            // for storage.
            apiClientView.ClientSecret = EncryptClientSecret(apiClientView.ClientSecret);
            apiClientView.Category = category;
            var apiClient = await ApiClientsDatabaseService.AddExternalApiClientAsync(context, apiClientView, isEditable).ConfigureAwait(false);
            AuditLoggingService.ExternalApiClientCreated(apiClient.Id, apiClient.Clone());
            return apiClient;
        }

        public async Task DeleteExternalApiClientAsync(ApplicationDbContext context, int apiClientId)
        {
            // Tokens go first. The audit entry gets the client as returned by the delete call.
            await ApiClientsDatabaseService.DeleteRefreshTokensByApiClientIdAsync(context, apiClientId).ConfigureAwait(false);
            var originalApiClient = await ApiClientsDatabaseService.DeleteExternalApiClientAsync(context, apiClientId).ConfigureAwait(false);
            AuditLoggingService.ExternalApiClientDeleted(apiClientId, originalApiClient);
        }

        public async Task<ApiClient> UpdateExternalApiClientAsync(ApplicationDbContext context, int apiClientId, ApiClientView apiClientView)
        {
            ValidateApiClientView(apiClientView);
            var existingApiClient = ApiClientsDatabaseService.GetClientByClientId(context, apiClientView.ClientId, true);
            // Reusing a client id is allowed only when it already belongs to the client being
            // updated.
            if (existingApiClient != null && existingApiClient.Id != apiClientId)
            {
                throw new InvalidArgumentException(ErrorCode.ApiClientIdAlreadyExists, nameof(apiClientView.ClientId));
            }

            ApiClient updatedApiClient;
            ApiClient previousApiClient;
            // Read without tracking, so it is not attached to the context used by the update
            // calls. An unknown id gives null and takes the full-update branch.
            var targetApiClient = context.Set<ApiClient>().AsNoTracking().FirstOrDefault(c => c.Id == apiClientId);
            // Only the description of a non-editable client changes. The id and secret in the view
            // are validated but not stored.
            if (targetApiClient is { IsEditable: false })
            {
                (updatedApiClient, previousApiClient) =
                    await ApiClientsDatabaseService.UpdateExternalApiClientDescriptionAsync(context, apiClientId, apiClientView.Description);
            }
            else
            {
                // The view's secret is encrypted here, so callers pass it in plain text, just as
                // for adding.
                apiClientView.ClientSecret = EncryptClientSecret(apiClientView.ClientSecret);
                (updatedApiClient, previousApiClient) = await ApiClientsDatabaseService
                    .UpdateExternalApiClientAsync(context, apiClientId, apiClientView)
                    .ConfigureAwait(false);
            }

            AuditLoggingService.ExternalApiClientUpdated(apiClientId, updatedApiClient, previousApiClient);
            return updatedApiClient;
        }

        /// <summary>
        /// Secrets in the returned views are decrypted, or left as stored when decryption fails.
        /// Blank secrets keep whatever the view constructor set. TotalCount comes from the database
        /// result, not from the page size.
        /// </summary>
        public PaginatedItems<ApiClientView> GetExternalApiClients(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip,
            int take)
        {
            var apiClients = ApiClientsDatabaseService.GetExternalApiClients(context, sortProperty, sortAsc, skip, take);
            var apiClientViews = apiClients.Items.Select(i =>
            {
                var apiClientView = new ApiClientView(i);

                if (!string.IsNullOrWhiteSpace(i.ClientSecret))
                {
                    apiClientView.ClientSecret = EnsureSecretIsDecrypted(i.ClientSecret);
                }

                return apiClientView;
            }).ToList();
            return new PaginatedItems<ApiClientView> { Items = apiClientViews, TotalCount = apiClients.TotalCount };
        }

        public async Task EnableDisableExternalApiClientAsync(ApplicationDbContext context, int apiClientId, bool isEnabled)
        {
            var apiClient = await ApiClientsDatabaseService.EnableDisableExternalApiClientAsync(context, apiClientId, isEnabled).ConfigureAwait(false);
            AuditLoggingService.ExternalApiClientActiveToggled(apiClientId, apiClient, isEnabled);
        }

        /// <summary>
        /// A null from Encrypt counts as failure and becomes FailedOperationException, so callers
        /// never receive a null secret to store.
        /// </summary>
        private string EncryptClientSecret(string plaintext)
        {
            Log.Information("Encrypting client secret");
            var encryptedSecret = EncryptionService.Encrypt(plaintext);

            if (encryptedSecret == null)
            {
                Log.Error("Failed to encrypt client secret");
                throw new FailedOperationException(ErrorCode.FailToEncryptApiSecret);
            }

            Log.Information("Successfully encrypted client secret");
            return encryptedSecret;
        }

        /// <summary>
        /// Two nulls match and a single null does not. Otherwise the UTF-8 bytes are compared with
        /// FixedTimeEquals, whose time does not depend on where equal-length inputs differ. It
        /// returns false at once for different lengths.
        /// </summary>
        private static bool SecretsMatch(string? expected, string? supplied)
        {
            if (expected == null || supplied == null)
            {
                return expected == supplied;
            }

            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(supplied));
        }

        /// <summary>
        /// Returns the input unchanged when TryDecrypt fails, so both encrypted and plain stored
        /// secrets are handled.
        /// </summary>
        private string EnsureSecretIsDecrypted(string possiblyEncrypted)
        {
            Log.Information("Ensuring client secret is decrypted");
            var decryptSuccess = EncryptionService.TryDecrypt(possiblyEncrypted, out var clientSecret);
            return decryptSuccess ? clientSecret : possiblyEncrypted;
        }
    }
}

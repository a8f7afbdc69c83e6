/*
 * Describes the user behind a token: id, kind flags, client id, UTC creation and expiry times,
 * permissions, role and root device type ids, and identity-provider claims. Each constructor sets
 * IsValid. A lifetime in seconds gives an expiry relative to now, and the JSON constructor
 * restores the given times. The copy constructor grants access to all actions and types in all
 * groups, and marks the copy invalid once the source has expired. BuildInvalidTokenUser sets only
 * IsValid false and a creation time.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Services.OAuthHelpers
{
    public class TokenUser
    {
        public bool IsLocal;
        public bool IsValid;
        public bool IsScim;
        public bool IsConnect;
        public int UserId;
        public string? ClientId;

        /// <summary>
        /// CreatedAt are in UTC to avoid user timezone dependency
        /// </summary>
        public DateTimeOffset CreatedAtUTC;

        /// <summary>
        /// ValidUntil are in UTC to avoid user timezone dependency
        /// </summary>
        public DateTimeOffset ValidUntilUTC;

        public IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? Permissions;
        public IReadOnlyList<int>? SecurityRoleIds;
        public IReadOnlyList<int>? RootDeviceTypeIds;
        public bool AccessToAllActionsInAllGroups;
        public bool AccessToAllTypesInAllGroups;
        public string? IdpClaimSessionIndex;
        public string? IdpClaimNameIdentifier;

        public static TokenUser BuildInvalidTokenUser()
        {
            // The result has UserId 0 and ValidUntilUTC left at default(DateTimeOffset).
            return new TokenUser();
        }

        /// <summary>
        /// This is method for making invalid token.
        /// </summary>
        private TokenUser()
        {
            IsValid = false;
            CreatedAtUTC = DateTimeOffset.UtcNow;
        }

        public TokenUser(int userId, bool isLocal, int lifetimeInSeconds)
        {
            UserId = userId;
            IsLocal = isLocal;
            IsValid = true;
            IsScim = false;
            IsConnect = false;
            CreatedAtUTC = DateTimeOffset.UtcNow;
            // For example, a lifetime of 3600 seconds gives an expiry one hour after CreatedAtUTC.
            ValidUntilUTC = CreatedAtUTC.AddSeconds(lifetimeInSeconds);
        }

        /// <summary>
        /// This constructor is used in serialization/deserialization
        /// </summary>
        [JsonConstructor]
        public TokenUser(int userId, bool isLocal, DateTimeOffset createdAtUTC, DateTimeOffset validUntilUTC)
        {
            // IsValid is set true without comparing validUntilUTC to the current time. ClientId,
            // permissions and the id lists are not set by this constructor.
            UserId = userId;
            IsLocal = isLocal;
            IsValid = true;
            IsScim = false;
            IsConnect = false;
            CreatedAtUTC = createdAtUTC;
            ValidUntilUTC = validUntilUTC;
        }

        /// <summary>
        /// This constructor uses in system methods to bypass the role's permission checks
        /// </summary>
        public TokenUser(TokenUser sourceTokenUser)
        {
            UserId = sourceTokenUser.UserId;
            ClientId = sourceTokenUser.ClientId;
            // Permissions and the id lists are shared with the source by reference, not copied.
            Permissions = sourceTokenUser.Permissions;
            SecurityRoleIds = sourceTokenUser.SecurityRoleIds;
            RootDeviceTypeIds = sourceTokenUser.RootDeviceTypeIds;
            // These two flags are forced true rather than copied from the source.
            AccessToAllActionsInAllGroups = true;
            AccessToAllTypesInAllGroups = true;
            IsLocal = sourceTokenUser.IsLocal;
            IsScim = sourceTokenUser.IsScim;
            IsConnect = sourceTokenUser.IsConnect;
            CreatedAtUTC = sourceTokenUser.CreatedAtUTC;
            ValidUntilUTC = sourceTokenUser.ValidUntilUTC;
            IdpClaimNameIdentifier = sourceTokenUser.IdpClaimNameIdentifier;
            IdpClaimSessionIndex = sourceTokenUser.IdpClaimSessionIndex;

            // an expired source token yields an invalid token
            if (DateTimeOffset.UtcNow.Subtract(sourceTokenUser.ValidUntilUTC).TotalMilliseconds > 0)
            {
                // For example, a source that expired 1 ms ago gives TotalMilliseconds above 0 and
                // an invalid copy, while one expiring exactly now stays valid.
                IsValid = false;
            }
            else
            {
                IsValid = true;
            }
        }
        
        public override string ToString()
        {
            // Permissions, role ids and identity-provider claims are left out of this text.
            return $"TokenUser Id={UserId} Valid={IsValid} Local={IsLocal} Scim={IsScim} ExpiryUtc={ValidUntilUTC} ClientId={ClientId}";
        }
    }
}

/*
 * Holds a user account: identity, password and reset data, login and lockout state, directory
 * origin and IdP session indexes. Anonymized users report a fixed name and ID through GetUserName
 * and GetUserId, and ClearSensitiveData blanks the two secret fields.
 */
using System;
using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public class SecurityUser : IDatabaseEntity, IHasSensitiveData
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public string FullName { get; set; } = null!;
        public string Email { get; set; } = null!;
        public string? PasswordHash { get; set; }
        public string UserName { get; set; } = null!;
        public bool Anonymized { get; set; }
        public bool IsPasswordChangeRequired { get; set; }
        public DateTimeOffset? LastLogin { get; set; }
        public DateTimeOffset? LastPasswordChange { get; set; }
        public string Source { get; set; } = null!;
        public string ExternalId { get; set; } = null!;
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public bool IsLoggedIn { get; set; }
        //Indicated total attempted failed login attempts. 
        //This will only be reset on:
        // 1. Successful login.
        // 2. First attempt on an account which has been locked out - but after lockout period has passed.
        public int FailedLoginAttempts { get; set; }
        public bool IsLockedOut { get; set; }
        public DateTimeOffset? LockedOutUntil { get; set; }
        public int? LdapConnectionConfigurationId { get; set; }
        public string? DomainName { get; set; }
        public string? PasswordResetJweToken { get; set; }
        public DateTimeOffset LastEffectiveRoleListChange { get; set; }

        
        /// <summary>
        /// Returns "anonymous" instead of UserName once Anonymized is set, so callers showing this
        /// user never see the stored name.
        /// </summary>
        public string GetUserName()
        {
            return Anonymized ? "anonymous" : UserName;
        }
        
        /// <summary>
        /// Returns 0 instead of Id for an anonymized user; Id itself is unchanged and still holds
        /// the real key.
        /// </summary>
        public int GetUserId()
        {
            return Anonymized ? 0 : Id;
        }

        /// <summary>
        /// Clears the password hash and the password reset token.
        /// </summary>
        public void ClearSensitiveData()
        {
            PasswordHash = null;
            PasswordResetJweToken = null;
        }

        /// <summary>
        /// Starts as an empty list, so adding entries to a new user needs no null check.
        /// </summary>
        public virtual ICollection<SecurityUserIdpSessionIndex> IdpSessionIndexes { get; set; }
            = new List<SecurityUserIdpSessionIndex>();
    }
}

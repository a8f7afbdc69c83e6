using System;
using Dratavo.IoT.ManagementServer.DataStructures.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// User account covering local and external sources, with lockout and login state.
    /// </summary>
    public class SecurityUser : IDatabaseEntity, IHasSensitiveData
    {
        public int Id                                    { get; set; }
        public bool IsEnabled                            { get; set; }
        public string FullName                           { get; set; }
        public string Email                              { get; set; }
        public string PasswordHash                       { get; set; }
        public string UserName                           { get; set; }
        public bool Anonymized                           { get; set; }
        public bool IsPasswordChangeRequired             { get; set; }
        public DateTimeOffset? LastLogin                 { get; set; }
        public DateTimeOffset? LastPasswordChange        { get; set; }
        public string Source                             { get; set; }
        public string ExternalId                         { get; set; }
        public DateTimeOffset Created                    { get; set; }
        public DateTimeOffset LastModified               { get; set; }

        /// <summary>
        /// Login status of user with IotCore
        /// </summary>
        public bool IsLoggedIn                           { get; set; }
        /// <summary>
        /// Counter that goes with IsLockedOut and LockedOutUntil; LockedOutUntil null means no end
        /// time is set.
        /// </summary>
        public int FailedLoginAttempts                   { get; set; }
        public bool IsLockedOut                          { get; set; }
        public DateTimeOffset? LockedOutUntil            { get; set; }
        public int? LdapConnectionConfigurationId        { get; set; }
        public string DomainName                         { get; set; }
        public string PasswordResetJweToken              { get; set; }
        public DateTimeOffset LastEffectiveRoleListChange { get; set; }

        // When the user is anonymous return fake "anonymous value"...to ensure that our AuditLogs don't link to
        // a real user.
        public string GetUserName() => Anonymized ? "anonymous" : UserName;

        // When the user is anonymous return 0.
        // It is not  possible to use null ... as int is mapped like value type[non-nullable]
        public int GetUserId() => Anonymized ? 0 : Id;

        /// <summary>
        /// Drops the password hash and the reset token; other fields are kept.
        /// </summary>
        public void ClearSensitiveData()
        {
            PasswordHash = null;
            PasswordResetJweToken = null;
        }
    }
}

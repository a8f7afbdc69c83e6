/*
 * Records audit events for user administration, sign-in and sign-out, File Store operations,
 * system log downloads and action configuration changes. Most methods follow the same path: they
 * check ShouldLog and return with nothing recorded when it is false. They then build a readable
 * description, wrap it with an AuditSource and AuditAction through CreateLogEvent, and pass it,
 * usually with AuditTarget entries naming the affected entities, to
 * AuditLogProcessorService.LogEvent. Update methods hand the work to LogEntityUpdate with a name
 * selector and a target factory. RoleUpdated is shared by the user and group role methods, and
 * GetLoggableAuthenticationType by login and logout.
 */
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Encapsulates logic for audit logging.
    /// </summary>
    public partial class AuditLoggingService : IAuditLoggingService
    {
        #region User APIs

        public void UserCreated(int id, SecurityUser user, IList<string> roleNames)
        {
            if (!ShouldLog())
            {
                return;
            }

            // ClearSensitiveData runs before the user object is passed to CreateLogEvent, so the
            // event is built from the cleared object.
            ClearSensitiveData(user);

            // An empty role list is spelled out as "no role assigned" rather than an empty join.
            // For example, roles ["Admin", "Viewer"] give "the following roles: Admin, Viewer".
            var roles = roleNames.Count == 0 ? "no role assigned" : $"the following roles: {string.Join(", ", roleNames)}";

            var description = $"Created new user '{BuildSecurityUserName(user)}' with {roles}";

            // The created user goes in the fourth position after a null, the slot where
            // RoleUpdated passes the new and old role lists.
            var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserCreate, description, null, user);

            var targets = new AuditTarget[]
            {
                new(id, AuditTargetType.User)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserUpdated(int id, SecurityUser newValue, SecurityUser oldValue)
        {
            // The target array is wrapped in a lambda, so it is only built if LogEntityUpdate
            // invokes it.
            LogEntityUpdate(AuditSource.UsersPermissions, AuditAction.UserUpdate, "information of user", newValue, oldValue, BuildSecurityUserName, () =>
            [
                new AuditTarget(id, AuditTargetType.User)
            ]);
        }

        public void UserRolesUpdated(int id, string userName, IList<string> newRoles, IList<string> oldRoles)
        {
            RoleUpdated(id, userName, newRoles, oldRoles, "user", AuditAction.UserRoleUpdate, AuditTargetType.User);
        }

        public void GroupRolesUpdated(int id, string name, IList<string> newRoles, IList<string> oldRoles)
        {
            RoleUpdated(id, name, newRoles, oldRoles, "group", AuditAction.GroupRoleUpdate, AuditTargetType.UserGroup);
        }

        /// <summary>
        /// Writes up to two events, one for roles added and one for roles removed, and both carry
        /// the full new and old lists. Example: new [A, B] and old [B, C] give rolesToAdd [A] and
        /// rolesToRemove [C], so an "Assigned" event and an "Unassigned" event are both logged.
        /// Equal lists log nothing.
        /// </summary>
        private void RoleUpdated(int id, string name, IList<string> newRoles, IList<string> oldRoles, string entityNoun, AuditAction action, AuditTargetType target)
        {
            if (!ShouldLog())
            {
                return;
            }

            // Except compares as sets, so a role repeated in a list is reported once, and roles
            // present in both lists are dropped.
            var rolesToAdd = newRoles.Except(oldRoles).ToList();
            var rolesToRemove = oldRoles.Except(newRoles).ToList();

            // Both events share this single-element target array.
            var targets = new AuditTarget[]
            {
                new (id, target)
            };

            if (rolesToAdd.Count > 0)
            {
                var assignDescription = $"Assigned the following roles to {entityNoun} '{name}': {string.Join(", ", rolesToAdd)}";
                var assignLogEvent = CreateLogEvent(AuditSource.UsersPermissions, action, assignDescription, newRoles, oldRoles);

                AuditLogProcessorService.LogEvent(assignLogEvent, targets);
            }

            if (rolesToRemove.Count > 0)
            {
                var unassignDescription = $"Unassigned the following roles from {entityNoun} '{name}': {string.Join(", ", rolesToRemove)}";
                var unassignLogEvent = CreateLogEvent(AuditSource.UsersPermissions, action, unassignDescription, newRoles, oldRoles);

                AuditLogProcessorService.LogEvent(unassignLogEvent, targets);
            }
        }

        public void UsersDisabled(IList<SecurityUser> users)
        {
            if (!ShouldLog())
            {
                return;
            }

            // Each user is rendered through BuildSecurityUserName, and the names are joined with
            // ", " into a single event.
            var description = "Deleted the following user(s): " + string.Join(", ", users.Select(x => BuildSecurityUserName(x)));

            var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserDisable, description);

            // This is a deferred query over users, so the AuditTarget objects are created when
            // LogEvent enumerates it.
            var targets = users.Select(x => new AuditTarget(x.Id, AuditTargetType.User));

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserAnonymized(int[] userIds, IList<SecurityUser> users)
        {
            // The early return depends only on userIds; users is used for the count in the
            // description.
            if (!ShouldLog() || userIds.Length == 0)
            {
                return;
            }

            // The plural "s" is added only when there is more than one user. For example, a count
            // of 1 gives "Anonymized 1 user" and a count of 3 gives "Anonymized 3 users".
            var postfix = users.Count > 1 ? "s" : string.Empty;
            var description = $"Anonymized {users.Count} user{postfix}";

            var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserAnonymize, description);

            // Targets come from userIds, one per id, independent of the users list.
            var targets = userIds.Select(x => new AuditTarget(x, AuditTargetType.User));

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserPasswordChanged(int id, string userName)
        {
            if (!ShouldLog())
            {
                return;
            }

            var description = "Changed user password for " + userName;

            var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserPasswordChange, description);

            var targets = new List<AuditTarget>
            {
                new(id, AuditTargetType.User)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserUnlocked(int[] userIds, IList<SecurityUser> users)
        {
            if (!ShouldLog() || userIds.Length == 0)
            {
                return;
            }

            // The event's source is Security here, whereas the disable, anonymize and force-logout
            // events use UsersPermissions.
            var description = "Unlocked the following users: " + string.Join(", ", users.Select(x => BuildSecurityUserName(x)));

            var logEvent = CreateLogEvent(AuditSource.Security, AuditAction.UserUnlock, description);

            var targets = userIds.Select(x => new AuditTarget(x, AuditTargetType.User));

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UsersForceLogout(IList<SecurityUser> users)
        {
            if (!ShouldLog())
            {
                return;
            }

            var description = "Manually logged out the following user(s): " + string.Join(", ", users.Select(x => BuildSecurityUserName(x)));

            var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserForceLogout, description);

            var targets = users.Select(x => new AuditTarget(x.Id, AuditTargetType.User));

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserPasswordResetRequested(int userId, string userName)
        {
            // The password reset methods and UserLogin pass the user id to ShouldLog and also as
            // the last argument of CreateLogEvent, next to two null slots.
            if (!ShouldLog(userId))
            {
                return;
            }

            var description = "User password reset was requested for " + userName;

            var logEvent = CreateLogEvent(AuditSource.Security, AuditAction.UserPasswordResetRequested, description, null, null, userId);

            var targets = new List<AuditTarget>
            {
                new(userId, AuditTargetType.User)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserPasswordResetConfirmed(int userId, string userName)
        {
            if (!ShouldLog(userId))
            {
                return;
            }

            var description = "User password reset was confirmed for " + userName;

            var logEvent = CreateLogEvent(AuditSource.Security, AuditAction.UserPasswordResetConfirmed, description, null, null, userId);

            var targets = new List<AuditTarget>
            {
                new(userId, AuditTargetType.User)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserPasswordReset(int userId, string userName)
        {
            if (!ShouldLog(userId))
            {
                return;
            }

            var description = "User password was reset for " + userName;

            var logEvent = CreateLogEvent(AuditSource.Security, AuditAction.UserPasswordReset, description, null, null, userId);

            var targets = new List<AuditTarget>
            {
                new(userId, AuditTargetType.User)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        /// <summary>
        /// Login outcomes share one message builder, and only failures use consecutiveFailure,
        /// isLockedOut and lockoutDuration.
        /// </summary>
        public void UserLogin(int userId, IdentitySettings identitySettings = null, bool successful = true, int consecutiveFailure = 0, bool isLockedOut = false, int? lockoutDuration = null)
        {
            if (!ShouldLog(userId))
            {
                return;
            }

            string operation;
            AuditAction action;

            // The list must exist before GetLoggableAuthenticationType is called, because that
            // method may append the identity settings target to it.
            var targets = new List<AuditTarget>
            {
                new(userId, AuditTargetType.User)
            };

            var loggableAuth = GetLoggableAuthenticationType(identitySettings, targets);

            if (successful)
            {
                action = AuditAction.LoginSuccess;
                operation = "Successfully logged into DRATAVO Connect with " + loggableAuth;
            }
            else
            {
                action = AuditAction.LoginAttempt;
                // Each piece is null when it does not apply, and a null interpolates as an empty
                // string. Example: 3 failures, locked out, duration 15 give "Unsuccessfully logged
                // into DRATAVO Connect with local authentication for 3 consecutive times. This
                // user is now locked for 15 minutes". A count of 1 adds no count phrase, and a
                // duration of 1 gives "minute".
                var failureSpecifier = consecutiveFailure > 1 ? $" for {consecutiveFailure} consecutive times" : null;
                var lockoutText = lockoutDuration is null ? null : $" for {lockoutDuration.Value} minute{(lockoutDuration.Value > 1 ? "s" : null)}";
                // If the user is locked out but lockoutDuration is null, the text ends at "This
                // user is now locked" with no duration.
                var lockedText = isLockedOut ? $". This user is now locked{lockoutText}" : null;
                operation = $"Unsuccessfully logged into DRATAVO Connect with {loggableAuth}{failureSpecifier}{lockedText}";
            }

            var logEvent = CreateLogEvent(AuditSource.Security, action, operation, null, null, userId);

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void UserLogout(int userId, IdentitySettings identitySettings = null)
        {
            if (!ShouldLog())
            {
                return;
            }

            const AuditAction action = AuditAction.Logout;

            var targets = new List<AuditTarget>
            {
                new(userId, AuditTargetType.User)
            };

            // As in UserLogin, this call may add an IdentitySettings target to the list before it
            // is logged.
            var loggableAuth = GetLoggableAuthenticationType(identitySettings, targets);

            var operation = $"Logged out of DRATAVO Connect with {loggableAuth}";

            var logEvent = CreateLogEvent(AuditSource.Security, action, operation);

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        /// <summary>
        /// Picks one of three labels and has a side effect: when settings are present and enabled,
        /// an IdentitySettings target is appended to the caller's list. Disabled or null settings
        /// give "local authentication" and add nothing.
        /// </summary>
        private string GetLoggableAuthenticationType(IdentitySettings identitySettings, IList<AuditTarget> targets)
        {
            if (identitySettings is not null && identitySettings.Enabled)
            {
                targets.Add(new(identitySettings.Id, AuditTargetType.IdentitySettings));

                // The type is compared with dratavoIdentiyIdpType ignoring case under the
                // invariant culture. A match yields "DRATAVO Identity", and any other type yields
                // the provider's configured name in quotes.
                if (!string.Equals(identitySettings.Type, dratavoIdentiyIdpType, StringComparison.InvariantCultureIgnoreCase))
                {
                    return $"Identity Provider '{identitySettings.Name}'";
                }

                return "DRATAVO Identity";
            }

            return "local authentication";
        }

        #endregion

        #region File Store APIs

        public void FsFileUploaded(string fileName)
        {
            if (!ShouldLog())
            {
                return;
            }

            var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsFileUpload, $"Uploaded file '{fileName}' to File Store");

            // File Store events here use the LogEvent overload without targets, so only the
            // description names the file or token.
            AuditLogProcessorService.LogEvent(logEvent);
        }

        public void FsFileDownloaded(string token)
        {
            if (!ShouldLog())
            {
                return;
            }

            var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsFileDownload, $"Downloaded file '{token}' from File Store");

            AuditLogProcessorService.LogEvent(logEvent);
        }

        public void FsRootDownloaded()
        {
            if (!ShouldLog())
            {
                return;
            }

            var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsRootDownload, "Downloaded File Store root certificate");

            AuditLogProcessorService.LogEvent(logEvent);
        }

        public void FsFileDeleted(IEnumerable<string> fileNames)
        {
            if (!ShouldLog())
            {
                return;
            }

            // All deleted names go into one event. With an empty sequence the message ends after
            // the colon.
            var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsFilesDelete, $"Deleted the following files from File Store: {string.Join(", ", fileNames)}");

            AuditLogProcessorService.LogEvent(logEvent);
        }

        public void FsFileRemovalUpdated(FileMetadataUpdateRequest updateRequest)
        {
            if (!ShouldLog())
            {
                return;
            }

            // RemovalDate is interpolated with its default string formatting, and the file is
            // identified by its token rather than a name.
            var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsFileExpiryUpdate,
                $"Updated the metadata of the file '{updateRequest.Token}' in File Store. New removal date: {updateRequest.RemovalDate}");

            AuditLogProcessorService.LogEvent(logEvent);
        }

        public void FsFileSentByDeviceAction(IEnumerable<IDevice> devices, IList<string> fsFileNames)
        {
            if (!ShouldLog())
            {
                return;
            }

            // The early return means no event is written for any device when there are no file
            // names. A null or empty device sequence also produces no events.
            if (fsFileNames is null || fsFileNames.Count == 0)
            {
                return;
            }

            // The names are joined once and reused in every device's message.
            var fileNames = string.Join(", ", fsFileNames);

            foreach (var device in devices)
            {
                var description = $"Sent the following files to device '{device.Name}': {fileNames}";

                // One event is created per device, each targeting only that device, so sending to
                // three devices writes three events.
                var logEvent = CreateLogEvent(AuditSource.FileStore, AuditAction.FsFilesSendToDevice, description);

                var targets = new AuditTarget[]
                {
                    new(device.Id, AuditTargetType.Device)
                };

                AuditLogProcessorService.LogEvent(logEvent, targets);
            }
        }

        #endregion

        #region System Log API

        public void SystemLogDownloaded(IEnumerable<int> deviceIds = null, IEnumerable<string> deviceNames = null)
        {
            if (!ShouldLog())
            {
                return;
            }

            AuditSource source;
            IEnumerable<AuditTarget> targets;
            string logMessage;

            // The device-specific branch is taken only when both sequences are non-null. If only
            // one of them is given, the call is logged as a general administration download with
            // no targets.
            if (deviceIds is not null && deviceNames is not null)
            {
                source = AuditSource.Devices;
                // Ids and names are used independently: ids become targets and names go into the
                // text, so nothing pairs them by position.
                targets = deviceIds.Select(x => new AuditTarget(x, AuditTargetType.Device));
                logMessage = $"Downloaded system logs for the following devices: {string.Join(", ", deviceNames)}";
            }
            else
            {
                source = AuditSource.Administration;
                targets = [];
                logMessage = "Downloaded system logs";
            }

            var logEvent = CreateLogEvent(source, AuditAction.SystemLogDownloaded, logMessage);

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        #endregion

        #region Action Configuration

        public void ActionConfigurationCreated(int id, ActionConfiguration conf)
        {
            if (!ShouldLog())
            {
                return;
            }

            // The configuration object is passed in the same slot as the created user in
            // UserCreated.
            var logEvent = CreateLogEvent(AuditSource.Configurations, AuditAction.ActionConfigurationCreate, $"Created new configuration '{conf.Name}'", conf);

            var targets = new List<AuditTarget>
            {
                new(id, AuditTargetType.Configuration)
            };

            AuditLogProcessorService.LogEvent(logEvent, targets);
        }

        public void ActionConfigurationUpdated(int id, ActionConfiguration newValue, ActionConfiguration oldValue)
        {
            // The static lambda supplies the configuration name for the message, and the target
            // factory is only invoked if LogEntityUpdate calls it.
            LogEntityUpdate(AuditSource.Configurations, AuditAction.ActionConfigurationUpdate, "configuration", newValue, oldValue, static (x) => x.Name, () =>
            [
                new AuditTarget(id, AuditTargetType.Configuration)
            ]);
        }

        #endregion
    }
}

/*
 * Builds audit events for LDAP connection changes, LDAP imports, user group deletion and firmware
 * metadata changes, and hands them to AuditLogProcessorService.LogEvent with their targets. Each
 * public method returns early unless ShouldLog passes. Where it strips sensitive data, it does so
 * before building the message. CreateLogEvent turns the new and old objects into JSON and stamps
 * the event with the current time, the context user and RemoteIpAddress. LogEntityUpdate packages
 * the same steps for edits and picks a rename or edit message.
 */
#pragma warning disable IDE0007,SA1306
using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

namespace Dratavo.Connect.ManagementServer.Services;

public partial class AuditLoggingService : IAuditLoggingService
{
    /// <summary>
    /// Serilog logger tagged with the declaring class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public void LdapConnectionDeactivated(LdapConnectionConfiguration oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Sensitive data is cleared on the caller's object before it is passed as the old value,
        // so whatever ClearSensitiveData removes is not serialized.
        ClearSensitiveData(oldValue);

        var logMessage = $"Deactivated {oldValue.ProviderType} '{oldValue.Name}' with server address {oldValue.Server}";

        var logEvent = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LdapConnectionDeactivate, logMessage, null, oldValue);
        var target = new AuditTarget(
            oldValue.Id,
            AuditTargetType.LdapConnection);
        AuditLogProcessorService.LogEvent(logEvent, [target]);
    }

    public void LdapUserImported(
        SecurityUser importedUser,
        LdapConnectionConfiguration connection)
    {
        if (!ShouldLog())
        {
            return;
        }

        ClearSensitiveData(importedUser);

        // BuildSecurityUserName gives "CORP\jdoe" for domain CORP and user jdoe, or just the user
        // name when the domain is empty.
        var logMessage = $"Ldap user {BuildSecurityUserName(importedUser) ?? "?"} is imported over {connection.Name} connection";

        var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.LdapUserImported, logMessage, importedUser, null);
        var target = new AuditTarget(
            connection.Id,
            AuditTargetType.LdapConnection);
        AuditLogProcessorService.LogEvent(logEvent, [target]);
    }

    public void LdapGroupImported(SecurityGroup importedGroup, LdapConnectionConfiguration connection)
    {
        if (!ShouldLog())
        {
            return;
        }

        var logMessage = $"Ldap group {importedGroup.Name ?? "?"} is imported over {connection.Name} connection";

        var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserGroupImport, logMessage, importedGroup, null);
        var target = new AuditTarget(
            connection.Id,
            AuditTargetType.LdapConnection);
        AuditLogProcessorService.LogEvent(logEvent, [target]);
    }

    public void UserGroupDeleted(List<SecurityGroup> deletedGroups)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Sources are deduplicated, but group names are listed once per group, with repeats kept.
        var sources = deletedGroups.Select(x => x.Source).Distinct().ToCommaSeparated();
        var groupNames = deletedGroups.Select(x => x.Name).ToCommaSeparated();

        var logMessage = "User groups deleted. Sources: " + sources + ". Group names: " + groupNames;

        var logEvent = CreateLogEvent(AuditSource.UsersPermissions, AuditAction.UserGroupDelete, logMessage, null, null);
        // The Select is queued unevaluated, so deletedGroups is read again when the targets are
        // enumerated later.
        var targets = deletedGroups.Select(x => new AuditTarget(x.Id, AuditTargetType.UserGroup));
        AuditLogProcessorService.LogEvent(logEvent, targets);
    }

    public void FirmwareMetadataUploaded(FirmwareFileView fw)
    {
        if (!ShouldLog())
        {
            return;
        }

        var logMessage = $"Uploaded firmware file {fw.Name}";
        var logEvent = CreateLogEvent(AuditSource.Firmware, AuditAction.FirmwareMetadataUpload, logMessage, fw, null);
        var target = new AuditTarget(fw.Id, AuditTargetType.FirmwareMetadata);
        AuditLogProcessorService.LogEvent(logEvent, [target]);
    }

    public void FirmwareMetadataUpdated(int id, FirmwareFileView newValue, FirmwareFileView oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        var logMessage = $"Updated metadata for firmware file {newValue.Name}";
        var logEvent = CreateLogEvent(AuditSource.Firmware, AuditAction.FirmwareMetadataUpdate, logMessage, newValue, oldValue);
        var target = new AuditTarget(id, AuditTargetType.FirmwareMetadata);
        AuditLogProcessorService.LogEvent(logEvent, [target]);
    }

    public void FirmwareMetadataDeleted(IEnumerable<int> ids, IEnumerable<string> fileNames)
    {
        if (!ShouldLog())
        {
            return;
        }

        var logMessage = "Deleted the following firmware metadata: " + string.Join(',', fileNames);
        var logEvent = CreateLogEvent(AuditSource.Firmware, AuditAction.FirmwareMetadataDelete, logMessage, null, null);
        // One FirmwareMetadata target is created per id. The ids and fileNames are used
        // independently and are not paired.
        var targets = ids.Select(x => new AuditTarget(x, AuditTargetType.FirmwareMetadata));
        AuditLogProcessorService.LogEvent(logEvent, targets);
    }

    private AuditLogEvent CreateLogEvent(
        AuditSource source,
        AuditAction action,
        string description,
        object newValue = null,
        object oldValue = null,
        int? userId = null)
    {
        // A failed serialization is logged and leaves that value null, and the event is still
        // created and returned.
        string newValueStr = null;
        try
        {
            newValueStr = newValue != null ? JsonSerializer.Serialize(newValue, JsonOptions) : null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when serializing new-value");
        }

        string oldValueStr = null;
        try
        {
            oldValueStr = oldValue != null ? JsonSerializer.Serialize(oldValue, JsonOptions) : null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when serializing old-value");
        }

        // When no userId is passed, ContextUserId must be non-null. Callers check ShouldLog first,
        // otherwise reading Value on null throws InvalidOperationException.
        var logEvent = new AuditLogEvent
        {
            Timestamp = DateTimeOffset.UtcNow,
            UserId = userId ?? ContextUserId!.Value,
            IpAddress = RemoteIpAddress,
            Source = source,
            Action = action,
            Decription = description,
            NewValue = newValueStr,
            OldValue = oldValueStr,
        };
        return logEvent;
    }

    /// <summary>
    /// Logging needs the processor enabled and a user to attribute the event to, taken from the
    /// argument or from ContextUserId.
    /// </summary>
    public bool ShouldLog(int? userId = null)
    {
        return AuditLogProcessorService.IsEnabled()
            && (userId != null || ContextUserId != null);
    }

    private string TranslateRuleType(RuleType type)
    {
        // The lookup key uses the enum's numeric value, so value 3 gives "rule_type_3". When no
        // translation exists, the enum name is used instead.
        if (!TranslationService.TryGetTranslatedValue($"rule_type_{(int)type}", out var translatedValue))
        {
            translatedValue = type.ToString();
        }

        return translatedValue;
    }

    private static void ClearSensitiveData<T>(params T[] objs)
    {
        foreach (var obj in objs)
        {
            // Objects that do not implement IHasSensitiveData, including nulls, are skipped.
            if (obj is IHasSensitiveData objWithSensitiveData)
            {
                objWithSensitiveData.ClearSensitiveData();
            }
        }
    }

    private static string BuildSecurityUserName(SecurityUser user)
    {
        if (user?.UserName == null)
        {
            // A missing user or user name yields an empty string, not null.
            return "";
        }

        if (string.IsNullOrEmpty(user.DomainName))
        {
            return user.UserName;
        }

        return user.DomainName + @"\" + user.UserName;
    }

    private void LogEntityUpdate<T>(
        AuditSource source,
        AuditAction action,
        string entityNoun,
        T newValue,
        T oldValue,
        Func<T, string> displayNameSelectFn,
        Func<IEnumerable<AuditTarget>> targetsFactoryFn,
        string msgSuffix = null)
    {
        if (!ShouldLog())
        {
            return;
        }

        ClearSensitiveData(newValue, oldValue);

        // A null value gives a null display name, so a change between null and a name counts as a
        // rename.
        var newDisplayName = newValue != null ? displayNameSelectFn(newValue) : null;
        var oldDisplayName = oldValue != null ? displayNameSelectFn(oldValue) : null;

        // For old name "Lobby" and new name "Entrance" the message is "Renamed and edited <noun>
        // 'Lobby' to 'Entrance'". A null msgSuffix leaves a trailing space.
        var logMessage = newDisplayName != oldDisplayName
            ? $"Renamed and edited {entityNoun} '{oldDisplayName}' to '{newDisplayName}' {msgSuffix}"
            : $"Edited {entityNoun} '{newDisplayName}' {msgSuffix}";

        var logEvent = CreateLogEvent(source, action, logMessage, newValue, oldValue);
        // The targets factory runs only after ShouldLog passes, so targets are never built while
        // logging is off.
        AuditLogProcessorService.LogEvent(logEvent, targetsFactoryFn());
    }
}

using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities;
using static Dratavo.Connect.Common.Json.JsonSerializerUtilities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service that handles audit logging functionality.
/// </summary>
public partial class AuditLoggingService : IAuditLoggingService
{
    /// <summary>
    /// Records configurations deleted.
    /// </summary>
    /// <param name="confs">The configurations deleted.</param>
    public void ActionConfigurationsDeleted(IEnumerable<ActionConfiguration> confs)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Each deleted configuration gets its own entry and target, so an empty sequence writes
        // nothing. The ShouldLog check runs once before the loop, not once per item.
        foreach (var c in confs)
        {
            // Deletions pass null as the new value and the deleted object as the old value. The
            // create, update and delete methods below follow the same convention.
            var log = CreateLogEvent(AuditSource.Configurations, AuditAction.ActionConfigurationDelete,
                $"Deleted configuration '{c.Name}'", null, c);
            var targets = new List<AuditTarget>
            {
                new(c.Id, AuditTargetType.Configuration)
            };

            // Each entry is submitted together with its targets, which link the entry to the
            // affected entity by id and type.
            AuditLogProcessorService.LogEvent(log, targets);
        }
    }

    /// <summary>
    /// Records global settings updated.
    /// </summary>
    /// <param name="name">The name of the setting updated.</param>
    /// <param name="newValue">The new value of the setting.</param>
    /// <param name="oldValueJson">The old value of the setting, in JSON format.</param>
    public void GlobalSettingsUpdated<T>(string name, T newValue, string oldValueJson)
    {
        // Settings in NonUserConfigurableSettings are skipped before any work is done. That means
        // no deserialization and no translation lookup, so changes the system makes to its own
        // internal settings never show up in the audit trail.
        if (!ShouldLog() || ConnectSettings.NonUserConfigurableSettings.Contains(name))
        {
            return;
        }

        // The stored value arrives as JSON while the new value is typed, so the old value is
        // rebuilt as T here; both sides then pass through the same clearing and serialization and
        // can be compared field by field in the entry.
        var oldValue = JsonSerializer.Deserialize<T>(oldValueJson, DefaultOptions);
        // Secrets are cleared on both the new and the old value before CreateLogEvent captures
        // them. If this step came after event creation, the stored entry could still hold the
        // secret.
        ClearSensitiveData(newValue, oldValue);

        // If no translation exists, the raw setting name is used. The message is therefore never
        // built from an empty or missing label.
        if (!TranslationService.TryGetTranslatedValue(name, out var translatedName))
        {
            translatedName = name;
        }

        var log = CreateLogEvent(AuditSource.GlobalSettings,
            AuditAction.GlobalSettingUpdate, $"Modified a property in Global Settings: {translatedName}",
            newValue, oldValue);
        // Global setting changes are logged with an empty target list because they are not tied to
        // any entity id.
        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records log level updated.
    /// </summary>
    /// <param name="newLevel">The new log level.</param>
    public void LogLevelUpdated(string newLevel)
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LogLevelUpdate,
            $"Changed log level to {newLevel}", newLevel);
        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records syslog configuration updated.
    /// </summary>
    /// <param name="newValue">The new syslog configuration value.</param>
    public void SyslogConfigUpdated(SyslogConfig newValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        const string message = "Modified a property in Global Settings: Logging > Syslog configuration";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.SyslogConfigUpdate, message,
            newValue);

        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records FE Login Timeout configuration updated.
    /// </summary>
    /// <param name="newValue">The new timeout value.</param>
    /// <param name="oldValue">The old timeout value.</param>
    public void FeLoginTimeoutConfigUpdated(int newValue, int oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        const string message = "Modified a property in Global Settings: General > Access Control Policy > Auto-Logout";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.FeLoginTimeoutConfigUpdate,
            message, newValue, oldValue);

        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records that a Program has been created.
    /// </summary>
    /// <param name="id">The program's id.</param>
    /// <param name="client">The program.</param>
    public void ExternalApiClientCreated(int id, ApiClient client)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The client is cleared before CreateLogEvent so that its secret never reaches the stored
        // entry. ClientId is still read afterwards for the message, so clearing must leave that
        // field intact.
        ClearSensitiveData(client);

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.ApiClientCreate,
            $"Created new linked security access with id '{client.ClientId}'", client);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ApiClient)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a Program has been updated.
    /// </summary>
    /// <param name="id">The program's id.</param>
    /// <param name="newValue">The new value of the setting.</param>
    /// <param name="oldValue">The old value of the setting.</param>
    public void ExternalApiClientUpdated(int id, ApiClient newValue, ApiClient oldValue)
    {
        // LogEntityUpdate performs the ShouldLog check itself. The target list is passed as a
        // factory, so it is only built when an entry is actually written.
        LogEntityUpdate(
            AuditSource.GlobalSettings,
            AuditAction.ApiClientUpdate,
            "linked security access",
            newValue, oldValue,
            x => x.ClientId,
            () => new List<AuditTarget>
            {
                new(id, AuditTargetType.ApiClient)
            });
    }

    /// <summary>
    /// Records that a Program has been deleted.
    /// </summary>
    /// <param name="id">The program's id.</param>
    /// <param name="client">The program.</param>
    public void ExternalApiClientDeleted(int id, ApiClient client)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The deleted client is cleared for the same reason as on creation. It is stored as the
        // old value, with null as the new value.
        ClearSensitiveData(client);

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.ApiClientDelete,
            $"Deleted linked security access with id '{client.ClientId}'", null, client);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ApiClient)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a Program has been toggled active/inactive.
    /// </summary>
    /// <param name="id">The program's id.</param>
    /// <param name="client">The program.</param>
    /// <param name="isActive">Whether it is active or not.</param>
    public void ExternalApiClientActiveToggled(int id, ApiClient client, bool isActive)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The toggle entry carries only a message and no object snapshot. Nothing sensitive is
        // captured, so no clearing is needed here.
        var statusString = isActive ? "Enabled" : "Disabled";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.ApiClientActiveToggle,
            $"{statusString} linked security access with id '{client.ClientId}'");

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ApiClient)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that IDP Auth has been deactivated.
    /// </summary>
    public void IdpAuthSetDeactived()
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LocalAuthEnable,
            "Switched authentication type to DRATAVO Connect");
        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records that IDP Auth has been activated.
    /// </summary>
    /// <param name="id">The IDP auth settings id.</param>
    /// <param name="settings">The IDP auth settings.</param>
    public void IdpAuthSetActive(int id, IdentitySettings settings)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The comparison ignores case because settings.Type is a free string matched against the
        // enum name. Any type other than the built-in identity source is described as a SAML
        // provider by name.
        var authenticationType = string.Equals(settings.Type, IDPSource.DRATAVO_Identity.ToString(),
            StringComparison.InvariantCultureIgnoreCase)
            ? "DRATAVO Identity"
            : $"SAML provider '{settings.Name}'";

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.IdpAuthToggle,
            $"Switched to authentication with {authenticationType}");

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.IdentitySettings)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that IDP Auth has been created.
    /// </summary>
    /// <param name="id">The IDP auth settings id.</param>
    /// <param name="settings">The IDP auth settings.</param>
    public void IdpAuthCreated(int id, IdentitySettings settings)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Unlike the API client and LDAP paths, the settings object goes into the entry without a
        // ClearSensitiveData call first.
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.IdpAuthCreate,
            $"Created {settings.Type.ToUpper()} authentication configuration '{settings.Name}'", settings);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.IdentitySettings)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that IDP Auth has been updated.
    /// </summary>
    /// <param name="id">The IDP auth settings id.</param>
    /// <param name="newValue">The new IDP auth settings.</param>
    /// <param name="oldValue">The old IDP auth setttings.</param>
    public void IdpAuthUpdated(int id, IdentitySettings newValue, IdentitySettings oldValue)
    {
        // This uses the shared update path, keyed on the configuration name. The id is captured by
        // the target factory.
        LogEntityUpdate(
            AuditSource.GlobalSettings,
            AuditAction.IdpAuthUpdate,
            "authentication configuration",
            newValue, oldValue,
            x => x.Name,
            () => new List<AuditTarget>
            {
                new(id, AuditTargetType.IdentitySettings)
            });
    }

    /// <summary>
    /// Records that IDP Auth has been deleted.
    /// </summary>
    /// <param name="id">The IDP auth settings id.</param>
    /// <param name="settings">The IDP auth settings.</param>
    public void IdpAuthDeleted(int id, IdentitySettings settings)
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.IdpAuthDelete,
            $"Deleted {settings.Type.ToUpper()} authentication configuration '{settings.Name}'", null, settings);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.IdentitySettings)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a report has been created.
    /// </summary>
    /// <param name="id">The report's id.</param>
    /// <param name="reportInfo">The report's info.</param>
    public void ReportCreated(int id, SavedReportQuery reportInfo)
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.Reports, AuditAction.ReportCreate,
            $"Created new report '{reportInfo.Name}'", reportInfo);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.Report)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a report has been updated.
    /// </summary>
    /// <param name="id">The report's id.</param>
    /// <param name="newValue">The new value of the setting.</param>
    /// <param name="oldValue">The old value of the setting.</param>
    public void ReportUpdated(int id, SavedReportQuery newValue, SavedReportQuery oldValue)
    {
        // Reports use the shared update path, labelled by report name.
        LogEntityUpdate(
            AuditSource.Reports,
            AuditAction.ReportUpdate,
            "report",
            newValue, oldValue,
            x => x.Name,
            () => new List<AuditTarget>
            {
                new(id, AuditTargetType.Report)
            });
    }

    /// <summary>
    /// Records that a report has been deleted.
    /// </summary>
    /// <param name="id">The report's id.</param>
    /// <param name="reportInfo">The report's info.</param>
    public void ReportDeleted(int id, SavedReportQuery reportInfo)
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.Reports, AuditAction.ReportDelete,
            $"Deleted report '{reportInfo.Name}'", null, reportInfo);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.Report)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a report schedule has been created.
    /// </summary>
    /// <param name="id">The schedule's id.</param>
    /// <param name="schedule">The schedule's info.</param>
    /// <param name="reportName">The report's name as the schedule's targetID can also be the id of a widget and its
    /// actual report.</param>
    public void ReportScheduleCreated(int id, ReportSchedule schedule, string reportName)
    {
        // The schedule methods take reportName from the caller instead of reading it from the
        // schedule. The schedule's target id may point at a widget rather than the report itself.
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.Reports, AuditAction.ReportScheduleCreate,
            $"Created schedule for report '{reportName}'", schedule);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ReportSchedule)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a report schedule has been updated.
    /// </summary>
    /// <param name="id">The schedule's id.</param>
    /// <param name="newValue">The new value of the setting.</param>
    /// <param name="oldValue">The old value of the setting.</param>
    /// <param name="reportName">The report's name as the schedule's targetID can also be the id of a widget and its
    /// actual report.</param>
    public void ReportScheduleUpdated(int id, ReportSchedule newValue, ReportSchedule oldValue, string reportName)
    {
        // This method is written out in full instead of going through LogEntityUpdate, because the
        // label is the caller's report name rather than a property of the schedule.
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.Reports,
            AuditAction.ReportScheduleUpdate,
            $"Modified schedule of report '{reportName}'",
            newValue,
            oldValue);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ReportSchedule)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that a report schedule has been deleted.
    /// </summary>
    /// <param name="id">The schedule's id.</param>
    /// <param name="schedule">The schedule's info.</param>
    /// <param name="reportName">The report's name as the schedule's targetID can also be the id of a widget and its
    /// actual report.</param>
    public void ReportScheduleDeleted(int id, ReportSchedule schedule, string reportName)
    {
        if (!ShouldLog())
        {
            return;
        }

        var log = CreateLogEvent(AuditSource.Reports, AuditAction.ReportScheduleDelete,
            $"Deleted schedule of report '{reportName}'", null, schedule);

        var targets = new List<AuditTarget>
        {
            new(id, AuditTargetType.ReportSchedule)
        };

        AuditLogProcessorService.LogEvent(log, targets);
    }

    /// <summary>
    /// Records that historical data was exported.
    /// </summary>
    /// <param name="docType">The document type.</param>
    /// <param name="reportName">The report name.</param>
    public void HistoricalDataExported(DocType docType, string reportName = null)
    {
        if (!ShouldLog())
        {
            return;
        }

        // When reportName is null or empty, the message ends with a trailing space and no quoted
        // name. For example: "Exported a Pdf of historical data report ".
        var message = $"Exported a {docType.ToString()} of historical data report " +
                      $"{(string.IsNullOrEmpty(reportName) ? string.Empty : $"'{reportName}'")}";

        var log = CreateLogEvent(AuditSource.Reports,
            AuditAction.HistoricalDataExported, message);

        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records that device data was exported.
    /// </summary>
    /// <param name="docType">The document type.</param>
    /// <param name="deviceNames">The device names.</param>
    public void DeviceDataExported(DocType docType, IEnumerable<string> deviceNames)
    {
        if (!ShouldLog())
        {
            return;
        }

        // An empty deviceNames sequence still writes an entry, with nothing after the colon.
        var message = $"Exported a {docType.ToString()} of historical data for the following devices: " +
                      $"{string.Join(", ", deviceNames)}";
        var log = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceDataExported, message);

        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records that audit logs were exported.
    /// </summary>
    /// <param name="docType">The document type.</param>
    /// <param name="deletedUserOnly">Whether or not only deleted users were exported.</param>
    public void AuditLogsExported(DocType docType, bool deletedUserOnly)
    {
        if (!ShouldLog())
        {
            return;
        }

        // When deletedUserOnly is false, the message ends with a trailing space.
        var message = $"Exported a {docType.ToString()} of audit logging " +
                      $"{(deletedUserOnly ? "for deleted users" : string.Empty)}";
        var log = CreateLogEvent(AuditSource.Security,
            AuditAction.AuditLogsExported, message);

        AuditLogProcessorService.LogEvent(log, []);
    }

    /// <summary>
    /// Records that a LDAP connection has been created.
    /// </summary>
    /// <param name="id">The LDAP connection id.</param>
    /// <param name="newValue">The new LDAP connection.</param>
    public void LdapConnectionCreated(int id, LdapConnectionConfiguration newValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // LDAP connections are cleared before the message is built. ProviderType, Name and Server
        // are read afterwards, so clearing must not touch them.
        ClearSensitiveData(newValue);

        var message = $"Created {newValue.ProviderType} '{newValue.Name}' with server address {newValue.Server}";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LdapConnectionCreate, message,
            newValue);
        var target = new AuditTarget(id, AuditTargetType.LdapConnection);

        AuditLogProcessorService.LogEvent(log, [target]);
    }

    /// <summary>
    /// Records that a LDAP connection has been updated.
    /// </summary>
    /// <param name="id">The LDAP connection id.</param>
    /// <param name="newValue">The new LDAP connection.</param>
    /// <param name="oldValue">The old LDAP connection.</param>
    public void LdapConnectionUpdated(int id, LdapConnectionConfiguration newValue, LdapConnectionConfiguration oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Both snapshots are cleared so that neither side of the stored diff keeps a credential.
        ClearSensitiveData(newValue);
        ClearSensitiveData(oldValue);

        var message = $"Updated {newValue.ProviderType} '{newValue.Name}' with server address {newValue.Server}";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LdapConnectionUpdate, message,
            newValue, oldValue);
        var target = new AuditTarget(id, AuditTargetType.LdapConnection);

        AuditLogProcessorService.LogEvent(log, [target]);
    }

    /// <summary>
    /// Records that a LDAP connection has been deleted.
    /// </summary>
    /// <param name="id">The LDAP connection id.</param>
    /// <param name="oldValue">The old LDAP connection.</param>
    public void LdapConnectionDeleted(int id, LdapConnectionConfiguration oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // A deleted connection is stored only as the old value, already cleared.
        ClearSensitiveData(oldValue);

        var message = $"Deleted {oldValue.ProviderType} '{oldValue.Name}' with server address {oldValue.Server}";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LdapConnectionDelete, message,
            null, oldValue);
        var target = new AuditTarget(id, AuditTargetType.LdapConnection);

        AuditLogProcessorService.LogEvent(log, [target]);
    }

    /// <summary>
    /// Records that a LDAP connection has been activated.
    /// </summary>
    /// <param name="oldValue">The old settings.</param>
    /// <param name="newValue">The new settings.</param>
    public void LdapConnectionActivated(LdapConnectionConfiguration oldValue, LdapConnectionConfiguration newValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Activation records both sides, the previous active settings and the new ones, each
        // cleared before capture.
        ClearSensitiveData(newValue);
        ClearSensitiveData(oldValue);

        var message = $"Activated {newValue.ProviderType} '{newValue.Name}' with server address {newValue.Server}";
        var log = CreateLogEvent(AuditSource.GlobalSettings, AuditAction.LdapConnectionActivate,
            message, newValue, oldValue);
        // The target id comes from newValue.Id because this method takes no separate id parameter.
        var target = new AuditTarget(newValue.Id, AuditTargetType.LdapConnection);

        AuditLogProcessorService.LogEvent(log, [target]);
    }
}

/*
 * Declares the audit trail contract of the management server. Two members read back what was
 * recorded: GetAuditEventsAsync returns one page of stored events, and GetTableStatsAsync returns
 * statistics of the table behind them. Every other method records one named event and returns
 * void, so a caller gets nothing to await or check after reporting it. Events that change an
 * entity take both the new and the old value. Many also take display names, such as device, group
 * or role names, next to the ids, so an entry can show names as well as ids.
 */
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.TransactionEngine.Communication;
using System.Collections.Generic;
using System.Threading.Tasks;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;


namespace Dratavo.Connect.ManagementServer.Services;

public interface IAuditLoggingService
{
    /// <summary>
    /// Answers whether an event should be recorded, optionally for a given user id; the argument
    /// defaults to null when the caller names no user.
    /// </summary>
    bool ShouldLog(int? userId = null);
    /// <summary>
    /// Nullable, so code reading it must handle the case where no user id is available.
    /// </summary>
    int? ContextUserId { get; }
    /// <summary>
    /// Returns a single page of event views, with the page chosen by the options, rather than the
    /// whole log.
    /// </summary>
    Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions);
    /// <summary>
    /// A ValueTask, so an implementation may complete without an asynchronous step; await the
    /// result only once.
    /// </summary>
    ValueTask<DBTableStats> GetTableStatsAsync();
    void SecurityRoleCreated(int roleId, SecurityRole role);
    void SecurityRoleRenamed(int roleId, string newValue, string oldValue);
    void SecurityRoleDeleted(int roleId, SecurityRole role);
    /// <summary>
    /// Takes the full new and old permission lists rather than a difference between them, plus the
    /// role name and device group names so the entry can show names next to ids.
    /// </summary>
    void SecurityRolePermissionUpdated(int roleId, IReadOnlyList<RolePermission> newValues, IReadOnlyList<RolePermission> oldValues, string roleName, IList<string> deviceGroupNames);
    /// <summary>
    /// Group ids and group names both arrive as new and old pairs of lists.
    /// </summary>
    void SecurityRoleDeviceGroupsUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues, string roleName, IList<string> newGroupNames, IList<string> oldGroupNames);
    void SecurityRoleDeviceTypesUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues, string roleName);
    /// <summary>
    /// Covers one action on many devices; the previous property values are grouped under an int
    /// key, and each entry holds a string-to-string map of old values.
    /// </summary>
    void DevicePerformAction(Action action, IEnumerable<IDevice> devices, IDictionary<int, Dictionary<string, string>> oldDevicePropertyValues);
    void DeviceUpdateProperties(int deviceId, string deviceName, Action action, IDictionary<string, string> newValues, IDictionary<string, string> oldValues, int? userId = null);
    /// <summary>
    /// One method records both directions: isMoveIn tells which way the devices moved relative to
    /// the group, and isCopy, false by default, marks a copy instead of a move.
    /// </summary>
    void DevicesMoveGroup(IEnumerable<IDevice> devices, int groupId, IDeviceGroup group, bool isMoveIn, bool isCopy = false);
    /// <summary>
    /// Both template ids are nullable, and the renewed flag tells a renewal apart from a first
    /// generation.
    /// </summary>
    void DevicesGenerateCertificate(int deviceId, string deviceName, int certificateId, int? certTemplateId, int? caTemplateId, bool renewed, int? userId = null);
    void DeviceDeployCertificate(int deviceId, string deviceName, int certificateId, int? certTemplateId, int? caTemplateId, int? userId = null);
    void DevicesDeployRootCertificate(IEnumerable<IDevice> devices, int? userId = null);
    /// <summary>
    /// Device ids and device names are passed as two separate lists.
    /// </summary>
    void DeviceDeleteCertificate(IList<int> deviceIds, IList<string> deviceNames);
    void DevicesUnenroll(IList<IDevice> devices);
    void DeviceUpdate(int deviceId, string deviceName, DeviceUpdateInfo newValue, DeviceUpdateInfo oldValue);
    void DeviceRemoteControlAction(IDevice device, ProtocolAdapter pa);
    /// <summary>
    /// Takes only device ids, unlike most device events, which also pass names or device objects.
    /// </summary>
    void DevicesEnrolled(IReadOnlyList<int> devices);
    void DevicesHardDeleted(IReadOnlyList<IDevice> devices);
    void GroupActionPerformed(IDeviceGroup group, IEnumerable<IDevice> devices);
    void DeviceNoteCreated(int noteId, DeviceNote note, string deviceName);
    void DeviceNoteUpdated(int noteId, DeviceNote newValue, DeviceNote oldValue, string deviceName);
    void DeviceNoteDeleted(int noteId, DeviceNote note, string deviceName);
    void GroupCreated(int groupId, DeviceGroup newValue);
    void GroupUpdated(int groupId, DeviceGroup newValue, DeviceGroup oldValue);
    /// <summary>
    /// childGroupIds defaults to null when the caller passes no child group ids.
    /// </summary>
    void GroupDeleted(int groupId, IDeviceGroup oldValue, IList<int> childGroupIds = null);
    void GroupNoteCreated(int noteId, GroupNote note, string groupName);
    void GroupNoteUpdated(int noteId, GroupNote newValue, GroupNote oldValue, string groupName);
    void GroupNoteDeleted(int noteId, GroupNote note, string groupName);
    void XsightTicketCreated(string ticketId, XsightIncident ticket, IEnumerable<string> deviceNames);
    /// <summary>
    /// Takes the ticket id as a plain string together with the new status only; no previous status
    /// is passed.
    /// </summary>
    void XsightTicketStatusUpdated(string ticketIt, string status);
    void RuleCreated(int ruleId, Rule rule);
    /// <summary>
    /// isRename, false by default, lets the same call record a rename as well as a general edit.
    /// </summary>
    void RuleUpdated(int ruleId, Rule newValue, Rule oldValue, bool isRename = false);
    void RulesDeleted(IList<Rule> rules);
    void RuleActiveToggled(int ruleId, Rule rule, bool isActive);
    /// <summary>
    /// importFromFile, false by default, flags a canvas created by import from a file.
    /// </summary>
    void CanvasCreated(int canvasId, Canvas canvas, string deviceTypeName, bool importFromFile = false);
    void CanvasUpdated(int canvasId, Canvas newValue, Canvas oldValue, string deviceTypeName);
    void CanvasDeleted(int canvasId, Canvas canvas, string deviceTypeName);
    void GroupMappingsCreated(List<CreateMultipleGroupMappingsPack> groupMappingsContainer);
    void GroupMappingUpdated(int mapId, PropertyBasedGroupMaping newValue, PropertyBasedGroupMaping oldValue, IList<DeviceType> deviceTypes, string targetGroupName);
    void GroupMappingsDeleted(IList<PropertyBasedGroupMaping> groupMappings);
    void GroupMappingsActiveToggled(IList<PropertyBasedGroupMaping> groupMappings, bool isActive);
    void DeviceTypesActiveToggled(IList<DeviceType> deviceTypes, bool isActive);
    void DeviceTypeDefinitionImported();
    void SystemRootCertificateGenerated(int rootCertId, ConnectCertificate root);
    void SystemRootCertificateImported(int rootCertId, ConnectCertificate root);
    void SystemComponentsCertificateUpdated(int rootCertId, ConnectCertificate root);
    void SystemComponentsCertificateDeployed(int rootCertId, ConnectCertificate root);
    void SystemRootCertificateTriggeredActivation(int rootCertId, ConnectCertificate root);
    void SystemRootCertificatesDeleted(IEnumerable<ConnectCertificate> deletedRootCerts);
    void CATemplateCreated(int caTemplateId, CertificateAuthorityTemplate caTemplate);
    void CATemplateUpdated(int caTemplateId, CertificateAuthorityTemplate newValue, CertificateAuthorityTemplate oldValue);
    void CATemplatesDeleted(IEnumerable<CertificateAuthorityTemplate> caTemplates);
    void CertTemplateCreated(int templateId, CertificateTemplate template);
    void CertTemplateUpdated(int templateId, CertificateTemplate newValue, CertificateTemplate oldValue);
    void CertTemplatesDeleted(IEnumerable<CertificateTemplate> templates);
    void StoredPropertyCreated(int id, StoredProperty property, IEnumerable<string> deviceTypeName);
    void StoredPropertyUpdated(int id, StoredProperty newValue, StoredProperty oldValue, IEnumerable<string> deviceTypeName);
    /// <summary>
    /// Device type names for the deleted properties come in a dictionary keyed by string, with a
    /// list of names per key.
    /// </summary>
    void StoredPropertiesDeleted(List<StoredProperty> properties, Dictionary<string, List<string>> storedPropertyIdToDeviceTypeNamesDict);
    void ProtocolAdapterRenamed(int id, string newValue, string oldValue);
    /// <summary>
    /// roleIsCluster passes a cluster-role flag alongside the deleted adapter.
    /// </summary>
    void ProtocolAdapterDeleted(int id, ProtocolAdapter pa, bool roleIsCluster);
    /// <summary>
    /// Takes an error message along with the new and old version strings, so a start that reports
    /// an error is recorded through the same call.
    /// </summary>
    void ProtocolAdapterVersionUpdateStarted(ProtocolAdapter pa, string newVersion, string oldVersion, string errorMessage);

    void ProtocolActionTriggered(ProtocolActionInvocation invocation, ProtocolAdapter pa, string protocolName);

    void ProtocolInstanceRenamed(int id, string newValue, string oldValue);
    void NetworkInventorySearchStarted(int reportId, string reportName);
    void NetworkInventoryReportCreated(int id, InventoryReport report);
    void NetworkInventoryReportUpdated(int id, InventoryReport newValue, InventoryReport oldValue);
    void NetworkInventoryReportDeleted(int id, InventoryReport report);
    /// <summary>
    /// summary flags a summary export; reportId and reportName are optional and default to null.
    /// </summary>
    void NetworkInventoryExported(DocType docType, bool summary, int? reportId = null, string reportName = null);
    void NetworkInventoryDeviceUpdated(List<InventoryDevice> newValues, List<InventoryDevice> oldValues);
    void NetworkInventoryDeviceDeleted(List<InventoryDevice> devices);
    void NetworkInventoryReportDeviceDeleted(InventoryReport report, List<InventoryDevice> devices);
    void UserCreated(int id, SecurityUser user, IList<string> roleNames);
    void UserUpdated(int id, SecurityUser newValue, SecurityUser oldValue);
    void UserRolesUpdated(int userId, string userName, IList<string> newRoles, IList<string> oldRoles);
    void GroupRolesUpdated(int groupId, string name, IList<string> newRoles, IList<string> oldRoles);
    void UsersDisabled(IList<SecurityUser> users);
    /// <summary>
    /// Takes the user ids as an array and the user objects as a list.
    /// </summary>
    void UserAnonymized(int[] userIds, IList<SecurityUser> users);
    void UserPasswordChanged(int id, string userName);
    /// <summary>
    /// One method covers both outcomes. The defaults describe a successful login with no failures
    /// and no lockout. A failed attempt passes successful as false, the consecutive failure count,
    /// the lockout flag and an optional lockout duration.
    /// </summary>
    void UserLogin(int userId, IdentitySettings identitySettings = null, bool successful = true, int consecutiveFailure = 0, bool isLockedOut = false, int? lockoutDuration = null);
    void UserLogout(int userId, IdentitySettings identitySettings = null);
    void UserUnlocked(int[] userIds, IList<SecurityUser> users);
    void UsersForceLogout(IList<SecurityUser> users);
    void UserPasswordResetRequested(int userId, string userName);
    void UserPasswordResetConfirmed(int userId, string userName);
    void UserPasswordReset(int userId, string userName);
    void FsFileUploaded(string fileName);
    /// <summary>
    /// Identified by a token rather than a file name, unlike the upload and delete events.
    /// </summary>
    void FsFileDownloaded(string token);
    void FsRootDownloaded();
    void FsFileDeleted(IEnumerable<string> fileNames);
    void FsFileRemovalUpdated(FileMetadataUpdateRequest updateRequest);
    void FsFileSentByDeviceAction(IEnumerable<IDevice> devices, IList<string> fsFileNames);
    /// <summary>
    /// Both sequences are optional and default to null.
    /// </summary>
    void SystemLogDownloaded(IEnumerable<int> deviceIds = null, IEnumerable<string> deviceNames = null);
    void ActionConfigurationCreated(int id, ActionConfiguration conf);
    void ActionConfigurationUpdated(int id, ActionConfiguration newValue, ActionConfiguration oldValue);
    void ActionConfigurationsDeleted(IEnumerable<ActionConfiguration> confs);
    /// <summary>
    /// The new value is a typed object while the old value arrives as a JSON string, so callers
    /// pass the previous setting already serialized.
    /// </summary>
    void GlobalSettingsUpdated<T>(string name, T newValue, string oldValueJson);
    /// <summary>
    /// Only the new level is passed; no previous level is recorded through this call.
    /// </summary>
    void LogLevelUpdated(string newLevel);
    void SyslogConfigUpdated(SyslogConfig newValue);
    /// <summary>
    /// Both timeout values are plain ints with no unit in the signature.
    /// </summary>
    void FeLoginTimeoutConfigUpdated(int newValue, int oldValue);
    void ExternalApiClientCreated(int id, ApiClient client);
    void ExternalApiClientUpdated(int id, ApiClient newValue, ApiClient oldValue);
    void ExternalApiClientDeleted(int id, ApiClient client);
    void ExternalApiClientActiveToggled(int id, ApiClient client, bool isActive);
    /// <summary>
    /// Takes no arguments, so it carries no id of the identity provider setting being deactivated.
    /// </summary>
    void IdpAuthSetDeactived();
    void IdpAuthSetActive(int id, IdentitySettings settings);
    void IdpAuthCreated(int id, IdentitySettings settings);
    void IdpAuthUpdated(int id, IdentitySettings newValue, IdentitySettings oldValue);
    void IdpAuthDeleted(int id, IdentitySettings settings);
    void ReportCreated(int id, SavedReportQuery reportInfo);
    void ReportUpdated(int id, SavedReportQuery newValue, SavedReportQuery oldValue);
    void ReportDeleted(int id, SavedReportQuery reportInfo);
    void ReportScheduleCreated(int id, ReportSchedule schedule, string reportName);
    void ReportScheduleUpdated(int id, ReportSchedule newValue, ReportSchedule oldValue, string reportName);
    void ReportScheduleDeleted(int id, ReportSchedule schedule, string reportName);
    void HistoricalDataExported(DocType docType, string reportName = null);
    void DeviceDataExported(DocType docType, IEnumerable<string> deviceNames);
    void AuditLogsExported(DocType docType, bool deletedUserOnly);
    void LdapConnectionCreated(int id, LdapConnectionConfiguration newValue);
    void LdapConnectionUpdated(int id, LdapConnectionConfiguration newValue, LdapConnectionConfiguration oldValue);
    void LdapConnectionDeleted(int id, LdapConnectionConfiguration oldValue);
    /// <summary>
    /// The old value comes first here, unlike the update methods that pass the new value before the
    /// old one, so check the argument order at call sites.
    /// </summary>
    void LdapConnectionActivated(LdapConnectionConfiguration oldValue, LdapConnectionConfiguration newValue);
    void LdapConnectionDeactivated(LdapConnectionConfiguration oldValue);
    void LdapUserImported(SecurityUser importedUser, LdapConnectionConfiguration connection);
    void LdapGroupImported(SecurityGroup importedGroup, LdapConnectionConfiguration connection);
    void UserGroupDeleted(List<SecurityGroup> deletedGroups);
    /// <summary>
    /// Reports a finished bulk import as a success flag with success and failure counts, the acting
    /// user id, and whether the values were for groups.
    /// </summary>
    void BulkImportStoredPropertyValuesCompleted(bool success, int successCount, int failedCount, int userId, bool isForGroups);
    void SavedSearchCreated(int id, SavedSearch savedSearch);
    void SavedSearchUpdated(int id, SavedSearch newValue, SavedSearch oldValue);
    void SavedSearchDeleted(int id, SavedSearch savedSearch);
    void FirmwareMetadataUploaded(FirmwareFileView firmwareFileView);
    void FirmwareMetadataUpdated(int id, FirmwareFileView newValue, FirmwareFileView oldValue);
    /// <summary>
    /// Deleted firmware is passed as two separate sequences, ids and file names.
    /// </summary>
    void FirmwareMetadataDeleted(IEnumerable<int> ids, IEnumerable<string> fileNames);
}

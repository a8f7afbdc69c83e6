/*
 * Declares one service contract with a small query side, which returns paged event views and table
 * statistics, and a large set of void methods, each taking the ids, names and values of one kind
 * of change. Many update members take a new value and an old value side by side, and several take
 * optional user, template or report ids that default to null.
 */
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.ManagementServer.DataStructures.Actions;
using Dratavo.IoT.ManagementServer.DataStructures.AuditLogging;
using Dratavo.IoT.ManagementServer.DataStructures.Certificate;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.GroupMapping;
using Dratavo.IoT.ManagementServer.DataStructures.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.NetworkInventory;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.ScheduleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Dratavo.IoT.ManagementServer.DataStructures.Utility;
using Dratavo.IoT.ManagementServer.DataStructures.SavedSearches;
using Dratavo.IoT.ManagementServer.Services.GroupMappings;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.AuditLogging;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.IoT.TransactionEngine.Communication;
using ProtocolDefinitions = Dratavo.IoT.ProtocolDefinitions.Models;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IAuditLoggingService
{
    /// <summary>
    /// The optional userId defaults to null, so callers may call ShouldLog() without naming a user.
    /// </summary>
    bool ShouldLog(int? userId = null);

    /// <summary>
    /// Nullable, so the property can report that no user id is set.
    /// </summary>
    int? ContextUserId { get; }

    /// <summary>
    /// Returns one page of event views chosen by the page options, wrapped in the PaginatedItems
    /// type.
    /// </summary>
    Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions);

    /// <summary>
    /// Returns a ValueTask, so an implementation may complete synchronously without allocating a
    /// Task.
    /// </summary>
    ValueTask<DBTableStats> GetTableStatsAsync();

    #region Security Role

    void SecurityRoleCreated(int roleId, SecurityRole role);

    /// <summary>
    /// Takes the new name before the old one; the same newValue, oldValue order recurs in later
    /// members such as ProtocolAdapterRenamed and ProtocolInstanceRenamed.
    /// </summary>
    void SecurityRoleRenamed(int roleId, string newValue, string oldValue);

    void SecurityRoleDeleted(int roleId, SecurityRole role);

    /// <summary>
    /// Receives the new and old permissions as read-only lists, plus the role name and the device
    /// group names alongside the role id.
    /// </summary>
    void SecurityRolePermissionUpdated(int roleId, IReadOnlyList<RolePermission> newValues, IReadOnlyList<RolePermission> oldValues, string roleName, IList<string> deviceGroupNames);

    /// <summary>
    /// Group ids come as new and old lists, and the matching new and old group name lists are
    /// passed separately, each pair in new-then-old order.
    /// </summary>
    void SecurityRoleDeviceGroupsUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues, string roleName, IList<string> newGroupNames, IList<string> oldGroupNames);

    void SecurityRoleDeviceTypesUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues, string roleName);

    #endregion

    #region Device

    /// <summary>
    /// oldDevicePropertyValues is keyed by an int, each entry mapping property names to their
    /// previous string values.
    /// </summary>
    void DevicePerformAction(ProtocolDefinitions.Actions.Action action, IEnumerable<IDevice> devices, IDictionary<int, Dictionary<string, string>> oldDevicePropertyValues);

    /// <summary>
    /// userId is optional and defaults to null, the same nullable type as ContextUserId.
    /// </summary>
    void DeviceUpdateProperties(int deviceId, string deviceName, ProtocolDefinitions.Actions.Action action, IDictionary<string, string> newValues, IDictionary<string, string> oldValues, int? userId = null);

    /// <summary>
    /// isMoveIn gives the direction relative to the given group and isCopy defaults to false; both
    /// the group id and the group object are passed.
    /// </summary>
    void DevicesMoveGroup(IEnumerable<IDevice> devices, int groupId, IDeviceGroup group, bool isMoveIn, bool isCopy = false);

    void DevicesGenerateCertificates(IEnumerable<CertificateGenerationData> generationDatas);

    /// <summary>
    /// One overload takes a single generation data object; the next takes a device with its
    /// certificate and two optional template ids that default to null.
    /// </summary>
    void DeviceDeployCertificate(CertificateGenerationData generationData);

    void DeviceDeployCertificate(IDevice device, Certificate cert, int? caTemplateId = null, int? certTemplateId = null);

    void DevicesDeployRootCertificate(IEnumerable<IDevice> devices);

    /// <summary>
    /// Device ids and device names arrive as two separate lists instead of device objects.
    /// </summary>
    void DeviceDeleteCertificate(IList<int> deviceIds, IList<string> deviceNames);

    void DevicesUnenroll(IList<IDevice> devices);

    /// <summary>
    /// Takes new and old DeviceUpdateInfo values together with the device id and name.
    /// </summary>
    void DeviceUpdate(int deviceId, string deviceName, DeviceUpdateInfo newValue, DeviceUpdateInfo oldValue);

    void DeviceRemoteControlAction(IDevice device, ProtocolAdapter pa);

    /// <summary>
    /// Receives only int ids, unlike most device members here, which take IDevice objects.
    /// </summary>
    void DevicesEnrolled(IReadOnlyList<int> devices);

    void DevicesHardDeleted(IReadOnlyList<IDevice> devices);

    void GroupActionPerformed(IDeviceGroup group, IEnumerable<IDevice> devices);

    #endregion

    #region device note

    void DeviceNoteCreated(int noteId, DeviceNote note, string deviceName);

    void DeviceNoteUpdated(int noteId, DeviceNote newValue, DeviceNote oldValue, string deviceName);

    void DeviceNoteDeleted(int noteId, DeviceNote note, string deviceName);

    #endregion

    #region Group

    void GroupCreated(int groupId, DeviceGroup newValue);

    void GroupUpdated(int groupId, DeviceGroup newValue, DeviceGroup oldValue);

    /// <summary>
    /// childGroupIds defaults to null, so callers can omit it; the old value is typed as the
    /// IDeviceGroup interface, not DeviceGroup as in GroupUpdated.
    /// </summary>
    void GroupDeleted(int groupId, IDeviceGroup oldValue, IList<int> childGroupIds = null);

    #endregion

    #region Group Note

    void GroupNoteCreated(int noteId, GroupNote note, string groupName);

    void GroupNoteUpdated(int noteId, GroupNote newValue, GroupNote oldValue, string groupName);

    void GroupNoteDeleted(int noteId, GroupNote note, string groupName);

    #endregion

    #region Xsight Ticket

    /// <summary>
    /// The ticket id is a string rather than an int, and the ticket type is qualified as
    /// WebEntities.XsightIncident to pick that namespace's type.
    /// </summary>
    void XsightTicketCreated(string ticketId, WebEntities.XsightIncident ticket, IEnumerable<string> deviceNames);

    void XsightTicketStatusUpdated(string ticketIt, string status);

    #endregion

    #region Rule

    void RuleCreated(int ruleId, Rule rule);

    /// <summary>
    /// isRename defaults to false, so a plain call reports the update with the flag unset.
    /// </summary>
    void RuleUpdated(int ruleId, Rule newValue, Rule oldValue, bool isRename = false);

    /// <summary>
    /// Takes the deleted rules as a list of whole objects, so one call can cover several rules.
    /// </summary>
    void RulesDeleted(IList<Rule> rules);

    /// <summary>
    /// One member serves both directions of the toggle, with isActive carrying the state.
    /// </summary>
    void RuleActiveToggled(int ruleId, Rule rule, bool isActive);

    #endregion

    #region Canvas

    /// <summary>
    /// importFromFile defaults to false, and the device type name is passed in as text beside the
    /// canvas.
    /// </summary>
    void CanvasCreated(int canvasId, Canvas canvas, string deviceTypeName, bool importFromFile = false);

    void CanvasUpdated(int canvasId, Canvas newValue, Canvas oldValue, string deviceTypeName);

    void CanvasDeleted(int canvasId, Canvas canvas, string deviceTypeName);

    #endregion

    #region Settings

    #region Group Mapping

    /// <summary>
    /// Takes a List of CreateMultipleGroupMappingsPack items, so one call can cover several created
    /// mappings.
    /// </summary>
    void GroupMappingsCreated(List<CreateMultipleGroupMappingsPack> groupMappingsContainer);

    /// <summary>
    /// The device types and the target group name arrive beside the new and old
    /// PropertyBasedGroupMaping values.
    /// </summary>
    void GroupMappingUpdated(int mapId, PropertyBasedGroupMaping newValue, PropertyBasedGroupMaping oldValue, IList<DeviceType> deviceTypes, string targetGroupName);

    void GroupMappingsDeleted(IList<PropertyBasedGroupMaping> groupMappings);

    /// <summary>
    /// Like RuleActiveToggled, one member covers both directions through isActive, here for a whole
    /// list of mappings.
    /// </summary>
    void GroupMappingsActiveToggled(IList<PropertyBasedGroupMaping> groupMappings, bool isActive);

    #endregion

    #region Device Type

    void DeviceTypesActiveToggled(IList<DeviceType> deviceTypes, bool isActive);

    void DeviceTypeDefinitionImported();

    #endregion

    #region DeviceCertificates

    #region System Root Certificate

    /// <summary>
    /// Root certificate members from here through SystemRootCertificateTriggeredActivation share
    /// one shape: a root id and a ConnectCertificate.
    /// </summary>
    void SystemRootCertificateGenerated(int rootCertId, ConnectCertificate root);

    void SystemRootCertificateImported(int rootCertId, ConnectCertificate root);

    void SystemComponentsCertificateUpdated(int rootCertId, ConnectCertificate root);

    void SystemComponentsCertificateDeployed(int rootCertId, ConnectCertificate root);

    void SystemRootCertificateTriggeredActivation(int rootCertId, ConnectCertificate root);

    /// <summary>
    /// Unlike the members above, it takes only the certificates, with no separate id.
    /// </summary>
    void SystemRootCertificatesDeleted(IEnumerable<ConnectCertificate> deletedRootCerts);

    #endregion

    #region System CA Templates

    void CATemplateCreated(int caTemplateId, CertificateAuthorityTemplate caTemplate);

    void CATemplateUpdated(int caTemplateId, CertificateAuthorityTemplate newValue, CertificateAuthorityTemplate oldValue);

    void CATemplatesDeleted(IEnumerable<CertificateAuthorityTemplate> caTemplates);

    #endregion

    #region Cert Templates

    void CertTemplateCreated(int templateId, CertificateTemplate template);

    void CertTemplateUpdated(int templateId, CertificateTemplate newValue, CertificateTemplate oldValue);

    void CertTemplatesDeleted(IEnumerable<CertificateTemplate> templates);

    #endregion

    #endregion

    #region StoredProperty

    /// <summary>
    /// deviceTypeName is a sequence of names, not a single string.
    /// </summary>
    void StoredPropertyCreated(int id, StoredProperty property, IEnumerable<string> deviceTypeName);

    void StoredPropertyUpdated(int id, StoredProperty newValue, StoredProperty oldValue, IEnumerable<string> deviceTypeName);

    /// <summary>
    /// Device type names per stored property come through a dictionary with string keys and lists
    /// of names as values.
    /// </summary>
    void StoredPropertiesDeleted(List<StoredProperty> properties, Dictionary<string, List<string>> storedPropertyIdToDeviceTypeNamesDict);

    #endregion

    #region Protocol Adapters

    void ProtocolAdapterRenamed(int id, string newValue, string oldValue);

    /// <summary>
    /// roleIsCluster is a required bool with no default.
    /// </summary>
    void ProtocolAdapterDeleted(int id, ProtocolAdapter pa, bool roleIsCluster);

    /// <summary>
    /// Both versions are strings, and errorMessage is passed in with them.
    /// </summary>
    void ProtocolAdapterVersionUpdateStarted(ProtocolAdapter pa, string newVersion, string oldVersion, string errorMessage);

    void ProtocolActionTriggered(ProtocolActionInvocation invocation, ProtocolAdapter pa, string protocolName);

    #endregion

    #region Protocol Instance

    void ProtocolInstanceRenamed(int id, string newValue, string oldValue);

    #endregion

    #region Network Inventory

    void NetworkInventorySearchStarted(int reportId, string reportName);

    #endregion

    #endregion

    #region Network Inventory Report

    void NetworkInventoryReportCreated(int id, InventoryReport report);

    void NetworkInventoryReportUpdated(int id, InventoryReport newValue, InventoryReport oldValue);

    void NetworkInventoryReportDeleted(int id, InventoryReport report);

    /// <summary>
    /// reportId and reportName default to null, so an export need not name a saved report;
    /// summaryOnly is required.
    /// </summary>
    void NetworkInventoryExported(DocType docType, bool summaryOnly, int? reportId = null, string reportName = null);

    #endregion

    #region Network Inventory Device

    /// <summary>
    /// New and old devices are separate List arguments; the signature itself does not pair their
    /// items.
    /// </summary>
    void NetworkInventoryDeviceUpdated(List<InventoryDevice> newValues, List<InventoryDevice> oldValues);

    void NetworkInventoryDeviceDeleted(List<InventoryDevice> devices);

    /// <summary>
    /// Takes the report together with its devices, unlike NetworkInventoryDeviceDeleted, which
    /// takes devices alone.
    /// </summary>
    void NetworkInventoryReportDeviceDeleted(InventoryReport report, List<InventoryDevice> devices);

    #endregion

    #region User

    void UserCreated(int id, SecurityUser user, IList<string> roleNames);

    void UserUpdated(int id, SecurityUser newValue, SecurityUser oldValue);

    void UserRolesUpdated(int userId, string userName, IList<string> newRoles, IList<string> oldRoles);

    void GroupRolesUpdated(int groupId, string name, IList<string> newRoles, IList<string> oldRoles);

    void UsersDisabled(IList<SecurityUser> users);

    /// <summary>
    /// Ids come as an int array and users as a list; UserUnlocked uses the same pairing.
    /// </summary>
    void UserAnonymized(int[] userIds, IList<SecurityUser> users);

    void UserPasswordChanged(int id, string userName);

    /// <summary>
    /// Every parameter after userId is optional: identitySettings null, successful true,
    /// consecutiveFailure 0, isLockedOut false, lockoutDuration null. A bare UserLogin(5) thus
    /// reports a successful login with zero failures and no lockout.
    /// </summary>
    void UserLogin(int userId, IdentitySettings identitySettings = null, bool successful = true, int consecutiveFailure = 0, bool isLockedOut = false, int? lockoutDuration = null);

    /// <summary>
    /// identitySettings defaults to null, as in UserLogin.
    /// </summary>
    void UserLogout(int userId, IdentitySettings identitySettings = null);

    void UserUnlocked(int[] userIds, IList<SecurityUser> users);

    void UserPasswordResetRequested(int userId, string userName);

    void UserPasswordResetConfirmed(int userId, string userName);

    void UserPasswordReset(int userId, string userName);

    #endregion

    #region FileStore

    void FsFileUploaded(string fileName);

    /// <summary>
    /// Receives a token string, not a file name as FsFileUploaded does.
    /// </summary>
    void FsFileDownloaded(string token);

    void FsRootDownloaded();

    void FsFileDeleted(IEnumerable<string> fileNames);

    /// <summary>
    /// Takes the whole FileMetadataUpdateRequest rather than separate new and old values.
    /// </summary>
    void FsFileRemovalUpdated(FileMetadataUpdateRequest updateRequest);

    /// <summary>
    /// Devices and file names come as separate collections.
    /// </summary>
    void FsFileSentByDeviceAction(IEnumerable<IDevice> devices, IList<string> fsFileNames);

    #endregion

    #region System log

    /// <summary>
    /// Both parameters default to null, so a call with no arguments passes neither ids nor names.
    /// </summary>
    void SystemLogDownloaded(IEnumerable<int> deviceIds = null, IEnumerable<string> deviceNames = null);

    #endregion

    #region Action Configuration

    void ActionConfigurationCreated(int id, ActionConfiguration conf);

    void ActionConfigurationUpdated(int id, ActionConfiguration newValue, ActionConfiguration oldValue);

    void ActionConfigurationsDeleted(IEnumerable<ActionConfiguration> confs);

    #endregion

    #region Global Settings

    /// <summary>
    /// Generic over the new value type T, while the old value arrives as a JSON string; with T as
    /// int, newValue might be 30 and oldValueJson "20".
    /// </summary>
    void GlobalSettingsUpdated<T>(string name, T newValue, string oldValueJson);

    /// <summary>
    /// LogLevelUpdated and SyslogConfigUpdated take only the new value, with no old value to
    /// compare.
    /// </summary>
    void LogLevelUpdated(string newLevel);

    void SyslogConfigUpdated(SyslogConfig newValue);

    /// <summary>
    /// Both values are ints, new first.
    /// </summary>
    void FeLoginTimeoutConfigUpdated(int newValue, int oldValue);

    #endregion

    #region External Api Client

    void ExternalApiClientCreated(int id, ApiClient client);

    void ExternalApiClientUpdated(int id, ApiClient newValue, ApiClient oldValue);

    void ExternalApiClientDeleted(int id, ApiClient client);

    void ExternalApiClientActiveToggled(int id, ApiClient client, bool isActive);

    #endregion

    #region IDP & AD Settings

    /// <summary>
    /// Takes no id or settings, unlike IdpAuthSetActive just below.
    /// </summary>
    void IdpAuthSetDeactived();

    void IdpAuthSetActive(int id, IdentitySettings settings);

    void IdpAuthCreated(int id, IdentitySettings settings);

    void IdpAuthUpdated(int id, IdentitySettings newValue, IdentitySettings oldValue);

    void IdpAuthDeleted(int id, IdentitySettings settings);

    #endregion

    #region Reports

    void ReportCreated(int id, SavedReportQuery reportInfo);

    void ReportUpdated(int id, SavedReportQuery newValue, SavedReportQuery oldValue);

    void ReportDeleted(int id, SavedReportQuery reportInfo);

    void ReportScheduleCreated(int id, ReportSchedule schedule, string reportName);

    void ReportScheduleUpdated(int id, ReportSchedule newValue, ReportSchedule oldValue, string reportName);

    void ReportScheduleDeleted(int id, ReportSchedule schedule, string reportName);

    /// <summary>
    /// reportName defaults to null.
    /// </summary>
    void HistoricalDataExported(DocType docType, string reportName = null);

    void DeviceDataExported(DocType docType, IEnumerable<string> deviceNames);
    /// <summary>
    /// deletedUserOnly is a required bool with no default.
    /// </summary>
    void AuditLogsExported(DocType docType, bool deletedUserOnly);

    #endregion

    #region LDAP

    void LdapConnectionCreated(int id, LdapConnectionConfiguration newValue);

    void LdapConnectionUpdated(int id, LdapConnectionConfiguration newValue, LdapConnectionConfiguration oldValue);

    void LdapConnectionDeleted(int id, LdapConnectionConfiguration oldValue);

    /// <summary>
    /// Unlike most update members here, the old configuration comes before the new one, so swapping
    /// the two arguments still compiles.
    /// </summary>
    void LdapConnectionActivated(LdapConnectionConfiguration oldValue, LdapConnectionConfiguration newValue);

    /// <summary>
    /// Takes only the previous configuration.
    /// </summary>
    void LdapConnectionDeactivated(LdapConnectionConfiguration oldValue);

    void LdapUserImported(SecurityUser importedUser, LdapConnectionConfiguration connection);

    void LdapGroupImported(SecurityGroup importedGroup, LdapConnectionConfiguration connection);

    /// <summary>
    /// Takes a List of groups, so one call can cover several deleted groups.
    /// </summary>
    void UserGroupDeleted(List<SecurityGroup> deletedGroups);

    #endregion

    #region Configurations
    /// <summary>
    /// Takes userId explicitly as a required int, alongside the success flag and the success and
    /// failure counts.
    /// </summary>
    void BulkImportStoredPropertyValuesCompleted(bool success, int successCount, int failedCount, int userId);
    #endregion

    #region Saved Search
    void SavedSearchCreated(int id, SavedSearch savedSearch);
    void SavedSearchUpdated(int id, SavedSearch newValue, SavedSearch oldValue);
    void SavedSearchDeleted(int id, SavedSearch savedSearch);
    #endregion

    #region DeviceFirmware
    void FirmwareMetadataUploaded(FirmwareFileView firmwareFileView);
    void FirmwareMetadataUpdated(int id, FirmwareFileView newValue, FirmwareFileView oldValue);
    /// <summary>
    /// Ids and file names come as two separate sequences.
    /// </summary>
    void FirmwareMetadataDeleted(IEnumerable<int> ids, IEnumerable<string> fileNames);
    #endregion
}

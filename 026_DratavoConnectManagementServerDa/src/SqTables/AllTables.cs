/*
 * Creates SqExpress table objects for 105 database tables, either one at a time through factory
 * methods or all together through two array builders. Each table has a pair of factories: one
 * passes the caller's Alias to the table constructor, and the other passes Alias.Auto.
 * BuildAllTableList calls the first kind with Alias.Empty, and BuildAllAliasedTableList calls the
 * second kind. Both name the same tables in the same order. StaticList holds one unaliased set,
 * built during type initialization and shared by every reader, while every factory call returns a
 * new object.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
	/// <summary>
	/// Has no instance state. The only shared data is StaticList. A caller gets an object of its
	/// own only from a factory or a Build method. Adding a table means adding its two factories and
	/// putting it at the same position in both array literals, so that index i keeps naming the
	/// same table type in each.
	/// </summary>
	public static class AllTables
    {
        /// <summary>
        /// Set once during type initialization, before StaticList is first read, so that first read
        /// constructs every table in the list. Array.AsReadOnly wraps the array without copying it,
        /// and the array is never stored anywhere else, so the entries cannot be replaced
        /// afterwards. However, the same table objects are handed to every reader. If any table
        /// constructor throws here, reads of StaticList throw TypeInitializationException from then
        /// on.
        /// </summary>
        public static readonly IReadOnlyList<SqExpress.TableBase> StaticList = global::System.Array.AsReadOnly(BuildAllTableList());

	    /// <summary>
	    /// Returns a new array of new table objects on every call. Each object is built with
	    /// Alias.Empty, so SqExpress refers to it by its own table name with no alias. The caller
	    /// owns the array and may reorder or change it without affecting StaticList or other
	    /// callers' results.
	    /// </summary>
	    public static SqExpress.TableBase[] BuildAllTableList()
        {
            // The order is fixed and is not alphabetical: the two migration-history tables, for
            // example, sit between GetSmsLimitInfoes and GetCloudLinkAgents. Any code that indexes
            // into this result or into StaticList depends on this exact sequence.
            return [GetActivities(SqExpress.Alias.Empty), GetActivityActions(SqExpress.Alias.Empty), GetActivityArtefacts(SqExpress.Alias.Empty), GetActivityExecutions(SqExpress.Alias.Empty), GetActivityInitiators(SqExpress.Alias.Empty), GetActivityTargets(SqExpress.Alias.Empty), GetApiClients(SqExpress.Alias.Empty), GetApplicationConfigs(SqExpress.Alias.Empty), GetAutoEnrollmentSchedules(SqExpress.Alias.Empty), GetAutoNameIncrementers(SqExpress.Alias.Empty), GetBranding(SqExpress.Alias.Empty), GetCertificateHistories(SqExpress.Alias.Empty), GetClusterManagementServerBoss(SqExpress.Alias.Empty), GetConnectCertificates(SqExpress.Alias.Empty), GetDataEncryptionKeys(SqExpress.Alias.Empty), GetDataFromDevice(SqExpress.Alias.Empty), GetDeviceGroupClosure(SqExpress.Alias.Empty), GetDeviceImages(SqExpress.Alias.Empty), GetDeviceTypeClosure(SqExpress.Alias.Empty), GetFeatureToggles(SqExpress.Alias.Empty), GetLicenses(SqExpress.Alias.Empty), GetMacroCounterRanges(SqExpress.Alias.Empty), GetMigrateStateToEAV(SqExpress.Alias.Empty), GetProductInformations(SqExpress.Alias.Empty), GetSavedSearches(SqExpress.Alias.Empty), GetSettings(SqExpress.Alias.Empty), GetSmsLimitInfoes(SqExpress.Alias.Empty), GetCustomMigrationHistory(SqExpress.Alias.Empty), GetEFMigrationsHistory(SqExpress.Alias.Empty), GetCloudLinkAgents(SqExpress.Alias.Empty), GetLdapConnectionConfigurations(SqExpress.Alias.Empty), GetProtocolAdapters(SqExpress.Alias.Empty), GetProtocolDefinitions(SqExpress.Alias.Empty), GetProtocolToProtocolAdapters(SqExpress.Alias.Empty), GetSecurityUsers(SqExpress.Alias.Empty), GetCertificateAuthorityTemplates(SqExpress.Alias.Empty), GetDeviceTypes(SqExpress.Alias.Empty), GetProtocolInstances(SqExpress.Alias.Empty), GetRuleTypeEnumDetails(SqExpress.Alias.Empty), GetCertificateTemplates(SqExpress.Alias.Empty), GetDeviceGroups(SqExpress.Alias.Empty), GetDevices(SqExpress.Alias.Empty), GetRules(SqExpress.Alias.Empty), GetStoredProperties(SqExpress.Alias.Empty), GetActionConfiguration(SqExpress.Alias.Empty), GetCanvas(SqExpress.Alias.Empty), GetCertificates(SqExpress.Alias.Empty), GetClusterComponentsHealthState(SqExpress.Alias.Empty), GetClusterManagementServers(SqExpress.Alias.Empty), GetDeviceStateProperties(SqExpress.Alias.Empty), GetFirmwareFiles(SqExpress.Alias.Empty), GetIdentitySettings(SqExpress.Alias.Empty), GetInventoryDevices(SqExpress.Alias.Empty), GetInventoryReports(SqExpress.Alias.Empty), GetPermissions(SqExpress.Alias.Empty), GetPropertyBasedGroupMapings(SqExpress.Alias.Empty), GetSavedReportQueries(SqExpress.Alias.Empty), GetSecurityGroups(SqExpress.Alias.Empty), GetSecurityRoles(SqExpress.Alias.Empty), GetSlackMessageTemplates(SqExpress.Alias.Empty), GetStoredPropertyDeviceGroupAttributes(SqExpress.Alias.Empty), GetActionConfigurationDeviceType(SqExpress.Alias.Empty), GetApiClientPermissions(SqExpress.Alias.Empty), GetApiRefreshTokens(SqExpress.Alias.Empty), GetCanvasDeviceGroups(SqExpress.Alias.Empty), GetCloudLinkAgentCertificates(SqExpress.Alias.Empty), GetClusterComponentsHealthCertificatesData(SqExpress.Alias.Empty), GetClusterManagementServerConnectedPas(SqExpress.Alias.Empty), GetDeviceInDeviceGroups(SqExpress.Alias.Empty), GetDeviceNotes(SqExpress.Alias.Empty), GetDeviceStateValues(SqExpress.Alias.Empty), GetDeviceStatusFlagHistories(SqExpress.Alias.Empty), GetDeviceToApiDeviceIds(SqExpress.Alias.Empty), GetDeviceToCertificates(SqExpress.Alias.Empty), GetDeviceTypeInGroupMappings(SqExpress.Alias.Empty), GetEmailTemplates(SqExpress.Alias.Empty), GetFirmwareFileToDeviceTypes(SqExpress.Alias.Empty), GetFirmwareFileToModels(SqExpress.Alias.Empty), GetGraphApiClients(SqExpress.Alias.Empty), GetGroupMappingsCustomAttributes(SqExpress.Alias.Empty), GetGroupNotes(SqExpress.Alias.Empty), GetInventoryReportDevices(SqExpress.Alias.Empty), GetInventoryReportProtocolAdapterConfigs(SqExpress.Alias.Empty), GetInventoryReportWarnings(SqExpress.Alias.Empty), GetLdapConfigurationAttributes(SqExpress.Alias.Empty), GetProtocolToDeviceTypes(SqExpress.Alias.Empty), GetRegistryServiceFetches(SqExpress.Alias.Empty), GetReportSchedules(SqExpress.Alias.Empty), GetRolePermissions(SqExpress.Alias.Empty), GetSMSTemplates(SqExpress.Alias.Empty), GetSavedReportQueryColumns(SqExpress.Alias.Empty), GetSavedReportQueryToDeviceIds(SqExpress.Alias.Empty), GetSavedReportQueryToDeviceTypeIds(SqExpress.Alias.Empty), GetSavedReportQueryToGroupIds(SqExpress.Alias.Empty), GetScheduledDeleteItems(SqExpress.Alias.Empty), GetSecurityRoleDeviceGroups(SqExpress.Alias.Empty), GetSecurityRoleDeviceTypes(SqExpress.Alias.Empty), GetSecurityRoleGroups(SqExpress.Alias.Empty), GetSecurityUserGroups(SqExpress.Alias.Empty), GetSecurityUserIdpSessionIndexes(SqExpress.Alias.Empty), GetSecurityUserRoles(SqExpress.Alias.Empty), GetStoredPropertyDeviceGroupValues(SqExpress.Alias.Empty), GetStoredPropertyDeviceTypes(SqExpress.Alias.Empty), GetStoredPropertyExpressions(SqExpress.Alias.Empty), GetUserPreferences(SqExpress.Alias.Empty)];
		}

        /// <summary>
        /// Covers the same tables in the same order as BuildAllTableList, but calls the
        /// parameterless factories. Every object therefore carries Alias.Auto, and SqExpress
        /// generates its alias when a query is rendered. Each call yields new instances, so two
        /// calls give two independent sets, for example to join a table from the first set against
        /// the same table from the second.
        /// </summary>
        public static SqExpress.TableBase[] BuildAllAliasedTableList()
        {
            // Each entry matches the entry at the same index in BuildAllTableList. When a table is
            // added or removed, both literals need the same edit, or lookups by position return
            // different table types from the two arrays.
            return [GetActivities(), GetActivityActions(), GetActivityArtefacts(), GetActivityExecutions(), GetActivityInitiators(), GetActivityTargets(), GetApiClients(), GetApplicationConfigs(), GetAutoEnrollmentSchedules(), GetAutoNameIncrementers(), GetBranding(), GetCertificateHistories(), GetClusterManagementServerBoss(), GetConnectCertificates(), GetDataEncryptionKeys(), GetDataFromDevice(), GetDeviceGroupClosure(), GetDeviceImages(), GetDeviceTypeClosure(), GetFeatureToggles(), GetLicenses(), GetMacroCounterRanges(), GetMigrateStateToEAV(), GetProductInformations(), GetSavedSearches(), GetSettings(), GetSmsLimitInfoes(), GetCustomMigrationHistory(), GetEFMigrationsHistory(), GetCloudLinkAgents(), GetLdapConnectionConfigurations(), GetProtocolAdapters(), GetProtocolDefinitions(), GetProtocolToProtocolAdapters(), GetSecurityUsers(), GetCertificateAuthorityTemplates(), GetDeviceTypes(), GetProtocolInstances(), GetRuleTypeEnumDetails(), GetCertificateTemplates(), GetDeviceGroups(), GetDevices(), GetRules(), GetStoredProperties(), GetActionConfiguration(), GetCanvas(), GetCertificates(), GetClusterComponentsHealthState(), GetClusterManagementServers(), GetDeviceStateProperties(), GetFirmwareFiles(), GetIdentitySettings(), GetInventoryDevices(), GetInventoryReports(), GetPermissions(), GetPropertyBasedGroupMapings(), GetSavedReportQueries(), GetSecurityGroups(), GetSecurityRoles(), GetSlackMessageTemplates(), GetStoredPropertyDeviceGroupAttributes(), GetActionConfigurationDeviceType(), GetApiClientPermissions(), GetApiRefreshTokens(), GetCanvasDeviceGroups(), GetCloudLinkAgentCertificates(), GetClusterComponentsHealthCertificatesData(), GetClusterManagementServerConnectedPas(), GetDeviceInDeviceGroups(), GetDeviceNotes(), GetDeviceStateValues(), GetDeviceStatusFlagHistories(), GetDeviceToApiDeviceIds(), GetDeviceToCertificates(), GetDeviceTypeInGroupMappings(), GetEmailTemplates(), GetFirmwareFileToDeviceTypes(), GetFirmwareFileToModels(), GetGraphApiClients(), GetGroupMappingsCustomAttributes(), GetGroupNotes(), GetInventoryReportDevices(), GetInventoryReportProtocolAdapterConfigs(), GetInventoryReportWarnings(), GetLdapConfigurationAttributes(), GetProtocolToDeviceTypes(), GetRegistryServiceFetches(), GetReportSchedules(), GetRolePermissions(), GetSMSTemplates(), GetSavedReportQueryColumns(), GetSavedReportQueryToDeviceIds(), GetSavedReportQueryToDeviceTypeIds(), GetSavedReportQueryToGroupIds(), GetScheduledDeleteItems(), GetSecurityRoleDeviceGroups(), GetSecurityRoleDeviceTypes(), GetSecurityRoleGroups(), GetSecurityUserGroups(), GetSecurityUserIdpSessionIndexes(), GetSecurityUserRoles(), GetStoredPropertyDeviceGroupValues(), GetStoredPropertyDeviceTypes(), GetStoredPropertyExpressions(), GetUserPreferences()];
		}

	    /// <summary>
	    /// Passes the caller's alias unchanged into a new TblActivities. This gives an unaliased
	    /// table with Alias.Empty, as BuildAllTableList uses, or an automatically aliased one with
	    /// Alias.Auto. The concrete return type keeps members declared on TblActivities reachable,
	    /// whereas the Build arrays expose each entry only as TableBase.
	    /// </summary>
	    public static TblActivities GetActivities(SqExpress.Alias alias)
        {
            return new TblActivities(alias);
        }

        /// <summary>
        /// Equivalent to GetActivities(SqExpress.Alias.Auto). Every table here has a parameterless
        /// twin like this one, and BuildAllAliasedTableList is made entirely of these twins,
        /// starting with this one at index 0.
        /// </summary>
        public static TblActivities GetActivities()
        {
            return new TblActivities(SqExpress.Alias.Auto);
        }
        public static TblActivityActions GetActivityActions(SqExpress.Alias alias)
        {
            return new TblActivityActions(alias);
        }

        /// <summary>
        /// Nothing is cached. Each call builds a new TblActivityActions with its own Alias.Auto, so
        /// two calls give two objects that SqExpress aliases separately when both appear in one
        /// query.
        /// </summary>
        public static TblActivityActions GetActivityActions()
        {
            return new TblActivityActions(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 2 in both Build arrays. The alias goes straight to the constructor with no checks
        /// here, so the TblActivityArtefacts constructor alone decides what any alias value
        /// produces.
        /// </summary>
        public static TblActivityArtefacts GetActivityArtefacts(SqExpress.Alias alias)
        {
            return new TblActivityArtefacts(alias);
        }

        public static TblActivityArtefacts GetActivityArtefacts()
        {
            return new TblActivityArtefacts(SqExpress.Alias.Auto);
        }
        public static TblActivityExecutions GetActivityExecutions(SqExpress.Alias alias)
        {
            return new TblActivityExecutions(alias);
        }

        /// <summary>
        /// Returns an object separate from the TblActivityExecutions held in StaticList. The
        /// StaticList copy is unaliased and shared, while this one is new and carries an automatic
        /// alias.
        /// </summary>
        public static TblActivityExecutions GetActivityExecutions()
        {
            return new TblActivityExecutions(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Suits a query that needs a specific alias for TblActivityInitiators rather than a
        /// generated one. The parameterless overload below fixes the alias to Alias.Auto.
        /// </summary>
        public static TblActivityInitiators GetActivityInitiators(SqExpress.Alias alias)
        {
            return new TblActivityInitiators(alias);
        }

        public static TblActivityInitiators GetActivityInitiators()
        {
            return new TblActivityInitiators(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 5, the last of the six Activity tables that open both Build arrays. The entries
        /// that follow continue with GetApiClients and GetApplicationConfigs.
        /// </summary>
        public static TblActivityTargets GetActivityTargets(SqExpress.Alias alias)
        {
            return new TblActivityTargets(alias);
        }

        public static TblActivityTargets GetActivityTargets()
        {
            return new TblActivityTargets(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// The factories appear in the same order as the Build arrays, so a table's pair sits at
        /// the position its entry has there. GetApiClients follows the Activity block in both.
        /// </summary>
        public static TblApiClients GetApiClients(SqExpress.Alias alias)
        {
            return new TblApiClients(alias);
        }

        public static TblApiClients GetApiClients()
        {
            return new TblApiClients(SqExpress.Alias.Auto);
        }
        public static TblApplicationConfigs GetApplicationConfigs(SqExpress.Alias alias)
        {
            return new TblApplicationConfigs(alias);
        }

        /// <summary>
        /// A query that refers to this table twice can call this overload twice. Each resulting
        /// TblApplicationConfigs carries its own generated alias, so the two references do not
        /// share one name.
        /// </summary>
        public static TblApplicationConfigs GetApplicationConfigs()
        {
            return new TblApplicationConfigs(SqExpress.Alias.Auto);
        }
        public static TblAutoEnrollmentSchedules GetAutoEnrollmentSchedules(SqExpress.Alias alias)
        {
            return new TblAutoEnrollmentSchedules(alias);
        }

        public static TblAutoEnrollmentSchedules GetAutoEnrollmentSchedules()
        {
            return new TblAutoEnrollmentSchedules(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Passing Alias.Empty gives the same kind of object as the TblAutoNameIncrementers entry
        /// from BuildAllTableList. It is a new one owned by the caller, not the shared StaticList
        /// instance.
        /// </summary>
        public static TblAutoNameIncrementers GetAutoNameIncrementers(SqExpress.Alias alias)
        {
            return new TblAutoNameIncrementers(alias);
        }

        public static TblAutoNameIncrementers GetAutoNameIncrementers()
        {
            return new TblAutoNameIncrementers(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblBranding is index 10 in both arrays. Because the order is not alphabetical, a table's
        /// position has to be found by counting in the array literal, not guessed from its name.
        /// </summary>
        public static TblBranding GetBranding(SqExpress.Alias alias)
        {
            return new TblBranding(alias);
        }

        public static TblBranding GetBranding()
        {
            return new TblBranding(SqExpress.Alias.Auto);
        }
        public static TblCertificateHistories GetCertificateHistories(SqExpress.Alias alias)
        {
            return new TblCertificateHistories(alias);
        }

        public static TblCertificateHistories GetCertificateHistories()
        {
            return new TblCertificateHistories(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 12 in both arrays, far from GetClusterManagementServers at index 48. Despite the
        /// similar names, each table has its own type and its own pair of factories.
        /// </summary>
        public static TblClusterManagementServerBoss GetClusterManagementServerBoss(SqExpress.Alias alias)
        {
            return new TblClusterManagementServerBoss(alias);
        }

        public static TblClusterManagementServerBoss GetClusterManagementServerBoss()
        {
            return new TblClusterManagementServerBoss(SqExpress.Alias.Auto);
        }
        public static TblConnectCertificates GetConnectCertificates(SqExpress.Alias alias)
        {
            return new TblConnectCertificates(alias);
        }

        public static TblConnectCertificates GetConnectCertificates()
        {
            return new TblConnectCertificates(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 14 in both arrays. The factory only calls the constructor, so whatever work the
        /// TblDataEncryptionKeys constructor does happens on every call here, and once more for
        /// StaticList at type initialization.
        /// </summary>
        public static TblDataEncryptionKeys GetDataEncryptionKeys(SqExpress.Alias alias)
        {
            return new TblDataEncryptionKeys(alias);
        }

        public static TblDataEncryptionKeys GetDataEncryptionKeys()
        {
            return new TblDataEncryptionKeys(SqExpress.Alias.Auto);
        }
        public static TblDataFromDevice GetDataFromDevice(SqExpress.Alias alias)
        {
            return new TblDataFromDevice(alias);
        }

        public static TblDataFromDevice GetDataFromDevice()
        {
            return new TblDataFromDevice(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblDeviceGroupClosure is a different type from TblDeviceGroups returned by
        /// GetDeviceGroups. It sits much earlier in the arrays, at index 16 against index 40.
        /// </summary>
        public static TblDeviceGroupClosure GetDeviceGroupClosure(SqExpress.Alias alias)
        {
            return new TblDeviceGroupClosure(alias);
        }

        public static TblDeviceGroupClosure GetDeviceGroupClosure()
        {
            return new TblDeviceGroupClosure(SqExpress.Alias.Auto);
        }
        public static TblDeviceImages GetDeviceImages(SqExpress.Alias alias)
        {
            return new TblDeviceImages(alias);
        }

        public static TblDeviceImages GetDeviceImages()
        {
            return new TblDeviceImages(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// As with GetDeviceGroupClosure, TblDeviceTypeClosure comes before TblDeviceTypes in both
        /// arrays, at index 18 against index 36.
        /// </summary>
        public static TblDeviceTypeClosure GetDeviceTypeClosure(SqExpress.Alias alias)
        {
            return new TblDeviceTypeClosure(alias);
        }

        public static TblDeviceTypeClosure GetDeviceTypeClosure()
        {
            return new TblDeviceTypeClosure(SqExpress.Alias.Auto);
        }
        public static TblFeatureToggles GetFeatureToggles(SqExpress.Alias alias)
        {
            return new TblFeatureToggles(alias);
        }

        public static TblFeatureToggles GetFeatureToggles()
        {
            return new TblFeatureToggles(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Returns an object distinct from the TblLicenses in StaticList, so the caller can hold
        /// and use it apart from that shared instance.
        /// </summary>
        public static TblLicenses GetLicenses(SqExpress.Alias alias)
        {
            return new TblLicenses(alias);
        }

        public static TblLicenses GetLicenses()
        {
            return new TblLicenses(SqExpress.Alias.Auto);
        }
        public static TblMacroCounterRanges GetMacroCounterRanges(SqExpress.Alias alias)
        {
            return new TblMacroCounterRanges(alias);
        }

        public static TblMacroCounterRanges GetMacroCounterRanges()
        {
            return new TblMacroCounterRanges(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblMigrateStateToEAV is index 22. Its name is used the same way in both arrays and in
        /// this pair, so renaming the type means updating both factories and both array literals.
        /// </summary>
        public static TblMigrateStateToEAV GetMigrateStateToEAV(SqExpress.Alias alias)
        {
            return new TblMigrateStateToEAV(alias);
        }

        public static TblMigrateStateToEAV GetMigrateStateToEAV()
        {
            return new TblMigrateStateToEAV(SqExpress.Alias.Auto);
        }
        public static TblProductInformations GetProductInformations(SqExpress.Alias alias)
        {
            return new TblProductInformations(alias);
        }

        public static TblProductInformations GetProductInformations()
        {
            return new TblProductInformations(SqExpress.Alias.Auto);
        }
        public static TblSavedSearches GetSavedSearches(SqExpress.Alias alias)
        {
            return new TblSavedSearches(alias);
        }

        public static TblSavedSearches GetSavedSearches()
        {
            return new TblSavedSearches(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 25 in both arrays. BuildAllAliasedTableList places the parameterless GetSettings
        /// below at the same index.
        /// </summary>
        public static TblSettings GetSettings(SqExpress.Alias alias)
        {
            return new TblSettings(alias);
        }

        public static TblSettings GetSettings()
        {
            return new TblSettings(SqExpress.Alias.Auto);
        }
        public static TblSmsLimitInfoes GetSmsLimitInfoes(SqExpress.Alias alias)
        {
            return new TblSmsLimitInfoes(alias);
        }

        public static TblSmsLimitInfoes GetSmsLimitInfoes()
        {
            return new TblSmsLimitInfoes(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblCustomMigrationHistory and TblEFMigrationsHistory, at indexes 27 and 28, break the
        /// alphabetical run. They follow GetSmsLimitInfoes and come before GetCloudLinkAgents, both
        /// in the arrays and in the layout of the factories.
        /// </summary>
        public static TblCustomMigrationHistory GetCustomMigrationHistory(SqExpress.Alias alias)
        {
            return new TblCustomMigrationHistory(alias);
        }

        public static TblCustomMigrationHistory GetCustomMigrationHistory()
        {
            return new TblCustomMigrationHistory(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Returns a new TblEFMigrationsHistory on every call. Only the unaliased instance at index
        /// 28 of StaticList is shared between callers.
        /// </summary>
        public static TblEFMigrationsHistory GetEFMigrationsHistory(SqExpress.Alias alias)
        {
            return new TblEFMigrationsHistory(alias);
        }

        public static TblEFMigrationsHistory GetEFMigrationsHistory()
        {
            return new TblEFMigrationsHistory(SqExpress.Alias.Auto);
        }
        public static TblCloudLinkAgents GetCloudLinkAgents(SqExpress.Alias alias)
        {
            return new TblCloudLinkAgents(alias);
        }

        public static TblCloudLinkAgents GetCloudLinkAgents()
        {
            return new TblCloudLinkAgents(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 30. TblLdapConnectionConfigurations and TblLdapConfigurationAttributes, made by
        /// GetLdapConfigurationAttributes at index 84, are separate entries with separate factory
        /// pairs.
        /// </summary>
        public static TblLdapConnectionConfigurations GetLdapConnectionConfigurations(SqExpress.Alias alias)
        {
            return new TblLdapConnectionConfigurations(alias);
        }

        public static TblLdapConnectionConfigurations GetLdapConnectionConfigurations()
        {
            return new TblLdapConnectionConfigurations(SqExpress.Alias.Auto);
        }
        public static TblProtocolAdapters GetProtocolAdapters(SqExpress.Alias alias)
        {
            return new TblProtocolAdapters(alias);
        }

        public static TblProtocolAdapters GetProtocolAdapters()
        {
            return new TblProtocolAdapters(SqExpress.Alias.Auto);
        }
        public static TblProtocolDefinitions GetProtocolDefinitions(SqExpress.Alias alias)
        {
            return new TblProtocolDefinitions(alias);
        }

        public static TblProtocolDefinitions GetProtocolDefinitions()
        {
            return new TblProtocolDefinitions(SqExpress.Alias.Auto);
        }
        public static TblProtocolToProtocolAdapters GetProtocolToProtocolAdapters(SqExpress.Alias alias)
        {
            return new TblProtocolToProtocolAdapters(alias);
        }

        public static TblProtocolToProtocolAdapters GetProtocolToProtocolAdapters()
        {
            return new TblProtocolToProtocolAdapters(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblSecurityUsers is index 34. The tables whose names start with Security, from
        /// GetSecurityGroups and GetSecurityRoles onward, come later, from index 57.
        /// </summary>
        public static TblSecurityUsers GetSecurityUsers(SqExpress.Alias alias)
        {
            return new TblSecurityUsers(alias);
        }

        public static TblSecurityUsers GetSecurityUsers()
        {
            return new TblSecurityUsers(SqExpress.Alias.Auto);
        }
        public static TblCertificateAuthorityTemplates GetCertificateAuthorityTemplates(SqExpress.Alias alias)
        {
            return new TblCertificateAuthorityTemplates(alias);
        }

        public static TblCertificateAuthorityTemplates GetCertificateAuthorityTemplates()
        {
            return new TblCertificateAuthorityTemplates(SqExpress.Alias.Auto);
        }
        public static TblDeviceTypes GetDeviceTypes(SqExpress.Alias alias)
        {
            return new TblDeviceTypes(alias);
        }

        public static TblDeviceTypes GetDeviceTypes()
        {
            return new TblDeviceTypes(SqExpress.Alias.Auto);
        }
        public static TblProtocolInstances GetProtocolInstances(SqExpress.Alias alias)
        {
            return new TblProtocolInstances(alias);
        }

        public static TblProtocolInstances GetProtocolInstances()
        {
            return new TblProtocolInstances(SqExpress.Alias.Auto);
        }
        public static TblRuleTypeEnumDetails GetRuleTypeEnumDetails(SqExpress.Alias alias)
        {
            return new TblRuleTypeEnumDetails(alias);
        }

        public static TblRuleTypeEnumDetails GetRuleTypeEnumDetails()
        {
            return new TblRuleTypeEnumDetails(SqExpress.Alias.Auto);
        }
        public static TblCertificateTemplates GetCertificateTemplates(SqExpress.Alias alias)
        {
            return new TblCertificateTemplates(alias);
        }

        public static TblCertificateTemplates GetCertificateTemplates()
        {
            return new TblCertificateTemplates(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 40 in both arrays, followed directly by GetDevices and GetRules. The factory adds
        /// nothing beyond calling the TblDeviceGroups constructor with the caller's alias.
        /// </summary>
        public static TblDeviceGroups GetDeviceGroups(SqExpress.Alias alias)
        {
            return new TblDeviceGroups(alias);
        }

        public static TblDeviceGroups GetDeviceGroups()
        {
            return new TblDeviceGroups(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 41. Passing the same Alias value to two calls gives two TblDevices objects with
        /// the same alias. For two references in one query, use different aliases or call
        /// GetDevices() twice.
        /// </summary>
        public static TblDevices GetDevices(SqExpress.Alias alias)
        {
            return new TblDevices(alias);
        }

        /// <summary>
        /// For example, var a = GetDevices(); var b = GetDevices(); yields two TblDevices objects,
        /// each with Alias.Auto. SqExpress renders them under separately generated aliases, so one
        /// query can join the table to itself.
        /// </summary>
        public static TblDevices GetDevices()
        {
            return new TblDevices(SqExpress.Alias.Auto);
        }
        public static TblRules GetRules(SqExpress.Alias alias)
        {
            return new TblRules(alias);
        }

        public static TblRules GetRules()
        {
            return new TblRules(SqExpress.Alias.Auto);
        }
        public static TblStoredProperties GetStoredProperties(SqExpress.Alias alias)
        {
            return new TblStoredProperties(alias);
        }

        public static TblStoredProperties GetStoredProperties()
        {
            return new TblStoredProperties(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 44. TblActionConfiguration and TblActionConfigurationDeviceType at index 61 are
        /// separate types, each with its own pair of factories.
        /// </summary>
        public static TblActionConfiguration GetActionConfiguration(SqExpress.Alias alias)
        {
            return new TblActionConfiguration(alias);
        }

        public static TblActionConfiguration GetActionConfiguration()
        {
            return new TblActionConfiguration(SqExpress.Alias.Auto);
        }
        public static TblCanvas GetCanvas(SqExpress.Alias alias)
        {
            return new TblCanvas(alias);
        }

        public static TblCanvas GetCanvas()
        {
            return new TblCanvas(SqExpress.Alias.Auto);
        }
        public static TblCertificates GetCertificates(SqExpress.Alias alias)
        {
            return new TblCertificates(alias);
        }

        public static TblCertificates GetCertificates()
        {
            return new TblCertificates(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 47 holds TblClusterComponentsHealthState.
        /// GetClusterComponentsHealthCertificatesData builds a different table at index 66.
        /// </summary>
        public static TblClusterComponentsHealthState GetClusterComponentsHealthState(SqExpress.Alias alias)
        {
            return new TblClusterComponentsHealthState(alias);
        }

        public static TblClusterComponentsHealthState GetClusterComponentsHealthState()
        {
            return new TblClusterComponentsHealthState(SqExpress.Alias.Auto);
        }
        public static TblClusterManagementServers GetClusterManagementServers(SqExpress.Alias alias)
        {
            return new TblClusterManagementServers(alias);
        }

        public static TblClusterManagementServers GetClusterManagementServers()
        {
            return new TblClusterManagementServers(SqExpress.Alias.Auto);
        }
        public static TblDeviceStateProperties GetDeviceStateProperties(SqExpress.Alias alias)
        {
            return new TblDeviceStateProperties(alias);
        }

        public static TblDeviceStateProperties GetDeviceStateProperties()
        {
            return new TblDeviceStateProperties(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 50 in both arrays. The tables from GetFirmwareFileToDeviceTypes and
        /// GetFirmwareFileToModels come much later, at 76 and 77.
        /// </summary>
        public static TblFirmwareFiles GetFirmwareFiles(SqExpress.Alias alias)
        {
            return new TblFirmwareFiles(alias);
        }

        public static TblFirmwareFiles GetFirmwareFiles()
        {
            return new TblFirmwareFiles(SqExpress.Alias.Auto);
        }
        public static TblIdentitySettings GetIdentitySettings(SqExpress.Alias alias)
        {
            return new TblIdentitySettings(alias);
        }

        public static TblIdentitySettings GetIdentitySettings()
        {
            return new TblIdentitySettings(SqExpress.Alias.Auto);
        }
        public static TblInventoryDevices GetInventoryDevices(SqExpress.Alias alias)
        {
            return new TblInventoryDevices(alias);
        }

        public static TblInventoryDevices GetInventoryDevices()
        {
            return new TblInventoryDevices(SqExpress.Alias.Auto);
        }
        public static TblInventoryReports GetInventoryReports(SqExpress.Alias alias)
        {
            return new TblInventoryReports(alias);
        }

        public static TblInventoryReports GetInventoryReports()
        {
            return new TblInventoryReports(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// TblPermissions sits at index 54. Here the caller chooses the alias, while StaticList
        /// keeps the Alias.Empty instance at the same index.
        /// </summary>
        public static TblPermissions GetPermissions(SqExpress.Alias alias)
        {
            return new TblPermissions(alias);
        }

        public static TblPermissions GetPermissions()
        {
            return new TblPermissions(SqExpress.Alias.Auto);
        }
        public static TblPropertyBasedGroupMapings GetPropertyBasedGroupMapings(SqExpress.Alias alias)
        {
            return new TblPropertyBasedGroupMapings(alias);
        }

        public static TblPropertyBasedGroupMapings GetPropertyBasedGroupMapings()
        {
            return new TblPropertyBasedGroupMapings(SqExpress.Alias.Auto);
        }
        public static TblSavedReportQueries GetSavedReportQueries(SqExpress.Alias alias)
        {
            return new TblSavedReportQueries(alias);
        }

        public static TblSavedReportQueries GetSavedReportQueries()
        {
            return new TblSavedReportQueries(SqExpress.Alias.Auto);
        }
        public static TblSecurityGroups GetSecurityGroups(SqExpress.Alias alias)
        {
            return new TblSecurityGroups(alias);
        }

        public static TblSecurityGroups GetSecurityGroups()
        {
            return new TblSecurityGroups(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 58, right after GetSecurityGroups. Each call constructs a new TblSecurityRoles, so
        /// reusing one instance across several parts of a query means keeping the returned object.
        /// </summary>
        public static TblSecurityRoles GetSecurityRoles(SqExpress.Alias alias)
        {
            return new TblSecurityRoles(alias);
        }

        public static TblSecurityRoles GetSecurityRoles()
        {
            return new TblSecurityRoles(SqExpress.Alias.Auto);
        }
        public static TblSlackMessageTemplates GetSlackMessageTemplates(SqExpress.Alias alias)
        {
            return new TblSlackMessageTemplates(alias);
        }

        public static TblSlackMessageTemplates GetSlackMessageTemplates()
        {
            return new TblSlackMessageTemplates(SqExpress.Alias.Auto);
        }
        public static TblStoredPropertyDeviceGroupAttributes GetStoredPropertyDeviceGroupAttributes(SqExpress.Alias alias)
        {
            return new TblStoredPropertyDeviceGroupAttributes(alias);
        }

        public static TblStoredPropertyDeviceGroupAttributes GetStoredPropertyDeviceGroupAttributes()
        {
            return new TblStoredPropertyDeviceGroupAttributes(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 61. Returns a new TblActionConfigurationDeviceType bound to the given alias,
        /// separate from the TblActionConfiguration that GetActionConfiguration builds.
        /// </summary>
        public static TblActionConfigurationDeviceType GetActionConfigurationDeviceType(SqExpress.Alias alias)
        {
            return new TblActionConfigurationDeviceType(alias);
        }

        public static TblActionConfigurationDeviceType GetActionConfigurationDeviceType()
        {
            return new TblActionConfigurationDeviceType(SqExpress.Alias.Auto);
        }
        public static TblApiClientPermissions GetApiClientPermissions(SqExpress.Alias alias)
        {
            return new TblApiClientPermissions(alias);
        }

        public static TblApiClientPermissions GetApiClientPermissions()
        {
            return new TblApiClientPermissions(SqExpress.Alias.Auto);
        }
        public static TblApiRefreshTokens GetApiRefreshTokens(SqExpress.Alias alias)
        {
            return new TblApiRefreshTokens(alias);
        }

        public static TblApiRefreshTokens GetApiRefreshTokens()
        {
            return new TblApiRefreshTokens(SqExpress.Alias.Auto);
        }
        public static TblCanvasDeviceGroups GetCanvasDeviceGroups(SqExpress.Alias alias)
        {
            return new TblCanvasDeviceGroups(alias);
        }

        public static TblCanvasDeviceGroups GetCanvasDeviceGroups()
        {
            return new TblCanvasDeviceGroups(SqExpress.Alias.Auto);
        }
        public static TblCloudLinkAgentCertificates GetCloudLinkAgentCertificates(SqExpress.Alias alias)
        {
            return new TblCloudLinkAgentCertificates(alias);
        }

        public static TblCloudLinkAgentCertificates GetCloudLinkAgentCertificates()
        {
            return new TblCloudLinkAgentCertificates(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 66. A caller that needs this table together with TblClusterComponentsHealthState
        /// in one query takes one object from each factory. With the parameterless overloads, both
        /// objects get generated aliases.
        /// </summary>
        public static TblClusterComponentsHealthCertificatesData GetClusterComponentsHealthCertificatesData(SqExpress.Alias alias)
        {
            return new TblClusterComponentsHealthCertificatesData(alias);
        }

        public static TblClusterComponentsHealthCertificatesData GetClusterComponentsHealthCertificatesData()
        {
            return new TblClusterComponentsHealthCertificatesData(SqExpress.Alias.Auto);
        }
        public static TblClusterManagementServerConnectedPas GetClusterManagementServerConnectedPas(SqExpress.Alias alias)
        {
            return new TblClusterManagementServerConnectedPas(alias);
        }

        public static TblClusterManagementServerConnectedPas GetClusterManagementServerConnectedPas()
        {
            return new TblClusterManagementServerConnectedPas(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 68, TblDeviceInDeviceGroups. The factory adds no logic, so the result for any
        /// alias value is whatever the constructor gives.
        /// </summary>
        public static TblDeviceInDeviceGroups GetDeviceInDeviceGroups(SqExpress.Alias alias)
        {
            return new TblDeviceInDeviceGroups(alias);
        }

        public static TblDeviceInDeviceGroups GetDeviceInDeviceGroups()
        {
            return new TblDeviceInDeviceGroups(SqExpress.Alias.Auto);
        }
        public static TblDeviceNotes GetDeviceNotes(SqExpress.Alias alias)
        {
            return new TblDeviceNotes(alias);
        }

        public static TblDeviceNotes GetDeviceNotes()
        {
            return new TblDeviceNotes(SqExpress.Alias.Auto);
        }
        public static TblDeviceStateValues GetDeviceStateValues(SqExpress.Alias alias)
        {
            return new TblDeviceStateValues(alias);
        }

        public static TblDeviceStateValues GetDeviceStateValues()
        {
            return new TblDeviceStateValues(SqExpress.Alias.Auto);
        }
        public static TblDeviceStatusFlagHistories GetDeviceStatusFlagHistories(SqExpress.Alias alias)
        {
            return new TblDeviceStatusFlagHistories(alias);
        }

        public static TblDeviceStatusFlagHistories GetDeviceStatusFlagHistories()
        {
            return new TblDeviceStatusFlagHistories(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 72. BuildAllTableList uses the alias-taking overloads, always with Alias.Empty,
        /// which is why that list and StaticList hold only unaliased objects.
        /// </summary>
        public static TblDeviceToApiDeviceIds GetDeviceToApiDeviceIds(SqExpress.Alias alias)
        {
            return new TblDeviceToApiDeviceIds(alias);
        }

        public static TblDeviceToApiDeviceIds GetDeviceToApiDeviceIds()
        {
            return new TblDeviceToApiDeviceIds(SqExpress.Alias.Auto);
        }
        public static TblDeviceToCertificates GetDeviceToCertificates(SqExpress.Alias alias)
        {
            return new TblDeviceToCertificates(alias);
        }

        public static TblDeviceToCertificates GetDeviceToCertificates()
        {
            return new TblDeviceToCertificates(SqExpress.Alias.Auto);
        }
        public static TblDeviceTypeInGroupMappings GetDeviceTypeInGroupMappings(SqExpress.Alias alias)
        {
            return new TblDeviceTypeInGroupMappings(alias);
        }

        public static TblDeviceTypeInGroupMappings GetDeviceTypeInGroupMappings()
        {
            return new TblDeviceTypeInGroupMappings(SqExpress.Alias.Auto);
        }
        public static TblEmailTemplates GetEmailTemplates(SqExpress.Alias alias)
        {
            return new TblEmailTemplates(alias);
        }

        public static TblEmailTemplates GetEmailTemplates()
        {
            return new TblEmailTemplates(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Returns a new TblFirmwareFileToDeviceTypes. Both factories in a pair call the same
        /// constructor taking a SqExpress.Alias, so that constructor must exist on every table type
        /// used here.
        /// </summary>
        public static TblFirmwareFileToDeviceTypes GetFirmwareFileToDeviceTypes(SqExpress.Alias alias)
        {
            return new TblFirmwareFileToDeviceTypes(alias);
        }

        public static TblFirmwareFileToDeviceTypes GetFirmwareFileToDeviceTypes()
        {
            return new TblFirmwareFileToDeviceTypes(SqExpress.Alias.Auto);
        }
        public static TblFirmwareFileToModels GetFirmwareFileToModels(SqExpress.Alias alias)
        {
            return new TblFirmwareFileToModels(alias);
        }

        public static TblFirmwareFileToModels GetFirmwareFileToModels()
        {
            return new TblFirmwareFileToModels(SqExpress.Alias.Auto);
        }
        public static TblGraphApiClients GetGraphApiClients(SqExpress.Alias alias)
        {
            return new TblGraphApiClients(alias);
        }

        public static TblGraphApiClients GetGraphApiClients()
        {
            return new TblGraphApiClients(SqExpress.Alias.Auto);
        }
        public static TblGroupMappingsCustomAttributes GetGroupMappingsCustomAttributes(SqExpress.Alias alias)
        {
            return new TblGroupMappingsCustomAttributes(alias);
        }

        public static TblGroupMappingsCustomAttributes GetGroupMappingsCustomAttributes()
        {
            return new TblGroupMappingsCustomAttributes(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 80, TblGroupNotes. Like GetDeviceNotes at index 69, it gives a fresh object on
        /// every call.
        /// </summary>
        public static TblGroupNotes GetGroupNotes(SqExpress.Alias alias)
        {
            return new TblGroupNotes(alias);
        }

        public static TblGroupNotes GetGroupNotes()
        {
            return new TblGroupNotes(SqExpress.Alias.Auto);
        }
        public static TblInventoryReportDevices GetInventoryReportDevices(SqExpress.Alias alias)
        {
            return new TblInventoryReportDevices(alias);
        }

        public static TblInventoryReportDevices GetInventoryReportDevices()
        {
            return new TblInventoryReportDevices(SqExpress.Alias.Auto);
        }
        public static TblInventoryReportProtocolAdapterConfigs GetInventoryReportProtocolAdapterConfigs(SqExpress.Alias alias)
        {
            return new TblInventoryReportProtocolAdapterConfigs(alias);
        }

        public static TblInventoryReportProtocolAdapterConfigs GetInventoryReportProtocolAdapterConfigs()
        {
            return new TblInventoryReportProtocolAdapterConfigs(SqExpress.Alias.Auto);
        }
        public static TblInventoryReportWarnings GetInventoryReportWarnings(SqExpress.Alias alias)
        {
            return new TblInventoryReportWarnings(alias);
        }

        public static TblInventoryReportWarnings GetInventoryReportWarnings()
        {
            return new TblInventoryReportWarnings(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 84. Its StaticList counterpart is unaliased, so a query joining it to
        /// TblLdapConnectionConfigurations with both taken from StaticList refers to each by its
        /// plain table name.
        /// </summary>
        public static TblLdapConfigurationAttributes GetLdapConfigurationAttributes(SqExpress.Alias alias)
        {
            return new TblLdapConfigurationAttributes(alias);
        }

        public static TblLdapConfigurationAttributes GetLdapConfigurationAttributes()
        {
            return new TblLdapConfigurationAttributes(SqExpress.Alias.Auto);
        }
        public static TblProtocolToDeviceTypes GetProtocolToDeviceTypes(SqExpress.Alias alias)
        {
            return new TblProtocolToDeviceTypes(alias);
        }

        public static TblProtocolToDeviceTypes GetProtocolToDeviceTypes()
        {
            return new TblProtocolToDeviceTypes(SqExpress.Alias.Auto);
        }
        public static TblRegistryServiceFetches GetRegistryServiceFetches(SqExpress.Alias alias)
        {
            return new TblRegistryServiceFetches(alias);
        }

        public static TblRegistryServiceFetches GetRegistryServiceFetches()
        {
            return new TblRegistryServiceFetches(SqExpress.Alias.Auto);
        }
        public static TblReportSchedules GetReportSchedules(SqExpress.Alias alias)
        {
            return new TblReportSchedules(alias);
        }

        public static TblReportSchedules GetReportSchedules()
        {
            return new TblReportSchedules(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 88. Objects from different sources can be mixed, for example GetRolePermissions()
        /// with GetPermissions() in one query. Taking both from StaticList instead gives shared,
        /// unaliased objects.
        /// </summary>
        public static TblRolePermissions GetRolePermissions(SqExpress.Alias alias)
        {
            return new TblRolePermissions(alias);
        }

        public static TblRolePermissions GetRolePermissions()
        {
            return new TblRolePermissions(SqExpress.Alias.Auto);
        }
        public static TblSMSTemplates GetSMSTemplates(SqExpress.Alias alias)
        {
            return new TblSMSTemplates(alias);
        }

        public static TblSMSTemplates GetSMSTemplates()
        {
            return new TblSMSTemplates(SqExpress.Alias.Auto);
        }
        public static TblSavedReportQueryColumns GetSavedReportQueryColumns(SqExpress.Alias alias)
        {
            return new TblSavedReportQueryColumns(alias);
        }

        public static TblSavedReportQueryColumns GetSavedReportQueryColumns()
        {
            return new TblSavedReportQueryColumns(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 91, between GetSavedReportQueryColumns and GetSavedReportQueryToDeviceTypeIds. The
        /// four factories named GetSavedReportQuery plus a suffix fill indexes 90 to 93, well after
        /// GetSavedReportQueries at 56.
        /// </summary>
        public static TblSavedReportQueryToDeviceIds GetSavedReportQueryToDeviceIds(SqExpress.Alias alias)
        {
            return new TblSavedReportQueryToDeviceIds(alias);
        }

        public static TblSavedReportQueryToDeviceIds GetSavedReportQueryToDeviceIds()
        {
            return new TblSavedReportQueryToDeviceIds(SqExpress.Alias.Auto);
        }
        public static TblSavedReportQueryToDeviceTypeIds GetSavedReportQueryToDeviceTypeIds(SqExpress.Alias alias)
        {
            return new TblSavedReportQueryToDeviceTypeIds(alias);
        }

        public static TblSavedReportQueryToDeviceTypeIds GetSavedReportQueryToDeviceTypeIds()
        {
            return new TblSavedReportQueryToDeviceTypeIds(SqExpress.Alias.Auto);
        }
        public static TblSavedReportQueryToGroupIds GetSavedReportQueryToGroupIds(SqExpress.Alias alias)
        {
            return new TblSavedReportQueryToGroupIds(alias);
        }

        public static TblSavedReportQueryToGroupIds GetSavedReportQueryToGroupIds()
        {
            return new TblSavedReportQueryToGroupIds(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 94, TblScheduledDeleteItems. The alias is the only input, so two calls with the
        /// same alias give objects that differ only in identity.
        /// </summary>
        public static TblScheduledDeleteItems GetScheduledDeleteItems(SqExpress.Alias alias)
        {
            return new TblScheduledDeleteItems(alias);
        }

        public static TblScheduledDeleteItems GetScheduledDeleteItems()
        {
            return new TblScheduledDeleteItems(SqExpress.Alias.Auto);
        }
        public static TblSecurityRoleDeviceGroups GetSecurityRoleDeviceGroups(SqExpress.Alias alias)
        {
            return new TblSecurityRoleDeviceGroups(alias);
        }

        public static TblSecurityRoleDeviceGroups GetSecurityRoleDeviceGroups()
        {
            return new TblSecurityRoleDeviceGroups(SqExpress.Alias.Auto);
        }
        public static TblSecurityRoleDeviceTypes GetSecurityRoleDeviceTypes(SqExpress.Alias alias)
        {
            return new TblSecurityRoleDeviceTypes(alias);
        }

        public static TblSecurityRoleDeviceTypes GetSecurityRoleDeviceTypes()
        {
            return new TblSecurityRoleDeviceTypes(SqExpress.Alias.Auto);
        }
        public static TblSecurityRoleGroups GetSecurityRoleGroups(SqExpress.Alias alias)
        {
            return new TblSecurityRoleGroups(alias);
        }

        public static TblSecurityRoleGroups GetSecurityRoleGroups()
        {
            return new TblSecurityRoleGroups(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 98, one of the six entries named SecurityRole or SecurityUser plus a suffix, which
        /// fill indexes 95 to 100 near the end of both arrays.
        /// </summary>
        public static TblSecurityUserGroups GetSecurityUserGroups(SqExpress.Alias alias)
        {
            return new TblSecurityUserGroups(alias);
        }

        public static TblSecurityUserGroups GetSecurityUserGroups()
        {
            return new TblSecurityUserGroups(SqExpress.Alias.Auto);
        }
        public static TblSecurityUserIdpSessionIndexes GetSecurityUserIdpSessionIndexes(SqExpress.Alias alias)
        {
            return new TblSecurityUserIdpSessionIndexes(alias);
        }

        public static TblSecurityUserIdpSessionIndexes GetSecurityUserIdpSessionIndexes()
        {
            return new TblSecurityUserIdpSessionIndexes(SqExpress.Alias.Auto);
        }
        public static TblSecurityUserRoles GetSecurityUserRoles(SqExpress.Alias alias)
        {
            return new TblSecurityUserRoles(alias);
        }

        public static TblSecurityUserRoles GetSecurityUserRoles()
        {
            return new TblSecurityUserRoles(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 101. GetStoredPropertyDeviceTypes and GetStoredPropertyExpressions follow at 102
        /// and 103, while GetStoredProperties itself sits at 43.
        /// </summary>
        public static TblStoredPropertyDeviceGroupValues GetStoredPropertyDeviceGroupValues(SqExpress.Alias alias)
        {
            return new TblStoredPropertyDeviceGroupValues(alias);
        }

        public static TblStoredPropertyDeviceGroupValues GetStoredPropertyDeviceGroupValues()
        {
            return new TblStoredPropertyDeviceGroupValues(SqExpress.Alias.Auto);
        }
        public static TblStoredPropertyDeviceTypes GetStoredPropertyDeviceTypes(SqExpress.Alias alias)
        {
            return new TblStoredPropertyDeviceTypes(alias);
        }

        public static TblStoredPropertyDeviceTypes GetStoredPropertyDeviceTypes()
        {
            return new TblStoredPropertyDeviceTypes(SqExpress.Alias.Auto);
        }
        public static TblStoredPropertyExpressions GetStoredPropertyExpressions(SqExpress.Alias alias)
        {
            return new TblStoredPropertyExpressions(alias);
        }

        public static TblStoredPropertyExpressions GetStoredPropertyExpressions()
        {
            return new TblStoredPropertyExpressions(SqExpress.Alias.Auto);
        }
        /// <summary>
        /// Index 104, the last entry in both arrays. A table added after it must be appended to
        /// both literals at the same position, with its factory pair placed after this one to keep
        /// the layout matching the arrays.
        /// </summary>
        public static TblUserPreferences GetUserPreferences(SqExpress.Alias alias)
        {
            return new TblUserPreferences(alias);
        }

        /// <summary>
        /// The last factory in the class. Like every parameterless factory, it differs from its
        /// sibling only by fixing the alias to Alias.Auto, so GetUserPreferences() and
        /// GetUserPreferences(SqExpress.Alias.Auto) produce equivalent new objects.
        /// </summary>
        public static TblUserPreferences GetUserPreferences()
        {
            return new TblUserPreferences(SqExpress.Alias.Auto);
        }
    }
}

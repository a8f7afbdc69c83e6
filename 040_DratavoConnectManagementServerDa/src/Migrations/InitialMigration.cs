/*
 * Reverts the database schema by dropping 72 tables, all in the dbo schema, and keeps none of
 * their rows. EF Core calls Down when this migration is rolled back. Each DropTable call only
 * records an operation on the MigrationBuilder. The migrator turns those operations into SQL and
 * runs them in the order they were added, so the order of the calls below is the order the tables
 * disappear.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The two positional strings are the table name, then the schema. Giving "dbo"
            // explicitly makes each drop target that schema, whatever default schema the
            // connection has. Every later call follows the same pattern, so a table moved to
            // another schema needs its second argument changed here too.
            migrationBuilder.DropTable(
                "ActionConfiguration",
                "dbo");

            migrationBuilder.DropTable(
                "ActionResultHistories",
                "dbo");

            migrationBuilder.DropTable(
                "ApiRefreshTokens",
                "dbo");

            migrationBuilder.DropTable(
                "ApplicationConfigs",
                "dbo");

            migrationBuilder.DropTable(
                "AutoEnrollmentSchedules",
                "dbo");

            migrationBuilder.DropTable(
                "AutoNameIncrementers",
                "dbo");

            migrationBuilder.DropTable(
                "Canvas",
                "dbo");

            migrationBuilder.DropTable(
                "ClusterComponentsHealthCertificatesData",
                "dbo");

            // The ClusterManagementServer tables go in sequence here, and their parent
            // ClusterManagementServers goes much later. SQL Server refuses to drop a table while a
            // foreign key in another table still references it. Any table that others point to
            // must therefore come after all of them, or the rollback stops at that statement.
            migrationBuilder.DropTable(
                "ClusterManagementServerBoss",
                "dbo");

            migrationBuilder.DropTable(
                "ClusterManagementServerConnectedPas",
                "dbo");

            migrationBuilder.DropTable(
                "ConnectCertificates",
                "dbo");

            migrationBuilder.DropTable(
                "DataEncryptionKeys",
                "dbo");

            migrationBuilder.DropTable(
                "DataFromDevice",
                "dbo");

            // Dropping a table removes its rows with it. No cascade or delete step is needed
            // before any of these calls, whether the table holds links or closure rows.
            migrationBuilder.DropTable(
                "DeviceGroupClosure",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceImages",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceInDeviceGroups",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceNotes",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceStatusFlagHistories",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceToCertificates",
                "dbo");

            // Adding a new drop for a table that references DeviceTypes belongs anywhere before
            // the DeviceTypes drop further down. Putting it after that drop leaves a live
            // constraint on the table being removed.
            migrationBuilder.DropTable(
                "DeviceTypeClosure",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceTypeInGroupMappings",
                "dbo");

            migrationBuilder.DropTable(
                "EmailTemplates",
                "dbo");

            migrationBuilder.DropTable(
                "FeatureToggles",
                "dbo");

            migrationBuilder.DropTable(
                "GroupMappingsCustomAttributes",
                "dbo");

            migrationBuilder.DropTable(
                "GroupNotes",
                "dbo");

            migrationBuilder.DropTable(
                "IdentitySettings",
                "dbo");

            migrationBuilder.DropTable(
                "InventoryReportDevices",
                "dbo");

            migrationBuilder.DropTable(
                "InventoryReportProtocolAdapterConfigs",
                "dbo");

            migrationBuilder.DropTable(
                "InventoryReportWarnings",
                "dbo");

            migrationBuilder.DropTable(
                "Licenses",
                "dbo");

            migrationBuilder.DropTable(
                "OauthInfoes",
                "dbo");

            migrationBuilder.DropTable(
                "ProductInformations",
                "dbo");

            migrationBuilder.DropTable(
                "ProtocolToDeviceTypes",
                "dbo");

            migrationBuilder.DropTable(
                "RegistryServiceFetches",
                "dbo");

            migrationBuilder.DropTable(
                "ReportSchedules",
                "dbo");

            // RolePermissions, the SecurityRole tables and the SecurityUser link tables are
            // removed here. Permissions, SecurityGroups, SecurityRoles and SecurityUsers are
            // removed later, so nothing still points at those four when they go.
            migrationBuilder.DropTable(
                "RolePermissions",
                "dbo");

            migrationBuilder.DropTable(
                "SavedReportQueryColumns",
                "dbo");

            migrationBuilder.DropTable(
                "SavedReportQueryDevices",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityRoleDeviceGroups",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityRoleDeviceTypes",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityRoleGroups",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityUserGroups",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityUserRoles",
                "dbo");

            migrationBuilder.DropTable(
                "Settings",
                "dbo");

            migrationBuilder.DropTable(
                "SmsLimitInfoes",
                "dbo");

            migrationBuilder.DropTable(
                "SMSTemplates",
                "dbo");

            migrationBuilder.DropTable(
                "UserPreferences",
                "dbo");

            // From here the list turns to tables that earlier entries share, such as ApiClients,
            // Certificates, InventoryReports and SavedReportQueries. Moving any of them above the
            // tables that reference them breaks the rollback.
            migrationBuilder.DropTable(
                "RuleHistories",
                "dbo");

            migrationBuilder.DropTable(
                "ApiClients",
                "dbo");

            migrationBuilder.DropTable(
                "ClusterComponentsHealthState",
                "dbo");

            migrationBuilder.DropTable(
                "ClusterManagementServers",
                "dbo");

            // Certificates is dropped after DeviceToCertificates and ConnectCertificates, and
            // CertificateTemplates comes after that. This is the same parent-after-child ordering,
            // so each certificate table goes once nothing left refers to it.
            migrationBuilder.DropTable(
                "Certificates",
                "dbo");

            migrationBuilder.DropTable(
                "PropertyBasedGroupMapings",
                "dbo");

            migrationBuilder.DropTable(
                "StoredProperties",
                "dbo");

            migrationBuilder.DropTable(
                "InventoryDevices",
                "dbo");

            migrationBuilder.DropTable(
                "InventoryReports",
                "dbo");

            migrationBuilder.DropTable(
                "SlackMessageTemplates",
                "dbo");

            migrationBuilder.DropTable(
                "Permissions",
                "dbo");

            migrationBuilder.DropTable(
                "SavedReportQueries",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityGroups",
                "dbo");

            migrationBuilder.DropTable(
                "SecurityRoles",
                "dbo");

            migrationBuilder.DropTable(
                "CertificateTemplates",
                "dbo");

            // DeviceGroups and Devices come after every device-related table above, including
            // DeviceNotes, DeviceImages, DataFromDevice and the inventory tables.
            migrationBuilder.DropTable(
                "DeviceGroups",
                "dbo");

            migrationBuilder.DropTable(
                "Devices",
                "dbo");

            migrationBuilder.DropTable(
                "Rules",
                "dbo");

            migrationBuilder.DropTable(
                "CertificateAuthorityTemplates",
                "dbo");

            migrationBuilder.DropTable(
                "DeviceTypes",
                "dbo");

            migrationBuilder.DropTable(
                "ProtocolInstances",
                "dbo");

            // SecurityUsers is dropped only after UserPreferences, SecurityUserRoles and
            // SecurityUserGroups, which appear earlier in the list.
            migrationBuilder.DropTable(
                "SecurityUsers",
                "dbo");

            migrationBuilder.DropTable(
                "ProtocolToProtocolAdapters",
                "dbo");

            migrationBuilder.DropTable(
                "ProtocolAdapters",
                "dbo");

            // ProtocolDefinitions is last, after ProtocolToProtocolAdapters, ProtocolAdapters and
            // ProtocolInstances. Once this statement runs, none of the 72 tables remain in dbo,
            // and EF Core then removes this migration's entry from its history table.
            migrationBuilder.DropTable(
                "ProtocolDefinitions",
                "dbo");
        }
    }
}

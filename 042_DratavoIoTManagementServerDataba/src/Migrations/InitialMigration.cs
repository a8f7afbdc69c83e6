/*
 * Reverses the initial migration by removing each listed table from the dbo schema, with one
 * MigrationBuilder.DropTable call per table inside Down. Entity Framework Core collects these
 * calls as operations and turns them into SQL when the database is rolled back to a point before
 * this migration, so nothing here touches the database on its own. The operations run in the order
 * written, so the sequence of tables matters as well as which tables are listed.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class InitialMigration : Migration
    {
        /// <summary>
        /// Entity Framework Core calls this method when it downgrades past this migration. Each
        /// drop removes the table together with every row it holds, and no copy of the data is
        /// kept. Running it against a populated database therefore discards that data. The schema
        /// argument on each call must name the schema the table really lives in, or the drop looks
        /// for a table that is not there.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drops start here and run strictly top to bottom. Where one table has a foreign
            // key to another, a database that enforces the constraint refuses to drop the
            // referenced table first. A referencing table must therefore appear above the table it
            // points to in this list.
            migrationBuilder.DropTable(
                name: "ActionConfiguration",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ActionResultHistories",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ApiRefreshTokens",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ApplicationConfigs",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "AutoEnrollmentSchedules",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "AutoNameIncrementers",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Canvas",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ClusterComponentsHealthCertificatesData",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ClusterManagementServerBoss",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ClusterManagementServerConnectedPas",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ConnectCertificates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DataEncryptionKeys",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DataFromDevice",
                schema: "dbo");

            // If a new drop is inserted below a table that it references, the rollback stops with
            // an error at that call. That breaks downgrades even though the code still compiles.
            migrationBuilder.DropTable(
                name: "DeviceGroupClosure",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceImages",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceInDeviceGroups",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceNotes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceStatusFlagHistories",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceToCertificates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceTypeClosure",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceTypeInGroupMappings",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "EmailTemplates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "FeatureToggles",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "GroupMappingsCustomAttributes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "GroupNotes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "IdentitySettings",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "InventoryReportDevices",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "InventoryReportProtocolAdapterConfigs",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "InventoryReportWarnings",
                schema: "dbo");

            // Each table name appears once in this method. Dropping the same name a second time
            // would fail, because the table no longer exists by then.
            migrationBuilder.DropTable(
                name: "Licenses",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "OauthInfoes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ProductInformations",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ProtocolToDeviceTypes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "RegistryServiceFetches",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ReportSchedules",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "RolePermissions",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SavedReportQueryColumns",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SavedReportQueryDevices",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityRoleDeviceGroups",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityRoleDeviceTypes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityRoleGroups",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityUserGroups",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityUserRoles",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Settings",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SmsLimitInfoes",
                schema: "dbo");

            // The name is passed exactly as written, in capitals here and mixed case in
            // SmsLimitInfoes above. Whether a differently cased name would still match depends on
            // the database's collation, so keep the casing the table was created with.
            migrationBuilder.DropTable(
                name: "SMSTemplates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "UserPreferences",
                schema: "dbo");

            // RuleHistories is removed here, well before Rules further down. Likewise, ApiClients
            // below comes after ApiRefreshTokens near the top. Keep pairs like these in the same
            // relative order when editing the list.
            migrationBuilder.DropTable(
                name: "RuleHistories",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ApiClients",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ClusterComponentsHealthState",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ClusterManagementServers",
                schema: "dbo");

            // Certificates is dropped only after ConnectCertificates and DeviceToCertificates,
            // which are removed earlier in the method.
            migrationBuilder.DropTable(
                name: "Certificates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "PropertyBasedGroupMapings",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "StoredProperties",
                schema: "dbo");

            // InventoryDevices and InventoryReports come after every InventoryReport-prefixed
            // table listed above them.
            migrationBuilder.DropTable(
                name: "InventoryDevices",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "InventoryReports",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SlackMessageTemplates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Permissions",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SavedReportQueries",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityGroups",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "SecurityRoles",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "CertificateTemplates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceGroups",
                schema: "dbo");

            // Devices is dropped after all the Device-prefixed tables above it and before
            // DeviceTypes below. DeviceGroups is also removed just before this call.
            migrationBuilder.DropTable(
                name: "Devices",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "Rules",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "CertificateAuthorityTemplates",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "DeviceTypes",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ProtocolInstances",
                schema: "dbo");

            // SecurityUsers comes after SecurityUserGroups, SecurityUserRoles and the other
            // Security-prefixed tables listed earlier.
            migrationBuilder.DropTable(
                name: "SecurityUsers",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ProtocolToProtocolAdapters",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "ProtocolAdapters",
                schema: "dbo");

            // ProtocolDefinitions is the final drop, after ProtocolToProtocolAdapters and
            // ProtocolAdapters. Once it completes, every table named in this method is gone. The
            // dbo schema itself remains, since no call here removes a schema.
            migrationBuilder.DropTable(
                name: "ProtocolDefinitions",
                schema: "dbo");
        }
    }
}

/*
 * Rolls back a database schema for Entity Framework 6 code-first migrations, removing the device
 * management, rule, report, protocol and ASP.NET Identity tables. The explicit IMigrationMetadata
 * members give EF two things: the identifier it records in its migration history, and the target
 * model snapshot it compares against the current model. Down runs three passes in a fixed order:
 * first foreign keys, then indexes, then tables. That way no table is dropped while a constraint
 * from the first pass still points at it. Running Down deletes every row held in these tables.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class ReInit : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Looks up resources named after ReInit's full type name in its assembly. The only key
        /// read here is "Target", so that resource must be compiled alongside the class for the
        /// model snapshot to load.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(ReInit));
        
        /// <summary>
        /// EF sorts migrations by this Id and stores it in the history table to decide which
        /// migrations a database has applied. Editing it makes an already migrated database look as
        /// if this step never ran.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "201904021515171_ReInit"; }
        }
        
        /// <summary>
        /// Returns null, so this migration supplies no source model snapshot of its own.
        /// </summary>
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        /// <summary>
        /// Supplies the serialized model that EF treats as the schema state after this migration,
        /// and compares with the current code model to detect pending model changes.
        /// </summary>
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        /// <summary>
        /// Each call names the table that holds the constraint, the column and, for foreign keys,
        /// the referenced table. EF derives the constraint name from these by convention, so they
        /// must match the names produced when the schema was created.
        /// </summary>
        public override void Down()
        {
            // The four tables whose Id column references SystemComponents share their primary key
            // with it. Each TransactionEngines, ProtocolDefinitions, ProtocolAdapters or
            // DeviceTypes row extends one SystemComponents row, and these links must go before
            // SystemComponents itself is dropped.
            DropForeignKey("dbo.TransactionEngines", "Id", "dbo.SystemComponents");
            DropForeignKey("dbo.ProtocolDefinitions", "Id", "dbo.SystemComponents");
            DropForeignKey("dbo.ProtocolAdapters", "TransactionEngineId", "dbo.TransactionEngines");
            DropForeignKey("dbo.ProtocolAdapters", "Id", "dbo.SystemComponents");
            // DeviceTypes references itself through ParentId, so types form a parent and child
            // tree; DeviceGroups does the same further down.
            DropForeignKey("dbo.DeviceTypes", "ParentId", "dbo.DeviceTypes");
            DropForeignKey("dbo.DeviceTypes", "Id", "dbo.SystemComponents");
            DropForeignKey("dbo.UserDeviceDisplayProperties", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.SavedReportQueryDevices", "SavedReportQueryId", "dbo.SavedReportQueries");
            DropForeignKey("dbo.SavedReportQueryDevices", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.SavedReportQueryColumns", "SavedReportQueryId", "dbo.SavedReportQueries");
            DropForeignKey("dbo.RuleGroupSuspensions", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.RuleGroupSuspensions", "DeviceGroupId", "dbo.DeviceGroups");
            DropForeignKey("dbo.RuleDeviceSuspensions", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.RuleDeviceSuspensions", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.RuleAlerts", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.RolePermissions", "RoleId", "dbo.AspNetRoles");
            DropForeignKey("dbo.AspNetUserRoles", "RoleId", "dbo.AspNetRoles");
            // RolePermissions links to Permissions through a column named PermissionType rather
            // than an Id-style key, so that column holds the Permissions key value.
            DropForeignKey("dbo.RolePermissions", "PermissionType", "dbo.Permissions");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "DeviceTypeId", "dbo.DeviceTypes");
            DropForeignKey("dbo.OauthInfoes", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.OauthInfoes", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.OauthInfoes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.GroupNotes", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.EmailTemplates", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.Rules", "CreatedBy", "dbo.AspNetUsers");
            DropForeignKey("dbo.DeviceNotes", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.DeviceNotes", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.DeviceInDeviceGroups", "DeviceGroupId", "dbo.DeviceGroups");
            // Devices is referenced from DeviceNotes, DeviceInDeviceGroups,
            // SavedReportQueryDevices and RuleDeviceSuspensions. It also points at protocol
            // instances, adapters, definitions and device types, and this pass clears every one of
            // those links before any table drop.
            DropForeignKey("dbo.Devices", "ProtocolInstanceId", "dbo.ProtocolInstances");
            DropForeignKey("dbo.ProtocolInstances", "ProtocolToProtocolAdapterId", "dbo.ProtocolToProtocolAdapters");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.Devices", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.Devices", "DeviceTypeId", "dbo.DeviceTypes");
            DropForeignKey("dbo.DeviceInDeviceGroups", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.DeviceGroups", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.DeviceGroups", "ParentId", "dbo.DeviceGroups");
            DropForeignKey("dbo.ApiRefreshTokens", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserRoles", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserLogins", "UserId", "dbo.AspNetUsers");
            DropForeignKey("dbo.AspNetUserClaims", "UserId", "dbo.AspNetUsers");
            // The underscore column names here and on BrowserInputActions follow EF's naming for
            // associations that have no foreign key property on the entity.
            DropForeignKey("dbo.ApiRefreshTokens", "ApiClient_Id", "dbo.ApiClients");
            DropForeignKey("dbo.BrowserInputActions", "ActionProfile_Id", "dbo.ActionProfiles");
            // Indexes are removed only after the constraints over the same columns. Most are
            // addressed by their column array, from which EF builds its conventional IX_ index
            // name.
            DropIndex("dbo.TransactionEngines", new[] { "Id" });
            DropIndex("dbo.ProtocolDefinitions", new[] { "Id" });
            DropIndex("dbo.ProtocolAdapters", new[] { "TransactionEngineId" });
            DropIndex("dbo.ProtocolAdapters", new[] { "Id" });
            DropIndex("dbo.DeviceTypes", new[] { "ParentId" });
            DropIndex("dbo.DeviceTypes", new[] { "Id" });
            DropIndex("dbo.UserDeviceDisplayProperties", new[] { "UserId" });
            DropIndex("dbo.SavedReportQueryDevices", new[] { "SavedReportQueryId" });
            DropIndex("dbo.SavedReportQueryDevices", new[] { "DeviceId" });
            DropIndex("dbo.SavedReportQueryColumns", new[] { "SavedReportQueryId" });
            DropIndex("dbo.RuleGroupSuspensions", new[] { "DeviceGroupId" });
            DropIndex("dbo.RuleGroupSuspensions", new[] { "RuleId" });
            DropIndex("dbo.RuleDeviceSuspensions", new[] { "DeviceId" });
            DropIndex("dbo.RuleDeviceSuspensions", new[] { "RuleId" });
            DropIndex("dbo.RuleAlerts", new[] { "RuleId" });
            // RoleNameIndex and UserNameIndex are given by name rather than by columns, because
            // they carry an explicit name instead of the column-derived one.
            DropIndex("dbo.AspNetRoles", "RoleNameIndex");
            DropIndex("dbo.RolePermissions", new[] { "RoleId" });
            DropIndex("dbo.RolePermissions", new[] { "PermissionType" });
            DropIndex("dbo.ProtocolToDeviceTypes", new[] { "DeviceTypeId" });
            DropIndex("dbo.ProtocolToDeviceTypes", new[] { "ProtocolId" });
            DropIndex("dbo.OauthInfoes", new[] { "UserId" });
            DropIndex("dbo.OauthInfoes", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.OauthInfoes", new[] { "ProtocolId" });
            DropIndex("dbo.GroupNotes", new[] { "UserId" });
            DropIndex("dbo.Rules", new[] { "CreatedBy" });
            DropIndex("dbo.EmailTemplates", new[] { "RuleId" });
            DropIndex("dbo.DeviceNotes", new[] { "UserId" });
            DropIndex("dbo.DeviceNotes", new[] { "DeviceId" });
            DropIndex("dbo.ProtocolToProtocolAdapters", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.ProtocolToProtocolAdapters", new[] { "ProtocolId" });
            DropIndex("dbo.ProtocolInstances", new[] { "ProtocolToProtocolAdapterId" });
            DropIndex("dbo.Devices", new[] { "ProtocolInstanceId" });
            DropIndex("dbo.Devices", new[] { "ProtocolId" });
            DropIndex("dbo.Devices", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.Devices", new[] { "DeviceTypeId" });
            DropIndex("dbo.DeviceInDeviceGroups", new[] { "DeviceGroupId" });
            DropIndex("dbo.DeviceInDeviceGroups", new[] { "DeviceId" });
            DropIndex("dbo.DeviceGroups", new[] { "UserId" });
            DropIndex("dbo.DeviceGroups", new[] { "ParentId" });
            DropIndex("dbo.AspNetUserRoles", new[] { "RoleId" });
            DropIndex("dbo.AspNetUserRoles", new[] { "UserId" });
            DropIndex("dbo.AspNetUserLogins", new[] { "UserId" });
            DropIndex("dbo.AspNetUserClaims", new[] { "UserId" });
            DropIndex("dbo.AspNetUsers", "UserNameIndex");
            DropIndex("dbo.ApiRefreshTokens", new[] { "ApiClient_Id" });
            DropIndex("dbo.ApiRefreshTokens", new[] { "UserId" });
            DropIndex("dbo.BrowserInputActions", new[] { "ActionProfile_Id" });
            // Tables are dropped last, once every foreign key listed in the first pass is gone.
            // SystemComponents is still placed after the four tables that shared its key.
            DropTable("dbo.TransactionEngines");
            DropTable("dbo.ProtocolDefinitions");
            DropTable("dbo.ProtocolAdapters");
            DropTable("dbo.DeviceTypes");
            DropTable("dbo.UserDeviceDisplayProperties");
            DropTable("dbo.Settings");
            DropTable("dbo.SavedReportQueryDevices");
            DropTable("dbo.SavedReportQueries");
            DropTable("dbo.SavedReportQueryColumns");
            DropTable("dbo.RuleGroupSuspensions");
            DropTable("dbo.RuleDeviceSuspensions");
            DropTable("dbo.RuleAlerts");
            DropTable("dbo.AspNetRoles");
            DropTable("dbo.RolePermissions");
            DropTable("dbo.ProtocolToDeviceTypes");
            DropTable("dbo.Permissions");
            DropTable("dbo.OauthInfoes");
            DropTable("dbo.Licenses");
            DropTable("dbo.GroupNotes");
            DropTable("dbo.Rules");
            DropTable("dbo.EmailTemplates");
            DropTable("dbo.DeviceNotes");
            DropTable("dbo.ProtocolToProtocolAdapters");
            DropTable("dbo.ProtocolInstances");
            DropTable("dbo.SystemComponents");
            DropTable("dbo.Devices");
            DropTable("dbo.DeviceInDeviceGroups");
            DropTable("dbo.DeviceGroups");
            DropTable("dbo.AspNetUserRoles");
            DropTable("dbo.AspNetUserLogins");
            DropTable("dbo.AspNetUserClaims");
            DropTable("dbo.AspNetUsers");
            DropTable("dbo.ApiRefreshTokens");
            DropTable("dbo.ApiClients");
            DropTable("dbo.BrowserInputActions");
            // ActionProfiles is dropped after BrowserInputActions, whose ActionProfile_Id column
            // pointed at it.
            DropTable("dbo.ActionProfiles");
        }
    }
}

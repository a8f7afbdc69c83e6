/*
 * An Entity Framework 6 code-based migration that creates the AppPreinstalledApps table and adds
 * columns to the Device, DeploymentReport, MigrationServerAssignment and
 * PackageFileNameAndExtension tables. The migrator runs Up when moving the schema forward past
 * this migration and Down when rolling it back. Down undoes exactly what Up adds, so the two
 * methods must be changed together.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class ReInit : DbMigration
    {
        /// <summary>
        /// Applies the schema changes: one new table with an identity key, then twelve added
        /// columns on four existing tables.
        /// </summary>
        public override void Up()
        {
            // The three DateTimeOffset.Now defaults are evaluated when this code runs, so each
            // column gets a fixed timestamp from the moment of migration rather than a per-row
            // current time. AppID and AppExecutionOrder are plain ints, with no foreign key or
            // index declared here.
            CreateTable(
                "dbo.AppPreinstalledApps",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        AppExecutionOrder = c.Int(nullable: false),
                        AppID = c.Int(nullable: false),
                        PackageName = c.String(),
                        PackageVersionName = c.String(),
                        PackageVersionCode = c.String(),
                        PackageFileName = c.String(),
                        DeviceIdentifier = c.String(maxLength: 256),
                        PackageAppBlocking = c.Boolean(nullable: false, defaultValue: false),
                        PackageHide = c.Boolean(nullable: false, defaultValue: false),
                        PackageTimeout = c.Int(nullable: false, defaultValue: 0),
                        Status = c.Int(nullable: false, defaultValue: 0),
                        PackageCreatedOn = c.DateTimeOffset(nullable: false, precision: 7, defaultValue: DateTimeOffset.Now),
                        PackageModifiedOn = c.DateTimeOffset(nullable: false, precision: 7, defaultValue: DateTimeOffset.Now),
                        PackageExpectedDownloadCompletionTime = c.DateTimeOffset(nullable: false, precision: 7, defaultValue: DateTimeOffset.Now),
                        PackageComment = c.String(),
                        PackageDownloadStatus = c.Boolean(nullable: false, defaultValue: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // Only some string columns get a length: ViewSize and ReportMeta are capped at 128
            // characters, while UserName and DeviceHardwareIdentity have none.
            AddColumn("dbo.Device", "RetainMsiDeviceStatus", c => c.Int(nullable: false));
            AddColumn("dbo.Device", "ViewSize", c => c.String(maxLength: 128));
            AddColumn("dbo.DeploymentReport", "ActionCode", c => c.Int(nullable: false));
            AddColumn("dbo.DeploymentReport", "ReportMeta", c => c.String(maxLength: 128));
            AddColumn("dbo.DeploymentReport", "Severity", c => c.Int(nullable: false));
            AddColumn("dbo.MigrationServerAssignment", "AgentState", c => c.Int(nullable: false));
            AddColumn("dbo.MigrationServerAssignment", "ServiceAgentMigrationRetries", c => c.Int(nullable: false));
            // Like the table defaults above, this default is a single timestamp captured when the
            // migration runs, and existing rows receive it.
            AddColumn("dbo.MigrationServerAssignment", "LastMigrationContact", c => c.DateTimeOffset(nullable: false, precision: 7, defaultValue: DateTimeOffset.Now));
            AddColumn("dbo.MigrationServerAssignment", "GoogleEnterpriseID", c => c.Int(nullable: false));
            AddColumn("dbo.MigrationServerAssignment", "UserName", c => c.String());
            AddColumn("dbo.MigrationServerAssignment", "DeviceHardwareIdentity", c => c.String());
            AddColumn("dbo.PackageFileNameAndExtension", "IsVerified", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        /// <summary>
        /// Reverses Up in the opposite order: the added columns are dropped first, then the new
        /// table.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.PackageFileNameAndExtension", "IsVerified");
            DropColumn("dbo.MigrationServerAssignment", "DeviceHardwareIdentity");
            DropColumn("dbo.MigrationServerAssignment", "UserName");
            DropColumn("dbo.MigrationServerAssignment", "GoogleEnterpriseID");
            DropColumn("dbo.MigrationServerAssignment", "LastMigrationContact");
            DropColumn("dbo.MigrationServerAssignment", "ServiceAgentMigrationRetries");
            DropColumn("dbo.MigrationServerAssignment", "AgentState");
            DropColumn("dbo.DeploymentReport", "Severity");
            DropColumn("dbo.DeploymentReport", "ReportMeta");
            DropColumn("dbo.DeploymentReport", "ActionCode");
            DropColumn("dbo.Device", "ViewSize");
            DropColumn("dbo.Device", "RetainMsiDeviceStatus");
            // Dropping AppPreinstalledApps deletes any rows it holds, so a rollback loses that
            // data.
            DropTable("dbo.AppPreinstalledApps");
        }
    }
}

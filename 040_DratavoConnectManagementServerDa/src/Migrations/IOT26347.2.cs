/*
 * Rekeys DashboardConfig rows from user and group name columns to integer user and group ids. It
 * drops the current primary key and the name columns, then adds id columns, a composite key and
 * foreign keys. Rows that hold one fixed SPKey list and UsersId 0 are copied to each active user
 * of two systems, and the originals are deleted. Down is empty, so this migration has no reverse.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250912182334_IOT-26347")]
    public partial class IOT26347 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The current primary key's name is looked up in sys.key_constraints because it is not
            // known in advance. ALTER TABLE cannot take the name from a variable, so it runs
            // through EXEC, with QUOTENAME wrapping the name. If the table has no primary key,
            // nothing is dropped.
            migrationBuilder.Sql($@"
            DECLARE @key_name sysname;
            SELECT TOP(1) @key_name = name
            FROM sys.key_constraints
            WHERE type = 'PK' AND parent_object_id = OBJECT_ID(N'dbo.DashboardConfig');

            IF @key_name IS NOT NULL
                EXEC('ALTER TABLE dbo.DashboardConfig DROP CONSTRAINT ' + QUOTENAME(@key_name));
            ");
          
            // IF EXISTS lets this step run even when either column is already gone.
            migrationBuilder.Sql($@"
            ALTER TABLE dbo.DashboardConfig DROP COLUMN IF EXISTS [UName];
            ALTER TABLE dbo.DashboardConfig DROP COLUMN IF EXISTS [UGroup];
            ");          

            // NOT NULL columns added to a table that already has rows need defaults. Every
            // existing row gets UsersId 0, which the copy steps below use to find template rows.
            migrationBuilder.Sql($@"
            ALTER TABLE dbo.DashboardConfig
            ADD [UsersId] int NOT NULL CONSTRAINT DF_DashboardConfig_UsersId DEFAULT 0,
                [UsersGroupId] int NOT NULL CONSTRAINT DF_DashboardConfig_UsersGroupId DEFAULT 0,
                [LastUserId] int NULL;
            ");

            // UsersGroupId is left out of the key, so a user can have only one row per SPKey and
            // CType, whatever the group.
            migrationBuilder.Sql($@"
            ALTER TABLE dbo.DashboardConfig
            ADD CONSTRAINT PK_DashboardConfig PRIMARY KEY ([SPKey], [UsersId], [CType]);
            ");

            // WITH NOCHECK skips checking existing rows, so rows that still hold the default 0 do
            // not stop the constraint from being created. Rows inserted later are still checked.
            migrationBuilder.Sql($@"
            ALTER TABLE [dbo].[DashboardConfig]
            WITH NOCHECK ADD CONSTRAINT [FK_DashboardConfig_Users_UsersId] FOREIGN KEY([UsersId]) REFERENCES [dbo].[Users]([Id])
            ");

            migrationBuilder.Sql($@"
            ALTER TABLE [dbo].[DashboardConfig]
            WITH NOCHECK ADD CONSTRAINT [FK_DashboardConfig_UserGroup_UsersGroupId] FOREIGN KEY([UsersGroupId]) REFERENCES [dbo].[UserGroup]([Id])
            ");

            migrationBuilder.Sql($@"
            ALTER TABLE [dbo].[DashboardConfig]
            WITH NOCHECK ADD CONSTRAINT [FK_DashboardConfig_Users_LastUserId] FOREIGN KEY([LastUserId]) REFERENCES [dbo].[Users]([Id])
            ");

            // Makes one copy for each matching user, tied to the matching group with the lowest Id,
            // so each user gets a single row for each SPKey and CType, as PK_DashboardConfig needs.
            migrationBuilder.Sql($@"
            INSERT INTO [DashboardConfig]([SPKey],[JsonStr],[UpdateTime],[CType],[UsersId],[UsersGroupId])
            SELECT DC.SPKey, DC.JsonStr, DC.UpdateTime, DC.CType, U.Id, UG.Id
            FROM DashboardConfig as DC
            INNER JOIN Users as U ON U.SystemId = 1 AND U.Flag = 0
            CROSS APPLY (SELECT TOP(1) G.Id FROM UserGroup as G WHERE G.SystemUserType = 1 AND G.Flag = 0 ORDER BY G.Id) as UG
            WHERE DC.SPKey = ',TotalDevices,TotalPasscodeResets,TotalRemoteWipes,AcceptEnrollmentFlag,IpsecDevices,NewDevicesPieChart,NewDevicesWithConfigurationIssue,PlatformBreakdown,MobileFileSharing,EmailMessagePieChart,EmailProfileList,MissingUpdatesPieChart,InactiveDevices,QuarantinedDevices,AppDistributionListMissingApps,AppDistributionListBundleMissingApps,RemoteActionFailures,DeviceFailures,TotalLostDevices,UnacceptedDevicesCountExceedPieChart,UnacceptedDevicesCountExceedTable,UnacceptedDevicesCountExceedByOwner,DeviceCounterThreshold,' AND DC.UsersId = 0"
            );

            // This step differs from the one above by requiring SystemId 2 and UserType 1 on both
            // the user and the group. Because the two steps ask for different SystemId values, no
            // user gets rows from both. If CROSS APPLY finds no matching group, it returns no row,
            // so those users get no copy.
            migrationBuilder.Sql($@"
            INSERT INTO [DashboardConfig]([SPKey],[JsonStr],[UpdateTime],[CType],[UsersId],[UsersGroupId])
            SELECT DC.SPKey, DC.JsonStr, DC.UpdateTime, DC.CType, U.Id, UG.Id
            FROM DashboardConfig as DC
            INNER JOIN Users as U ON U.SystemId = 2 AND U.UserType = 1 AND U.Flag = 0
            CROSS APPLY (SELECT TOP(1) G.Id FROM UserGroup as G WHERE G.SystemUserType = 2 AND G.UserType = 1 AND G.Flag = 0 ORDER BY G.Id) as UG
            WHERE DC.SPKey = ',TotalDevices,TotalPasscodeResets,TotalRemoteWipes,AcceptEnrollmentFlag,IpsecDevices,NewDevicesPieChart,NewDevicesWithConfigurationIssue,PlatformBreakdown,MobileFileSharing,EmailMessagePieChart,EmailProfileList,MissingUpdatesPieChart,InactiveDevices,QuarantinedDevices,AppDistributionListMissingApps,AppDistributionListBundleMissingApps,RemoteActionFailures,DeviceFailures,TotalLostDevices,UnacceptedDevicesCountExceedPieChart,UnacceptedDevicesCountExceedTable,UnacceptedDevicesCountExceedByOwner,DeviceCounterThreshold,' AND DC.UsersId = 0
            ");

            // This must run after both inserts, because they read the UsersId 0 rows it removes.
            // Rows with UsersId 0 and any other SPKey are kept.
            migrationBuilder.Sql($@"DELETE FROM [DashboardConfig] WHERE SPKey = ',TotalDevices,TotalPasscodeResets,TotalRemoteWipes,AcceptEnrollmentFlag,IpsecDevices,NewDevicesPieChart,NewDevicesWithConfigurationIssue,PlatformBreakdown,MobileFileSharing,EmailMessagePieChart,EmailProfileList,MissingUpdatesPieChart,InactiveDevices,QuarantinedDevices,AppDistributionListMissingApps,AppDistributionListBundleMissingApps,RemoteActionFailures,DeviceFailures,TotalLostDevices,UnacceptedDevicesCountExceedPieChart,UnacceptedDevicesCountExceedTable,UnacceptedDevicesCountExceedByOwner,DeviceCounterThreshold,' AND UsersId = 0");
        }
    
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}

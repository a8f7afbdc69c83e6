/*
 * Entity Framework Core migration that changes SProjectLogicalPollingInterfaces from a key on
 * ProjectId and Id to a key on Id alone. Up drops the log table's foreign key and deletes the
 * inactive interfaces and their log rows. It then drops the IsActive and ProjectId columns,
 * rebuilds the primary key on Id and points the foreign key at it, and finally drops one trigger
 * and a series of stored procedures. Each Up step first checks the system catalog or uses IF
 * EXISTS, so a database left half-migrated can run Up again. Down runs only on SQL Server and
 * rebuilds the composite key from the log rows' ProjectId values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20250214182210_IOT-23428-db-speedup")]
public partial class IOT23428dbspeedup : Migration
{
    /// <summary>
    /// The order of the steps matters. The foreign key goes first because SQL Server will not drop
    /// a primary key that a foreign key still references. The inactive rows go while IsActive still
    /// exists to filter on. The old key goes before ProjectId, which it covers in the shape Down
    /// restores. The new key on Id must exist before the foreign key can reference it.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("""
            ALTER TABLE [dbo].[SDevicePollingInterfaceLog]
            DROP CONSTRAINT IF EXISTS [FK_SDevicePollingInterfaceLog_SProjectLogicalPollingInterfaces];
            """);

        // Rows with IsActive = 0 are deleted, together with the log rows that refer to them, before
        // the column is dropped, since afterwards they could no longer be told apart. The existence
        // check makes a rerun skip this step.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.columns 
                       WHERE Name = N'IsActive' 
                       AND Object_ID = Object_ID(N'SProjectLogicalPollingInterfaces'))
            BEGIN
                DELETE l FROM SDevicePollingInterfaceLog l
                WHERE EXISTS (SELECT 1 FROM SProjectLogicalPollingInterfaces p
                              WHERE p.Id = l.LogicalDeviceId AND p.ProjectId = l.ProjectId AND p.IsActive = 0);
                DELETE FROM SProjectLogicalPollingInterfaces WHERE IsActive = 0;
            END
            """);

        // This must run after the delete above, whose filter reads this column.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.columns 
                       WHERE Name = N'IsActive' 
                       AND Object_ID = Object_ID(N'SProjectLogicalPollingInterfaces'))
            BEGIN
                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                DROP COLUMN IsActive;
            END
            """);

        // Dropping the key first frees ProjectId, since SQL Server refuses to drop a column that a
        // key or index still uses.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.key_constraints WHERE type = 'PK' AND name = 'PK_SProjectLogicalPollingInterfaces')
            BEGIN
                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                DROP CONSTRAINT [PK_SProjectLogicalPollingInterfaces];
            END
            """);

        // SQL Server will not drop a column that still has a default constraint, and that
        // constraint may carry a generated name. The name is therefore read from
        // sys.default_constraints by matching the table and ProjectId's column_id. It is then
        // dropped through EXEC, because ALTER TABLE DROP CONSTRAINT takes only a literal name. The
        // outer check on default_object_id skips the lookup when no default is bound, and the
        // column is still dropped.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.columns 
                       WHERE Name = N'ProjectId' 
                       AND default_object_id <> 0 
                       AND Object_ID = Object_ID(N'SProjectLogicalPollingInterfaces'))
            BEGIN
                DECLARE @DefaultConstraint1 NVARCHAR(255)
                SELECT @DefaultConstraint1 = name FROM sys.default_constraints 
                WHERE parent_object_id = OBJECT_ID('SProjectLogicalPollingInterfaces') AND parent_column_id = (SELECT column_id FROM sys.columns 
                                                                                                                                          WHERE name = 'ProjectId' 
                                                                                                                                            AND object_id = OBJECT_ID('SProjectLogicalPollingInterfaces'))
                IF @DefaultConstraint1 IS NOT NULL
                BEGIN
                    EXEC('ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces] DROP CONSTRAINT ' + @DefaultConstraint1)
                END
    
                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                DROP COLUMN ProjectId;
            END
            """);

        // Adding this key fails if any two remaining rows share an Id, which the old key with
        // ProjectId allowed as long as their ProjectId values differed.
        migrationBuilder.Sql("""
            IF NOT EXISTS (SELECT 1 FROM sys.key_constraints WHERE type = 'PK' AND name = 'PK_SProjectLogicalPollingInterfaces')
            BEGIN
                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                ADD CONSTRAINT [PK_SProjectLogicalPollingInterfaces] PRIMARY KEY CLUSTERED ([Id] ASC);
            END
            """);

        // The log rows are matched against Id alone. WITH CHECK validates existing rows; log rows
        // that pointed to deleted inactive rows were removed together with them above.
        migrationBuilder.Sql("""
            IF NOT EXISTS (SELECT 1 
                           FROM sys.key_constraints 
                           WHERE type = 'F' AND name = 'FK_SDevicePollingInterfaceLog_SProjectLogicalPollingInterfaces')
            BEGIN
                ALTER TABLE [dbo].[SDevicePollingInterfaceLog]  WITH CHECK 
                ADD CONSTRAINT [FK_SDevicePollingInterfaceLog_SProjectLogicalPollingInterfaces] 
                FOREIGN KEY([LogicalDeviceId]) REFERENCES [dbo].[SProjectLogicalPollingInterfaces] ([Id])
            END
            """);

        // The trigger kept ProjectId in step across several device tables; Down shows its body.
        // The match also requires the trigger's parent to be SDeviceHardwareInfo, so a trigger of
        // the same name on another table is left alone.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'TR' AND name = 'TDeviceHardwareInfoProjectIDUpdated' AND parent_object_id = OBJECT_ID('SDeviceHardwareInfo'))
            BEGIN
                DROP TRIGGER [dbo].[TDeviceHardwareInfoProjectIDUpdated];
            END
            """);

        // Each procedure is dropped in a separate batch behind its own check, so a procedure that
        // is already missing only skips its own step. Type 'P' limits the match to SQL stored
        // procedures, so a view or function with the same name is left alone.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDeviceActions')
            BEGIN    
                drop procedure DuplicateDeviceActions
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevices')
            BEGIN    
                drop procedure DuplicateDevices
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevicesAdmins')
            BEGIN    
                drop procedure DuplicateDevicesAdmins
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevicesProps')
            BEGIN    
                drop procedure DuplicateDevicesProps
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateCustomPropDevices')
            BEGIN    
                drop procedure DuplicateCustomPropDevices
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDeviceActionDevices')
            BEGIN    
                drop procedure DuplicateDeviceActionDevices
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDeviceGroups')
            BEGIN    
                drop procedure DuplicateDeviceGroups
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevice2DeviceGroups')
            BEGIN    
                drop procedure DuplicateDevice2DeviceGroups
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicatePollingInterface')
            BEGIN    
                drop procedure DuplicatePollingInterface
            END
            """);

        // The match is by exact name, so DuplicateDevices1 is checked separately from
        // DuplicateDevices, which was dropped earlier.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevices1')
            BEGIN    
                drop procedure DuplicateDevices1
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDeviceConfigs')
            BEGIN    
                drop procedure DuplicateDeviceConfigs
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'DuplicateDevice2HardwareInfo')
            BEGIN    
                drop procedure DuplicateDevice2HardwareInfo
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'CopyGroupsSP')
            BEGIN    
                drop procedure CopyGroupsSP
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'MoveDevicesSP')
            BEGIN    
                drop procedure MoveDevicesSP
            END
            """);

        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'NewCopyProject')
            BEGIN    
                drop procedure NewCopyProject
            END
            """);

        // This is the last step of Up. The key and foreign key changes above have already been
        // applied whether or not any of these procedures existed.
        migrationBuilder.Sql("""
            IF EXISTS (SELECT 1 FROM sys.objects 
                       WHERE type = 'P' AND name = 'UpdateDeviceGroupsActionTargetCount')
            BEGIN    
                drop procedure UpdateDeviceGroupsActionTargetCount
            END
            """);
    }

    /// <summary>
    /// Restores ProjectId, IsActive, the composite key and the trigger, but not the rows that Up
    /// deleted or the dropped procedures. Restored columns take their defaults, so every existing
    /// row gets IsActive 1, and ProjectId 0 unless its log rows carry one.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Every statement in Down uses SQL Server's T-SQL and sys catalog views. On any other
        // provider Down returns here and changes nothing.
        if (migrationBuilder.IsSqlServer() == false)
        {
            return;
        }

        // IF EXISTS lets this step succeed whether or not Up's foreign key on Id is present.
        // Dropping it first is required before the primary key it references can go.
        migrationBuilder.Sql("""
                             ALTER TABLE [dbo].[SDevicePollingInterfaceLog]
                             DROP CONSTRAINT IF EXISTS [FK_SDevicePollingInterfaceLog_SProjectLogicalPollingInterfaces];
                             """);

        // The key on Id alone must be dropped so the composite key can be built once ProjectId is
        // back.
        migrationBuilder.Sql("""
                             IF EXISTS (SELECT 1 FROM sys.key_constraints WHERE type = 'PK' AND name = 'PK_SProjectLogicalPollingInterfaces')
                             BEGIN
                                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                                DROP CONSTRAINT PK_SProjectLogicalPollingInterfaces;
                             END
                             """);

        // NOT NULL with a default lets the column be added to a table that already holds rows.
        // Each row gets 0, then the ProjectId its log rows still carry, so the composite foreign
        // key below validates; rows without log rows keep 0.
        migrationBuilder.Sql("""
                             IF NOT EXISTS (SELECT 1 FROM sys.columns 
                                       WHERE Name = N'ProjectId' 
                                       AND Object_ID = Object_ID(N'SProjectLogicalPollingInterfaces'))
                             BEGIN
                                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                                ADD ProjectId INT CONSTRAINT DF_SProjectLogicalPollingInterfaces_ProjectId DEFAULT ((0)) NOT NULL;
                             END
                             """);

        // The join on LogicalDeviceId = Id copies a log row's ProjectId onto its interface. For
        // example, interface Id 7 with a log row carrying ProjectId 3 ends with ProjectId 3. The
        // statement has no guard, so running Down again only rewrites the same values.
        migrationBuilder.Sql("""
                             UPDATE p SET p.ProjectId = l.ProjectId
                             FROM [dbo].[SProjectLogicalPollingInterfaces] p
                             JOIN [dbo].[SDevicePollingInterfaceLog] l ON l.LogicalDeviceId = p.Id;
                             """);

        // Up deleted every row whose IsActive was 0 and Down does not restore them, so the default
        // of 1 gives no surviving row a 0.
        migrationBuilder.Sql("""
                             IF NOT EXISTS (SELECT 1 FROM sys.columns 
                                       WHERE Name = N'IsActive' 
                                       AND Object_ID = Object_ID(N'SProjectLogicalPollingInterfaces'))
                             BEGIN
                                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                                ADD IsActive INT CONSTRAINT DF_SProjectLogicalPollingInterfaces_IsActive DEFAULT ((1)) NOT NULL;
                             END
                             """);

        // Because Up's key kept Id unique, any ProjectId values still give unique pairs. For
        // example, Id 5 and Id 6, both left with ProjectId 0, become the distinct keys (0, 5) and
        // (0, 6).
        migrationBuilder.Sql("""
                             IF NOT EXISTS (SELECT 1 FROM sys.key_constraints WHERE type = 'PK' AND name = 'PK_SProjectLogicalPollingInterfaces')
                             BEGIN
                                ALTER TABLE [dbo].[SProjectLogicalPollingInterfaces]
                                ADD CONSTRAINT PK_SProjectLogicalPollingInterfaces PRIMARY KEY CLUSTERED ([ProjectId] ASC, [Id] ASC);
                             END
                             """);

        // This step has no existence check. It relies on the drop at the start of Down, which
        // always removes the constraint before it is added here. WITH CHECK validates every
        // existing log row's (LogicalDeviceId, ProjectId) pair against an interface's (Id,
        // ProjectId). The backfill above is what lets these pairs match. A log row with NULL in
        // either column is not checked.
        migrationBuilder.Sql("""
                             ALTER TABLE [dbo].[SDevicePollingInterfaceLog] WITH CHECK
                             ADD CONSTRAINT [FK_SDevicePollingInterfaceLog_SProjectLogicalPollingInterfaces] FOREIGN KEY([LogicalDeviceId], [ProjectId])
                             REFERENCES [dbo].[SProjectLogicalPollingInterfaces] ([Id], [ProjectId])
                             """);

        // CREATE TRIGGER has no guard, so Down expects the trigger to be absent, as Up leaves it.
        // UPDATE(ProjectID) is true whenever the statement sets that column, even to its old
        // value. The deleted pseudo-table holds the pre-update rows and supplies the affected
        // DeviceId and HardwareInfoId values. For those devices, the trigger copies
        // SDevice.ProjectId into SDevice2DeviceGroup, SDeviceFields, SDeviceConfig and the
        // hardware info row itself. That last update writes to the trigger's own table, and with
        // the database option RECURSIVE_TRIGGERS off, the default, it does not fire the trigger
        // again.
        migrationBuilder.Sql("""
                             CREATE TRIGGER [dbo].[TDeviceHardwareInfoProjectIDUpdated] ON [dbo].[SDeviceHardwareInfo] for update as
                             BEGIN
                             	--Restric same devices to  same device group in case of different projects
                             	if not update(ProjectID) return

                             	update
                             		SDevice2DeviceGroup set SDevice2DeviceGroup.ProjectId = SDevice.ProjectId 
                             	from 
                             		SDevice2DeviceGroup, SDevice, deleted 
                             	where 
                             			SDevice.DeviceId=deleted.DeviceId 
                             		and 
                             			SDevice2DeviceGroup.DeviceId=deleted.DeviceId

                             	update
                             		SDeviceFields SET SDeviceFields.ProjectId = SDevice.ProjectId 
                             	from 
                             		SDeviceFields, SDevice, deleted 
                             	where 
                             			SDevice.DeviceId=deleted.DeviceId 
                             		and 
                             			SDeviceFields.DeviceId=deleted.DeviceId

                             	update
                             		SDeviceConfig SET SDeviceConfig.ProjectId = SDevice.ProjectId 
                             	from 
                             		SDeviceConfig, SDevice, deleted 
                             	where 
                             			SDevice.DeviceId=deleted.DeviceId 
                             		and 
                             			SDeviceConfig.DeviceId=deleted.DeviceId

                             	update
                             		SDeviceHardwareInfo SET ProjectId = SDevice.ProjectId 
                             	from 
                             		SDeviceHardwareInfo, SDevice, deleted 
                             	where 
                             			SDevice.DeviceId=deleted.DeviceId 
                             		and 
                             			SDeviceHardwareInfo.HardwareInfoId=deleted.HardwareInfoId
                             END
                             """);
    }
}

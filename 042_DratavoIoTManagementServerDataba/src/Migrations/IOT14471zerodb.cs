/*
 * Rebuilds dbo.Devices and dbo.DeviceStateProperties with raw T-SQL and adds a table type. For
 * each table the script creates a Tmp_ copy with an explicit column list and copies the existing
 * rows into it under an exclusive table lock. It then drops the foreign keys that point at the old
 * table, drops that table, renames the copy into its place, and recreates the primary key, indexes
 * and foreign keys. Before this, Devices loses its outgoing foreign keys and any default
 * constraint matching the Connect name pattern. DeviceStateValues.PropertyId is re-linked to the
 * rebuilt DeviceStateProperties with ON DELETE NO ACTION. The last step creates
 * DeviceStateValuesType with nullable Id, PropertyId, DeviceId and Value columns.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14471zerodb : DbMigration
    {
        /// <summary>
        /// The whole script goes through one Sql call; the false argument is suppressTransaction,
        /// so the migration does not ask Entity Framework to run it outside its transaction, while
        /// the script itself also issues BEGIN TRANSACTION and COMMIT between groups of steps. The
        /// steps must stay in this order. The inbound foreign keys from DeviceInDeviceGroups,
        /// DeviceToCertificates, DeviceNotes and InventoryDevices have to be dropped before DROP
        /// TABLE, because SQL Server refuses to drop a table that a foreign key references. They
        /// can only be re-added once the copy carries the name Devices.
        /// </summary>
        public override void Up()
        {
            // Primary keys are added only after the old table is dropped and the copy renamed,
            // because constraint names are unique per schema and a same-named key must not exist
            // at that point. Each insert is guarded by IF EXISTS, so an empty table is simply
            // rebuilt with no rows, and Id values are copied as they stand. On recreation,
            // InventoryDevices gets ON DELETE NO ACTION, while DeviceNotes, DeviceToCertificates
            // and DeviceInDeviceGroups get ON DELETE CASCADE. So deleting a device removes its
            // notes, certificate links and group memberships, but inventory rows that reference it
            // block the delete.
            Sql(@"
                
                BEGIN TRANSACTION
                SET QUOTED_IDENTIFIER ON
                SET ARITHABORT ON
                SET NUMERIC_ROUNDABORT OFF
                SET CONCAT_NULL_YIELDS_NULL ON
                SET ANSI_NULLS ON
                SET ANSI_PADDING ON
                SET ANSI_WARNINGS ON
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.Devices
                	DROP CONSTRAINT [FK_dbo.Devices_dbo.ProtocolInstances_ProtocolInstanceId]
                GO
                ALTER TABLE dbo.ProtocolInstances SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.Devices
                	DROP CONSTRAINT [FK_dbo.Devices_dbo.ProtocolAdapters_ProtocolAdapterId]
                GO
                ALTER TABLE dbo.ProtocolAdapters SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.Devices
                	DROP CONSTRAINT [FK_dbo.Devices_dbo.ProtocolDefinitions_ProtocolId]
                GO
                ALTER TABLE dbo.ProtocolDefinitions SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.Devices
                	DROP CONSTRAINT [FK_dbo.Devices_dbo.DeviceTypes_DeviceTypeId]
                GO
                ALTER TABLE dbo.DeviceTypes SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
    
                -- there may be a few different names for this constraint. Drop it regardless.
                declare @constraint nvarchar(max)
                select @constraint = name from sys.default_constraints where name like '%DF__Devices__Connect__%'
                IF @constraint is not null BEGIN
                    EXEC('ALTER TABLE Devices DROP CONSTRAINT ' + @constraint)
                END

                CREATE TABLE dbo.Tmp_Devices
                	(
                	Id int NOT NULL,
                	Name nvarchar(150) NULL,
                	Description nvarchar(MAX) NULL,
                	DeviceTypeId int NULL,
                	ProtocolAdapterId int NULL,
                	ProtocolId int NOT NULL,
                	ProtocolInstanceId int NULL,
                	InternalId nvarchar(100) NULL,
                	Approved bit NOT NULL,
                	Deleted bit NOT NULL,
                	ApprovalDate datetimeoffset(7) NULL,
                	LastUpdate datetimeoffset(7) NULL,
                	DiscoverDate datetimeoffset(7) NOT NULL,
                	Status int NOT NULL,
                	Fingerprint nvarchar(256) NULL,
                	ActiveIpAddress nvarchar(50) NULL,
                	LastSeenTime datetimeoffset(7) NULL,
                	ConnectionStatus int NOT NULL,
                	LastConnectionCheckTime datetimeoffset(7) NULL,
                	LastConnectionUpdateTime datetimeoffset(7) NULL,
                	RemoteControlPaId int NULL
                	)  ON [PRIMARY]
                	 TEXTIMAGE_ON [PRIMARY]
                GO
                ALTER TABLE dbo.Tmp_Devices SET (LOCK_ESCALATION = TABLE)
                GO
                IF EXISTS(SELECT * FROM dbo.Devices)
                	 EXEC('INSERT INTO dbo.Tmp_Devices (Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, Fingerprint, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, RemoteControlPaId)
                		SELECT Id, Name, Description, DeviceTypeId, ProtocolAdapterId, ProtocolId, ProtocolInstanceId, InternalId, Approved, Deleted, ApprovalDate, LastUpdate, DiscoverDate, Status, Fingerprint, ActiveIpAddress, LastSeenTime, ConnectionStatus, LastConnectionCheckTime, LastConnectionUpdateTime, RemoteControlPaId FROM dbo.Devices WITH (HOLDLOCK TABLOCKX)')
                GO
                ALTER TABLE dbo.DeviceInDeviceGroups
                	DROP CONSTRAINT [FK_dbo.DeviceInDeviceGroups_dbo.Devices_DeviceId]
                GO
                ALTER TABLE dbo.DeviceToCertificates
                	DROP CONSTRAINT [FK_dbo.DeviceToCertificates_dbo.Devices_DeviceId]
                GO
                ALTER TABLE dbo.DeviceNotes
                	DROP CONSTRAINT [FK_dbo.DeviceNotes_dbo.Devices_DeviceId]
                GO
                ALTER TABLE dbo.InventoryDevices
                	DROP CONSTRAINT [FK_dbo.InventoryDevices_dbo.Devices_DeviceId]
                GO
                DROP TABLE dbo.Devices
                GO
                EXECUTE sp_rename N'dbo.Tmp_Devices', N'Devices', 'OBJECT' 
                GO
                ALTER TABLE dbo.Devices ADD CONSTRAINT
                	[PK_dbo.Devices] PRIMARY KEY CLUSTERED 
                	(
                	Id
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

                GO
                CREATE NONCLUSTERED INDEX IX_DeviceTypeId ON dbo.Devices
                	(
                	DeviceTypeId
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                GO
                CREATE NONCLUSTERED INDEX IX_ProtocolAdapterId ON dbo.Devices
                	(
                	ProtocolAdapterId
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                GO
                CREATE NONCLUSTERED INDEX IX_ProtocolId ON dbo.Devices
                	(
                	ProtocolId
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                GO
                CREATE NONCLUSTERED INDEX IX_ProtocolInstanceId ON dbo.Devices
                	(
                	ProtocolInstanceId
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                GO
                CREATE NONCLUSTERED INDEX IX_InternalId ON dbo.Devices
                	(
                	InternalId
                	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                GO
                ALTER TABLE dbo.Devices ADD CONSTRAINT
                	[FK_dbo.Devices_dbo.DeviceTypes_DeviceTypeId] FOREIGN KEY
                	(
                	DeviceTypeId
                	) REFERENCES dbo.DeviceTypes
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  NO ACTION 

                GO
                ALTER TABLE dbo.Devices ADD CONSTRAINT
                	[FK_dbo.Devices_dbo.ProtocolDefinitions_ProtocolId] FOREIGN KEY
                	(
                	ProtocolId
                	) REFERENCES dbo.ProtocolDefinitions
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  NO ACTION 

                GO
                ALTER TABLE dbo.Devices ADD CONSTRAINT
                	[FK_dbo.Devices_dbo.ProtocolAdapters_ProtocolAdapterId] FOREIGN KEY
                	(
                	ProtocolAdapterId
                	) REFERENCES dbo.ProtocolAdapters
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  NO ACTION 

                GO
                ALTER TABLE dbo.Devices ADD CONSTRAINT
                	[FK_dbo.Devices_dbo.ProtocolInstances_ProtocolInstanceId] FOREIGN KEY
                	(
                	ProtocolInstanceId
                	) REFERENCES dbo.ProtocolInstances
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  NO ACTION 

                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.InventoryDevices ADD CONSTRAINT
                	[FK_dbo.InventoryDevices_dbo.Devices_DeviceId] FOREIGN KEY
                	(
                	DeviceId
                	) REFERENCES dbo.Devices
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  NO ACTION 

                GO
                ALTER TABLE dbo.InventoryDevices SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.DeviceNotes ADD CONSTRAINT
                	[FK_dbo.DeviceNotes_dbo.Devices_DeviceId] FOREIGN KEY
                	(
                	DeviceId
                	) REFERENCES dbo.Devices
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  CASCADE 

                GO
                ALTER TABLE dbo.DeviceNotes SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.DeviceToCertificates ADD CONSTRAINT
                	[FK_dbo.DeviceToCertificates_dbo.Devices_DeviceId] FOREIGN KEY
                	(
                	DeviceId
                	) REFERENCES dbo.Devices
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  CASCADE 

                GO
                ALTER TABLE dbo.DeviceToCertificates SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                BEGIN TRANSACTION
                GO
                ALTER TABLE dbo.DeviceInDeviceGroups ADD CONSTRAINT
                	[FK_dbo.DeviceInDeviceGroups_dbo.Devices_DeviceId] FOREIGN KEY
                	(
                	DeviceId
                	) REFERENCES dbo.Devices
                	(
                	Id
                	) ON UPDATE  NO ACTION 
                	 ON DELETE  CASCADE 

                GO
                ALTER TABLE dbo.DeviceInDeviceGroups SET (LOCK_ESCALATION = TABLE)
                GO
                COMMIT
                

-----------


/* To prevent any potential data loss issues, you should review this script in detail before running it outside the context of the database designer.*/
BEGIN TRANSACTION
SET QUOTED_IDENTIFIER ON
SET ARITHABORT ON
SET NUMERIC_ROUNDABORT OFF
SET CONCAT_NULL_YIELDS_NULL ON
SET ANSI_NULLS ON
SET ANSI_PADDING ON
SET ANSI_WARNINGS ON
COMMIT
BEGIN TRANSACTION
GO
CREATE TABLE dbo.Tmp_DeviceStateProperties
	(
	Id int NOT NULL,
	Name nvarchar(256) NOT NULL
	)  ON [PRIMARY]
GO
ALTER TABLE dbo.Tmp_DeviceStateProperties SET (LOCK_ESCALATION = TABLE)
GO
IF EXISTS(SELECT * FROM dbo.DeviceStateProperties)
	 EXEC('INSERT INTO dbo.Tmp_DeviceStateProperties (Id, Name)
		SELECT Id, Name FROM dbo.DeviceStateProperties WITH (HOLDLOCK TABLOCKX)')
GO
ALTER TABLE dbo.DeviceStateValues
	DROP CONSTRAINT FK_DeviceStateValues_DeviceStateProperties
GO
DROP TABLE dbo.DeviceStateProperties
GO
EXECUTE sp_rename N'dbo.Tmp_DeviceStateProperties', N'DeviceStateProperties', 'OBJECT' 
GO
ALTER TABLE dbo.DeviceStateProperties ADD CONSTRAINT
	PK_DeviceStateProperties PRIMARY KEY CLUSTERED 
	(
	Id
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

GO
COMMIT
BEGIN TRANSACTION
GO
ALTER TABLE dbo.DeviceStateValues ADD CONSTRAINT
	FK_DeviceStateValues_DeviceStateProperties FOREIGN KEY
	(
	PropertyId
	) REFERENCES dbo.DeviceStateProperties
	(
	Id
	) ON UPDATE  NO ACTION 
	 ON DELETE  NO ACTION 
	
GO
ALTER TABLE dbo.DeviceStateValues SET (LOCK_ESCALATION = TABLE)
GO
COMMIT


CREATE TYPE [dbo].[DeviceStateValuesType] AS TABLE(
	[Id] [int] NULL,
	[PropertyId] [int] NULL,
	[DeviceId] [int] NULL,
	[Value] [nvarchar](max) NULL
)
GO





                ", false);
        }
        
        /// <summary>
        /// Down is empty, so rolling back past this migration leaves both rebuilt tables, their
        /// recreated keys and indexes, and the DeviceStateValuesType type in place; an earlier
        /// schema has to be restored by other means.
        /// </summary>
        public override void Down()
        {
        }
    }
}

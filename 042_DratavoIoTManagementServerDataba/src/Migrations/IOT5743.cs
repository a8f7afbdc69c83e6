/*
 * Reworks three tables that each shared their primary key with SystemComponents (DeviceTypes,
 * ProtocolAdapters, ProtocolDefinitions) into standalone tables with their own identity key and
 * their own InternalId and Name columns, then drops SystemComponents. Up first uses EF calls to
 * drop and recreate the keys and foreign keys. It then uses raw Sql blocks to rebuild each table
 * as a "2" copy with an IdOld column. IdOld is used to translate every foreign key that points at
 * the table from the old Id to the new one. Each copy then replaces the original by drop and
 * sp_rename. Down reverses the schema but not the data.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT5743 : DbMigration
    {
        /// <summary>
        /// Steps run strictly in the listed order, and later Sql blocks drop or reference
        /// constraints and tables by names left behind by earlier steps, so renaming a constraint
        /// or moving a block breaks the statements after it.
        /// </summary>
        public override void Up()
        {
            // These three foreign keys link each table's Id to SystemComponents; removing them
            // here is what lets SystemComponents itself be dropped at the end of Up.
            DropForeignKey("dbo.DeviceTypes", "Id", "dbo.SystemComponents");
            DropForeignKey("dbo.ProtocolAdapters", "Id", "dbo.SystemComponents");
            DropForeignKey("dbo.ProtocolDefinitions", "Id", "dbo.SystemComponents");
            // Every foreign key that references one of the three primary keys is dropped here,
            // because SQL Server will not drop a primary key that a foreign key still references.
            DropForeignKey("dbo.Devices", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.OauthInfoes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.OauthInfoes", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "DeviceTypeId", "dbo.DeviceTypes");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.DeviceTypes", "ParentId", "dbo.DeviceTypes");
            DropForeignKey("dbo.Devices", "DeviceTypeId", "dbo.DeviceTypes");
            // These indexes on Id served the SystemComponents foreign keys that were just removed.
            DropIndex("dbo.DeviceTypes", new[] { "Id" });
            DropIndex("dbo.ProtocolAdapters", new[] { "Id" });
            DropIndex("dbo.ProtocolDefinitions", new[] { "Id" });
            DropPrimaryKey("dbo.DeviceTypes");
            DropPrimaryKey("dbo.ProtocolDefinitions");
            DropPrimaryKey("dbo.ProtocolAdapters");
            // Name and InternalId match the columns of the replacement tables created below, which
            // fill them from SystemComponents.
            AddColumn("dbo.DeviceTypes", "InternalId", c => c.String());
            AddColumn("dbo.DeviceTypes", "Name", c => c.String());
            AddColumn("dbo.ProtocolDefinitions", "InternalId", c => c.String());
            AddColumn("dbo.ProtocolDefinitions", "Name", c => c.String());
            AddColumn("dbo.ProtocolAdapters", "InternalId", c => c.String());
            AddColumn("dbo.ProtocolAdapters", "Name", c => c.String());
            AlterColumn("dbo.DeviceTypes", "Id", c => c.Int(nullable: false, identity: true));
            AlterColumn("dbo.ProtocolDefinitions", "Id", c => c.Int(nullable: false, identity: true));
            AlterColumn("dbo.ProtocolAdapters", "Id", c => c.Int(nullable: false, identity: true));
            AddPrimaryKey("dbo.DeviceTypes", "Id");
            AddPrimaryKey("dbo.ProtocolDefinitions", "Id");
            AddPrimaryKey("dbo.ProtocolAdapters", "Id");
            // EF names these constraints FK_dbo.<Dependent>_dbo.<Principal>_<Column>; the Sql
            // blocks below drop them by exactly those names and recreate them against the "2"
            // tables without an ON DELETE clause, so cascadeDelete does not carry through the
            // swap.
            AddForeignKey("dbo.Devices", "ProtocolId", "dbo.ProtocolDefinitions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolId", "dbo.ProtocolDefinitions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id", cascadeDelete: true);
            AddForeignKey("dbo.OauthInfoes", "ProtocolId", "dbo.ProtocolDefinitions", "Id", cascadeDelete: true);
            AddForeignKey("dbo.OauthInfoes", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ProtocolToDeviceTypes", "DeviceTypeId", "dbo.DeviceTypes", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ProtocolToDeviceTypes", "ProtocolId", "dbo.ProtocolDefinitions", "Id", cascadeDelete: true);
            // This self-reference lives on the old DeviceTypes table and disappears with it at
            // 156; the replacement is the constraint added at 115.
            AddForeignKey("dbo.DeviceTypes", "ParentId", "dbo.DeviceTypes", "Id");
            AddForeignKey("dbo.Devices", "DeviceTypeId", "dbo.DeviceTypes", "Id");
            
            // IDENTITY(1,1) hands out fresh Ids, while IdOld keeps each row's pre-migration Id so
            // that every reference can be translated from old to new.
            Sql(@"
-- Fix DeviceTypes table (deleting SystemComponents, add identity column)
CREATE TABLE [dbo].[DeviceTypes2](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[InternalId] [nvarchar](max) NULL,
	[Name] [nvarchar](max) NULL,
	[IsAbstract] [bit] NOT NULL,
	[DeviceProfile] [nvarchar](max) NULL,
	[ParentId] [int] NULL,	
	[IdOld] [int]
 CONSTRAINT [PK_dbo.DeviceTypes2] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
");

            // With no column list, the selected values fill the non-identity columns in declared
            // order (InternalId, Name, IsAbstract, DeviceProfile, ParentId, IdOld), so a change to
            // either list must be mirrored in the other. The inner join copies only device types
            // that have a SystemComponents row with the same Id. For example, old Id 17 might get
            // new Id 1 and keep IdOld 17.
            Sql(@"
insert into DeviceTypes2
	select 
		SC.InternalId,
		SC.Name,
		DT.IsAbstract,
		DT.DeviceProfile,
		DT.ParentId,		
		SC.Id
		FROM SystemComponents SC Inner Join DeviceTypes DT On SC.id = DT.Id;
");

            // After the copy, ParentId still holds old Ids; the self-join on IdOld rewrites them,
            // so a parent with old Id 17 that became 1 yields ParentId 1. NULL parents and parents
            // matching no IdOld are left unchanged, and an unmatched value makes the WITH CHECK
            // constraint below fail.
            Sql(@"
-- fix parentId as well
Update DT2 Set DT2.ParentId = DT22.Id FROm DeviceTypes2 DT2 inner join DeviceTypes2 DT22 on DT2.ParentId = DT22.IdOld
");
            // WITH CHECK validates the existing rows as the constraint is created, and the CHECK
            // CONSTRAINT statement that follows enables it.
            Sql(@"
ALTER TABLE [dbo].[DeviceTypes2]  WITH CHECK ADD  CONSTRAINT [FK_dbo.DeviceTypes2_dbo.DeviceTypes2_ParentId] FOREIGN KEY([ParentId])
REFERENCES [dbo].[DeviceTypes2] ([Id])
");
            Sql(@"
ALTER TABLE [dbo].[DeviceTypes2] CHECK CONSTRAINT [FK_dbo.DeviceTypes2_dbo.DeviceTypes2_ParentId]
");
            // The constraint created at 80 must go before the Update, because the new Ids written
            // next need not exist in the old DeviceTypes table.
            Sql(@"
-- fix dependant table: Devices select * from devices
Alter Table Devices Drop constraint [FK_dbo.Devices_dbo.DeviceTypes_DeviceTypeId]
");
            // A device with DeviceTypeId 17 becomes 1 in the example above; rows whose
            // DeviceTypeId matches no IdOld keep their old value.
            Sql(@"
Update D Set DeviceTypeId = DT2.Id From Devices D inner join DeviceTypes2 DT2 on D.DeviceTypeId = DT2.IdOld
");
            // The constraint now references DeviceTypes2; it keeps its old name, and after the
            // sp_rename at 159 it follows the renamed table.
            Sql(@"
ALTER TABLE [dbo].[Devices]  WITH CHECK ADD  CONSTRAINT [FK_dbo.Devices_dbo.DeviceTypes_DeviceTypeId] FOREIGN KEY([DeviceTypeId])
REFERENCES [dbo].[DeviceTypes2] ([Id])
");
            Sql(@"
ALTER TABLE [dbo].[Devices] CHECK CONSTRAINT [FK_dbo.Devices_dbo.DeviceTypes_DeviceTypeId]
");
            // Same drop, translate and recreate sequence for the DeviceTypeId link created at 77.
            Sql(@"
-- fix dependant table: select * from ProtocolToDeviceTypes
Alter Table ProtocolToDeviceTypes Drop Constraint [FK_dbo.ProtocolToDeviceTypes_dbo.DeviceTypes_DeviceTypeId]
");

            Sql(@"
Update PTDT Set DeviceTypeId = DT2.Id From DeviceTypes2 DT2 inner join ProtocolToDeviceTypes PTDT on DT2.Idold = PTDT.DeviceTypeId
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToDeviceTypes]  WITH CHECK ADD  CONSTRAINT [FK_dbo.ProtocolToDeviceTypes_dbo.DeviceTypes_DeviceTypeId] FOREIGN KEY([DeviceTypeId])
REFERENCES [dbo].[DeviceTypes2] ([Id])
");
            Sql(@"
ALTER TABLE [dbo].[ProtocolToDeviceTypes] CHECK CONSTRAINT [FK_dbo.ProtocolToDeviceTypes_dbo.DeviceTypes_DeviceTypeId]
");
            // IdOld is removed only after both dependents of DeviceTypes have been translated,
            // since no later step can map old DeviceTypes Ids.
            Sql(@"
-- drop and switch
Alter Table DeviceTypes2 drop column [idOld]
");
            // The drop succeeds only because every foreign key that referenced DeviceTypes was
            // redirected above; its own ParentId constraint goes with it.
            Sql(@"
Drop table DeviceTypes
");
            // After the rename, the primary key and the self-reference keep their "2" names, which
            // is why Down refers to them by name.
            Sql(@"
sp_rename 'DeviceTypes2', 'DeviceTypes'
");



            // Same rebuild for ProtocolAdapters, carrying IsConnected and Address across.
            Sql(@"
-- Fix ProtocolAdapters table (deleting SystemComponents, add identity column)
CREATE TABLE [dbo].[ProtocolAdapters2](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[InternalId] [nvarchar](max) NULL,
	[Name] [nvarchar](max) NULL,
	[IsConnected] [bit] NOT NULL,
	[Address] [nvarchar](max) NULL,	
	[IdOld] [int]
 CONSTRAINT [PK_dbo.ProtocolAdapters2] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
");

            // The selected values again match the non-identity column order, and adapters without
            // a SystemComponents row of the same Id are not copied.
            Sql(@"
insert into [ProtocolAdapters2]
	select 
		SC.InternalId,
		SC.Name,
		Pa.IsConnected,
		pa.Address,
		SC.Id
		FROM SystemComponents SC Inner Join ProtocolAdapters PA On SC.id = PA.Id
");

            // ProtocolAdapters has three dependents (OauthInfoes, ProtocolToProtocolAdapters,
            // Devices), and each one gets the same drop, translate and recreate sequence; this
            // constraint is the one created at 76.
            Sql(@"
-- fix dependant table: select * from OauthInfoes
Alter Table OAuthInfoes Drop Constraint [FK_dbo.OauthInfoes_dbo.ProtocolAdapters_ProtocolAdapterId]
");

            // An OauthInfoes row pointing at adapter old Id 5, stored with IdOld 5 and new Id 2,
            // is updated to 2.
            Sql(@"
Update OI Set ProtocolAdapterId = PA2.Id From [ProtocolAdapters2] PA2 inner join OauthInfoes OI on OI.ProtocolAdapterId = PA2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[OauthInfoes]  WITH CHECK ADD  CONSTRAINT [FK_dbo.OauthInfoes_dbo.ProtocolAdapters_ProtocolAdapterId] FOREIGN KEY([ProtocolAdapterId])
REFERENCES [dbo].[ProtocolAdapters2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[OauthInfoes] CHECK CONSTRAINT [FK_dbo.OauthInfoes_dbo.ProtocolAdapters_ProtocolAdapterId]
");
            
            // Translates the link created at 74.
            Sql(@"
-- fix dependant table: select * from ProtocolToProtocolAdapters
Alter Table ProtocolToProtocolAdapters Drop Constraint [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolAdapters_ProtocolAdapterId]
");

            Sql(@"
Update PTPA Set ProtocolAdapterId = PA2.Id From ProtocolAdapters2 PA2 inner join ProtocolToProtocolAdapters PTPA on PTPA.ProtocolAdapterId = PA2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToProtocolAdapters]  WITH CHECK ADD  CONSTRAINT [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolAdapters_ProtocolAdapterId] FOREIGN KEY([ProtocolAdapterId])
REFERENCES [dbo].[ProtocolAdapters2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToProtocolAdapters] CHECK CONSTRAINT [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolAdapters_ProtocolAdapterId]
");
            
            // Translates the link created at 72.
            Sql(@"
-- fix dependant table: select * from Devices
Alter Table Devices Drop Constraint [FK_dbo.Devices_dbo.ProtocolAdapters_ProtocolAdapterId]
");

            Sql(@"
Update D Set ProtocolAdapterId = PA2.Id From ProtocolAdapters2 PA2 inner join Devices D on D.ProtocolAdapterId = PA2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[Devices]  WITH CHECK ADD  CONSTRAINT [FK_dbo.Devices_dbo.ProtocolAdapters_ProtocolAdapterId] FOREIGN KEY([ProtocolAdapterId])
REFERENCES [dbo].[ProtocolAdapters2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[Devices] CHECK CONSTRAINT [FK_dbo.Devices_dbo.ProtocolAdapters_ProtocolAdapterId]
");
            
            // IdOld is dropped only after all three adapter dependents have been translated.
            Sql(@"
-- drop and switch
Alter Table [ProtocolAdapters2] drop column [idOld]
");

            // This drop needs every foreign key into ProtocolAdapters to have been redirected to
            // ProtocolAdapters2 first.
            Sql(@"
Drop table [ProtocolAdapters]
");

            Sql(@"
sp_rename 'ProtocolAdapters2', 'ProtocolAdapters'
");

            
            // Same rebuild for ProtocolDefinitions, carrying ProtocolProfile and the xml column
            // ProtocolAdapterDef across.
            Sql(@"
-- Fix [ProtocolDefinitions] table (deleting SystemComponents, add identity column)
CREATE TABLE [dbo].[ProtocolDefinitions2](
	[Id] [int] IDENTITY(1,1) NOT NULL,
	[InternalId] [nvarchar](max) NULL,
	[Name] [nvarchar](max) NULL,
	[ProtocolProfile] [nvarchar](max) NULL,
	[ProtocolAdapterDef] [xml] NULL,
	[IdOld] [int]
 CONSTRAINT [PK_dbo.ProtocolDefinitions2] PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
");

            // The selected values match the non-identity column order of ProtocolDefinitions2, and
            // only definitions with a matching SystemComponents row are copied.
            Sql(@"
insert into [ProtocolDefinitions2]
	select 
		SC.InternalId,
		SC.Name,
		PD.ProtocolProfile,
		PD.ProtocolAdapterDef,
		SC.Id
		FROM SystemComponents SC Inner Join ProtocolDefinitions PD On SC.id = PD.Id
");

            // ProtocolDefinitions has four dependents (OauthInfoes, ProtocolToDeviceTypes,
            // ProtocolToProtocolAdapters, Devices); this first one translates the link created at
            // 75.
            Sql(@"
-- fix dependant table: select * from OauthInfoes
Alter Table OAuthInfoes Drop Constraint [FK_dbo.OauthInfoes_dbo.ProtocolDefinitions_ProtocolId]
");

            Sql(@"
Update OI Set ProtocolId = PD2.Id From [ProtocolDefinitions2] Pd2 inner join OauthInfoes OI on OI.ProtocolId = PD2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[OauthInfoes]  WITH CHECK ADD  CONSTRAINT [FK_dbo.OauthInfoes_dbo.ProtocolDefinitions_ProtocolId] FOREIGN KEY([ProtocolId])
REFERENCES [dbo].[ProtocolDefinitions2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[OauthInfoes] CHECK CONSTRAINT [FK_dbo.OauthInfoes_dbo.ProtocolDefinitions_ProtocolId]
");
            
            // Only ProtocolId is touched here; the DeviceTypeId column of the same table was
            // already moved to the rebuilt DeviceTypes.
            Sql(@"


-- fix dependant table: select * from ProtocolToDeviceTypes
Alter Table ProtocolToDeviceTypes Drop Constraint [FK_dbo.ProtocolToDeviceTypes_dbo.ProtocolDefinitions_ProtocolId]
");

            Sql(@"
Update PTDT Set ProtocolId = PD2.Id From [ProtocolDefinitions2] Pd2 inner join ProtocolToDeviceTypes PTDT on PTDT.ProtocolId = PD2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToDeviceTypes]  WITH CHECK ADD  CONSTRAINT [FK_dbo.ProtocolToDeviceTypes_dbo.ProtocolDefinitions_ProtocolId] FOREIGN KEY([ProtocolId])
REFERENCES [dbo].[ProtocolDefinitions2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToDeviceTypes] CHECK CONSTRAINT [FK_dbo.ProtocolToDeviceTypes_dbo.ProtocolDefinitions_ProtocolId]
");
            
            // Translates the link created at 73; the ProtocolAdapterId column of this table was
            // already handled in the adapter section.
            Sql(@"
-- fix dependant table: select * from ProtocolToProtocolAdapters
Alter Table ProtocolToProtocolAdapters Drop Constraint [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolDefinitions_ProtocolId]
");

            Sql(@"
Update PTPA Set ProtocolId = PD2.Id From [ProtocolDefinitions2] Pd2 inner join ProtocolToProtocolAdapters PTPA on PTPA.ProtocolId = PD2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToProtocolAdapters]  WITH CHECK ADD  CONSTRAINT [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolDefinitions_ProtocolId] FOREIGN KEY([ProtocolId])
REFERENCES [dbo].[ProtocolDefinitions2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[ProtocolToProtocolAdapters] CHECK CONSTRAINT [FK_dbo.ProtocolToProtocolAdapters_dbo.ProtocolDefinitions_ProtocolId]
");
            
            // Translates the link created at 71.
            Sql(@"
-- fix dependant table: select * from Devices
Alter Table Devices Drop Constraint [FK_dbo.Devices_dbo.ProtocolDefinitions_ProtocolId]
");

            Sql(@"
Update D Set ProtocolId = PD2.Id From [ProtocolDefinitions2] Pd2 inner join Devices D on D.ProtocolId = PD2.IdOld
");
            
            Sql(@"
ALTER TABLE [dbo].[Devices]  WITH CHECK ADD  CONSTRAINT [FK_dbo.Devices_dbo.ProtocolDefinitions_ProtocolId] FOREIGN KEY([ProtocolId])
REFERENCES [dbo].[ProtocolDefinitions2] ([Id])
");
            
            Sql(@"
ALTER TABLE [dbo].[Devices] CHECK CONSTRAINT [FK_dbo.Devices_dbo.ProtocolDefinitions_ProtocolId]
");
            
            // IdOld is dropped once all four definition dependents have been translated.
            Sql(@"
-- drop and switch
Alter Table [ProtocolDefinitions2] drop column [idOld]
");

            // The drop needs all four referencing constraints to point at ProtocolDefinitions2
            // first.
            Sql(@"
Drop table [ProtocolDefinitions]
");

            Sql(@"
sp_rename 'ProtocolDefinitions2', 'ProtocolDefinitions'
");

            // SystemComponents goes last because all three INSERT ... SELECT blocks read from it;
            // its InternalId and Name values now live in the rebuilt tables.
            DropTable("dbo.SystemComponents");
        }
        
        /// <summary>
        /// Down restores the schema only: SystemComponents comes back empty, the InternalId and
        /// Name values dropped below are not copied anywhere, and the Ids assigned by Up are not
        /// changed back.
        /// </summary>
        public override void Down()
        {
            CreateTable(
                "dbo.SystemComponents",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InternalId = c.String(),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            DropForeignKey("dbo.Devices", "DeviceTypeId", "dbo.DeviceTypes");
            // This drops by constraint name, because the self-reference was created as
            // DeviceTypes2's constraint and kept that name after the rename.
            DropForeignKey("dbo.DeviceTypes", "FK_dbo.DeviceTypes2_dbo.DeviceTypes2_ParentId");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.ProtocolToDeviceTypes", "DeviceTypeId", "dbo.DeviceTypes");
            DropForeignKey("dbo.OauthInfoes", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.OauthInfoes", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolId", "dbo.ProtocolDefinitions");
            DropForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.Devices", "ProtocolId", "dbo.ProtocolDefinitions");
            // The primary keys also still carry the names of the "2" tables they were created on.
            DropPrimaryKey("dbo.ProtocolAdapters", "PK_dbo.ProtocolAdapters2");
            DropPrimaryKey("dbo.ProtocolDefinitions", "PK_dbo.ProtocolDefinitions2");
            DropPrimaryKey("dbo.DeviceTypes", "PK_dbo.DeviceTypes2");
            // The identity property is removed so that Id can again hold the values of the
            // SystemComponents rows.
            AlterColumn("dbo.ProtocolAdapters", "Id", c => c.Int(nullable: false));
            AlterColumn("dbo.ProtocolDefinitions", "Id", c => c.Int(nullable: false));
            AlterColumn("dbo.DeviceTypes", "Id", c => c.Int(nullable: false));
            DropColumn("dbo.ProtocolAdapters", "Name");
            DropColumn("dbo.ProtocolAdapters", "InternalId");
            DropColumn("dbo.ProtocolDefinitions", "Name");
            DropColumn("dbo.ProtocolDefinitions", "InternalId");
            DropColumn("dbo.DeviceTypes", "Name");
            DropColumn("dbo.DeviceTypes", "InternalId");
            AddPrimaryKey("dbo.ProtocolAdapters", "Id");
            AddPrimaryKey("dbo.ProtocolDefinitions", "Id");
            AddPrimaryKey("dbo.DeviceTypes", "Id");
            // These indexes on Id support the foreign keys to SystemComponents that are added at
            // the end.
            CreateIndex("dbo.ProtocolDefinitions", "Id");
            CreateIndex("dbo.ProtocolAdapters", "Id");
            CreateIndex("dbo.DeviceTypes", "Id");
            // The constraints are recreated without cascadeDelete, so deleting a principal row is
            // refused while dependents exist.
            AddForeignKey("dbo.Devices", "DeviceTypeId", "dbo.DeviceTypes", "Id");
            AddForeignKey("dbo.DeviceTypes", "ParentId", "dbo.DeviceTypes", "Id");
            AddForeignKey("dbo.ProtocolToDeviceTypes", "ProtocolId", "dbo.ProtocolDefinitions", "Id");
            AddForeignKey("dbo.ProtocolToDeviceTypes", "DeviceTypeId", "dbo.DeviceTypes", "Id");
            AddForeignKey("dbo.OauthInfoes", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
            AddForeignKey("dbo.OauthInfoes", "ProtocolId", "dbo.ProtocolDefinitions", "Id");
            AddForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
            AddForeignKey("dbo.ProtocolToProtocolAdapters", "ProtocolId", "dbo.ProtocolDefinitions", "Id");
            AddForeignKey("dbo.Devices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
            AddForeignKey("dbo.Devices", "ProtocolId", "dbo.ProtocolDefinitions", "Id");
            // Each existing Id in these tables needs a SystemComponents row with the same Id for
            // these constraints to be added.
            AddForeignKey("dbo.ProtocolDefinitions", "Id", "dbo.SystemComponents", "Id");
            AddForeignKey("dbo.ProtocolAdapters", "Id", "dbo.SystemComponents", "Id");
            AddForeignKey("dbo.DeviceTypes", "Id", "dbo.SystemComponents", "Id");
        }
    }
}

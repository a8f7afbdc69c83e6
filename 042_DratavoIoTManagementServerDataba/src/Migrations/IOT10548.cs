/*
 * Schema migration that moves device inventory into named reports and reworks the InventoryDevices
 * table. Up creates four tables: InventoryReports, its per-device link table
 * InventoryReportDevices, and two tables that hang off a report, one for protocol adapter settings
 * and one for warnings. It then adds timestamp and name columns to InventoryDevices, widens Ip and
 * MacAddress, and makes ProtocolAdapterId optional. Down undoes these steps in reverse order, so
 * each foreign key is removed before the index, column or table it depends on.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10548 : DbMigration
    {
        public override void Up()
        {
            // The foreign key and index on ProtocolAdapterId are dropped first because the column
            // is altered to nullable further down, and SQL Server will not alter a column while an
            // index or foreign key depends on it; both are recreated after the change.
            DropForeignKey("dbo.InventoryDevices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropIndex("dbo.InventoryDevices", new[] { "ProtocolAdapterId" });
            // Each row links one device to one report and records when the device was first and
            // last at that report. Deleting either the device or the report removes the link rows
            // through the cascading keys. The composite IX_OrderBySeenLastTime index covers
            // sorting by Seen and then by last time.
            CreateTable(
                "dbo.InventoryReportDevices",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InventoryDeviceId = c.Int(nullable: false),
                        InventoryReportId = c.Int(nullable: false),
                        FirstTimeAtThisReport = c.DateTimeOffset(precision: 7),
                        LastTimeAtThisReport = c.DateTimeOffset(precision: 7),
                        Seen = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.InventoryDevices", t => t.InventoryDeviceId, cascadeDelete: true)
                .ForeignKey("dbo.InventoryReports", t => t.InventoryReportId, cascadeDelete: true)
                .Index(t => t.InventoryReportId)
                .Index(t => t.InventoryDeviceId)
                .Index(t => t.LastTimeAtThisReport)
                .Index(t => new { t.Seen, t.LastTimeAtThisReport }, name: "IX_OrderBySeenLastTime")
                .Index(t => t.FirstTimeAtThisReport);
            
            CreateTable(
                "dbo.InventoryReports",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 250),
                        PreviousSearchStartedAt = c.DateTimeOffset(precision: 7),
                        PreviousSearchFinishedAt = c.DateTimeOffset(precision: 7),
                        LastSearchStartedAt = c.DateTimeOffset(precision: 7),
                        LastSearchFinishedAt = c.DateTimeOffset(precision: 7),
                        LastUpdatedTime = c.DateTimeOffset(precision: 7),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name)
                .Index(t => t.PreviousSearchStartedAt)
                .Index(t => t.PreviousSearchFinishedAt)
                .Index(t => t.LastSearchStartedAt)
                .Index(t => t.LastSearchFinishedAt)
                .Index(t => t.LastUpdatedTime);
            
            // Stores settings for each protocol adapter used by a report. Deleting the report or
            // the adapter cascades to these rows. AdapterVersion has no maximum length, so it
            // cannot be indexed like the other string columns.
            CreateTable(
                "dbo.InventoryReportProtocolAdapterConfigs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InventoryReportId = c.Int(nullable: false),
                        ProtocolAdapterId = c.Int(nullable: false),
                        AdapterVersion = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.InventoryReports", t => t.InventoryReportId, cascadeDelete: true)
                .ForeignKey("dbo.ProtocolAdapters", t => t.ProtocolAdapterId, cascadeDelete: true)
                .Index(t => t.InventoryReportId)
                .Index(t => t.ProtocolAdapterId);
            
            // ProtocolAdapterId and WarningCode are nullable, so a warning can belong to a report
            // without naming an adapter. The adapter key has no cascade, so an adapter that is
            // still referenced by warnings cannot be deleted; deleting the report removes its
            // warnings.
            CreateTable(
                "dbo.InventoryReportWarnings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InventoryReportId = c.Int(nullable: false),
                        ProtocolAdapterId = c.Int(),
                        WarningCode = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.InventoryReports", t => t.InventoryReportId, cascadeDelete: true)
                .ForeignKey("dbo.ProtocolAdapters", t => t.ProtocolAdapterId)
                .Index(t => t.InventoryReportId)
                .Index(t => t.ProtocolAdapterId);
            
            // All new columns are nullable, so existing device rows receive NULL and need no
            // default value.
            AddColumn("dbo.InventoryDevices", "DeviceName", c => c.String(maxLength: 256));
            AddColumn("dbo.InventoryDevices", "LastUpdatedTime", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.InventoryDevices", "FirstFoundTime", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.InventoryDevices", "LastSeenTime", c => c.DateTimeOffset(precision: 7));
            AddColumn("dbo.InventoryDevices", "FirstSeenTime", c => c.DateTimeOffset(precision: 7));
            // Down narrows Ip back to 15 characters and MacAddress back to 20. Any value longer
            // than that stops the rollback.
            AlterColumn("dbo.InventoryDevices", "Ip", c => c.String(maxLength: 256));
            AlterColumn("dbo.InventoryDevices", "MacAddress", c => c.String(maxLength: 256));
            // Making the column nullable lets a device exist without an adapter. This matches the
            // warnings table and the non-cascading key that is added below.
            AlterColumn("dbo.InventoryDevices", "ProtocolAdapterId", c => c.Int());
            // One single-column index is created per searchable text and time column, including
            // the new ones. The ProtocolAdapterId index replaces the one dropped at the start.
            CreateIndex("dbo.InventoryDevices", "Ip");
            CreateIndex("dbo.InventoryDevices", "MacAddress");
            CreateIndex("dbo.InventoryDevices", "Manufacturer");
            CreateIndex("dbo.InventoryDevices", "HostName");
            CreateIndex("dbo.InventoryDevices", "DeviceName");
            CreateIndex("dbo.InventoryDevices", "Model");
            CreateIndex("dbo.InventoryDevices", "ProtocolAdapterId");
            CreateIndex("dbo.InventoryDevices", "LastUpdatedTime");
            CreateIndex("dbo.InventoryDevices", "FirstFoundTime");
            CreateIndex("dbo.InventoryDevices", "LastSeenTime");
            CreateIndex("dbo.InventoryDevices", "FirstSeenTime");
            // The key is recreated without cascadeDelete, whereas Down restores it with cascade.
            // After Up, deleting an adapter that still has devices is blocked, where before it
            // deleted those devices.
            AddForeignKey("dbo.InventoryDevices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
            // The old timestamp columns are dropped last, after the new columns exist. Their data
            // is discarded, and Down only re-adds empty columns.
            DropColumn("dbo.InventoryDevices", "LastFoundTime");
            DropColumn("dbo.InventoryDevices", "LastUpdatedTimeStamp");
        }
        
        /// <summary>
        /// Each step reverses Up in mirror order: restore the dropped columns, drop every foreign
        /// key, drop the indexes, revert the column types, then remove the new columns and tables.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.InventoryDevices", "LastUpdatedTimeStamp", c => c.DateTimeOffset(precision: 7));
            // LastFoundTime comes back as a non-nullable column even though Up added nothing to
            // fill it.
            AddColumn("dbo.InventoryDevices", "LastFoundTime", c => c.DateTimeOffset(nullable: false, precision: 7));
            // Foreign keys must go first because the indexes and tables removed below are still
            // referenced by them while the keys exist.
            DropForeignKey("dbo.InventoryDevices", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.InventoryReportDevices", "InventoryReportId", "dbo.InventoryReports");
            DropForeignKey("dbo.InventoryReportWarnings", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.InventoryReportWarnings", "InventoryReportId", "dbo.InventoryReports");
            DropForeignKey("dbo.InventoryReportProtocolAdapterConfigs", "ProtocolAdapterId", "dbo.ProtocolAdapters");
            DropForeignKey("dbo.InventoryReportProtocolAdapterConfigs", "InventoryReportId", "dbo.InventoryReports");
            DropForeignKey("dbo.InventoryReportDevices", "InventoryDeviceId", "dbo.InventoryDevices");
            DropIndex("dbo.InventoryReportWarnings", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.InventoryReportWarnings", new[] { "InventoryReportId" });
            DropIndex("dbo.InventoryReportProtocolAdapterConfigs", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.InventoryReportProtocolAdapterConfigs", new[] { "InventoryReportId" });
            DropIndex("dbo.InventoryReports", new[] { "LastUpdatedTime" });
            DropIndex("dbo.InventoryReports", new[] { "LastSearchFinishedAt" });
            DropIndex("dbo.InventoryReports", new[] { "LastSearchStartedAt" });
            DropIndex("dbo.InventoryReports", new[] { "PreviousSearchFinishedAt" });
            DropIndex("dbo.InventoryReports", new[] { "PreviousSearchStartedAt" });
            DropIndex("dbo.InventoryReports", new[] { "Name" });
            DropIndex("dbo.InventoryReportDevices", new[] { "FirstTimeAtThisReport" });
            DropIndex("dbo.InventoryReportDevices", "IX_OrderBySeenLastTime");
            DropIndex("dbo.InventoryReportDevices", new[] { "LastTimeAtThisReport" });
            DropIndex("dbo.InventoryReportDevices", new[] { "InventoryDeviceId" });
            DropIndex("dbo.InventoryReportDevices", new[] { "InventoryReportId" });
            DropIndex("dbo.InventoryDevices", new[] { "FirstSeenTime" });
            DropIndex("dbo.InventoryDevices", new[] { "LastSeenTime" });
            DropIndex("dbo.InventoryDevices", new[] { "FirstFoundTime" });
            DropIndex("dbo.InventoryDevices", new[] { "LastUpdatedTime" });
            DropIndex("dbo.InventoryDevices", new[] { "ProtocolAdapterId" });
            DropIndex("dbo.InventoryDevices", new[] { "Model" });
            DropIndex("dbo.InventoryDevices", new[] { "DeviceName" });
            DropIndex("dbo.InventoryDevices", new[] { "HostName" });
            DropIndex("dbo.InventoryDevices", new[] { "Manufacturer" });
            DropIndex("dbo.InventoryDevices", new[] { "MacAddress" });
            DropIndex("dbo.InventoryDevices", new[] { "Ip" });
            // Reverting to NOT NULL fails if any device row was saved without an adapter after Up
            // ran.
            AlterColumn("dbo.InventoryDevices", "ProtocolAdapterId", c => c.Int(nullable: false));
            AlterColumn("dbo.InventoryDevices", "MacAddress", c => c.String(maxLength: 20));
            AlterColumn("dbo.InventoryDevices", "Ip", c => c.String(maxLength: 15));
            DropColumn("dbo.InventoryDevices", "FirstSeenTime");
            DropColumn("dbo.InventoryDevices", "LastSeenTime");
            DropColumn("dbo.InventoryDevices", "FirstFoundTime");
            DropColumn("dbo.InventoryDevices", "LastUpdatedTime");
            DropColumn("dbo.InventoryDevices", "DeviceName");
            // Every foreign key between these tables was already dropped above, so the order in
            // which the tables are dropped does not matter.
            DropTable("dbo.InventoryReportWarnings");
            DropTable("dbo.InventoryReportProtocolAdapterConfigs");
            DropTable("dbo.InventoryReports");
            DropTable("dbo.InventoryReportDevices");
            // The original index and the cascading foreign key are restored only after the column
            // is non-nullable again. This mirrors the two statements that Up removed first.
            CreateIndex("dbo.InventoryDevices", "ProtocolAdapterId");
            AddForeignKey("dbo.InventoryDevices", "ProtocolAdapterId", "dbo.ProtocolAdapters", "Id", cascadeDelete: true);
        }
    }
}

/*
 * Defines the schema change for this migration, whose Id and target model come from the other half
 * of the partial class. Up creates three tables and adds a column to the existing
 * ClusterManagementServers table. Down undoes each of those steps in reverse dependency order.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT13712 : DbMigration
    {
        /// <summary>
        /// Applies the schema change. Each CreateTable call also defines its primary key, foreign
        /// keys and an index on the foreign key column.
        /// </summary>
        public override void Up()
        {
            // Certificate rows belong to one health state row. With cascadeDelete, deleting a
            // ClusterComponentsHealthState row also deletes its certificate rows.
            CreateTable(
                "dbo.ClusterComponentsHealthCertificatesData",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ComponentStateId = c.Int(nullable: false),
                        Thumbprint = c.String(),
                        Issuer = c.String(),
                        NotBefore = c.DateTimeOffset(nullable: false, precision: 7),
                        DaysBeforeRenwal = c.Int(nullable: false),
                        DaysBeforeExpiration = c.Int(nullable: false),
                        RenewalTries = c.Int(nullable: false),
                        RenewalGracePeriodStart = c.Int(nullable: false),
                        RenewalGracePeriodUntilNow = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ClusterComponentsHealthState", t => t.ComponentStateId, cascadeDelete: true)
                .Index(t => t.ComponentStateId);
            
            // Health states form a tree through a self-referencing foreign key.
            // ParentComponentStateId is nullable, so a root state has no parent. This key has no
            // cascade delete, so the database blocks deleting a parent that still has children.
            CreateTable(
                "dbo.ClusterComponentsHealthState",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ParentComponentStateId = c.Int(),
                        ComponentType = c.Int(nullable: false),
                        TaskState = c.String(),
                        OperationResult = c.String(),
                        IsLinkUp = c.Boolean(nullable: false),
                        SerialNumber = c.String(),
                        AgentVersion = c.String(),
                        LastLinkStatusChangeTimestamp = c.DateTime(nullable: false),
                        CpuUtilization = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ClusterComponentsHealthState", t => t.ParentComponentStateId)
                .Index(t => t.ParentComponentStateId);
            
            // The composite key lets each pair of management server and connected component appear
            // only once. Rows are deleted along with their management server.
            CreateTable(
                "dbo.ClusterManagementServerConnectedPas",
                c => new
                    {
                        ManagementServerComponentId = c.String(nullable: false, maxLength: 128),
                        ConnectedPaComponentId = c.String(nullable: false, maxLength: 128),
                        LastMigration = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ManagementServerComponentId, t.ConnectedPaComponentId })
                .ForeignKey("dbo.ClusterManagementServers", t => t.ManagementServerComponentId, cascadeDelete: true)
                .Index(t => t.ManagementServerComponentId);
            
            // The new column is nullable, so existing server rows get null rather than needing a
            // default.
            AddColumn("dbo.ClusterManagementServers", "MaintenanceFinishTime", c => c.DateTime());
        }
        
        /// <summary>
        /// Reverts Up. Foreign keys and their indexes are removed before any table or column, so no
        /// later drop is blocked by a remaining constraint.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.ClusterManagementServerConnectedPas", "ManagementServerComponentId", "dbo.ClusterManagementServers");
            DropForeignKey("dbo.ClusterComponentsHealthState", "ParentComponentStateId", "dbo.ClusterComponentsHealthState");
            DropForeignKey("dbo.ClusterComponentsHealthCertificatesData", "ComponentStateId", "dbo.ClusterComponentsHealthState");
            DropIndex("dbo.ClusterManagementServerConnectedPas", new[] { "ManagementServerComponentId" });
            DropIndex("dbo.ClusterComponentsHealthState", new[] { "ParentComponentStateId" });
            DropIndex("dbo.ClusterComponentsHealthCertificatesData", new[] { "ComponentStateId" });
            DropColumn("dbo.ClusterManagementServers", "MaintenanceFinishTime");
            // With the foreign keys already gone, these three tables can be dropped in any order.
            DropTable("dbo.ClusterManagementServerConnectedPas");
            DropTable("dbo.ClusterComponentsHealthState");
            DropTable("dbo.ClusterComponentsHealthCertificatesData");
        }
    }
}

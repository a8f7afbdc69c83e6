/*
 * Creates the two cluster bookkeeping tables. Down removes them in the reverse order of creation.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT5531 : DbMigration
    {
        public override void Up()
        {
            // Keyed by ComponentType, so the table holds at most one row per component type,
            // naming the ComponentId assigned to it. ModificationDate is nullable here, unlike in
            // the servers table.
            CreateTable(
                "dbo.ClusterManagementServerBoss",
                c => new
                    {
                        ComponentType = c.Int(nullable: false),
                        ComponentId = c.String(nullable: false, maxLength: 128),
                        ModificationDate = c.DateTime(),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ComponentType, clustered: true);
            
            // Holds one row per server, keyed by ComponentId. The 128-character limit keeps the
            // key column bounded, since SQL Server cannot index an nvarchar(max) key.
            // ManagementCenterHost is left unbounded and nullable.
            CreateTable(
                "dbo.ClusterManagementServers",
                c => new
                    {
                        ComponentId = c.String(nullable: false, maxLength: 128),
                        ManagementServerState = c.Int(nullable: false),
                        ManagementCenterHost = c.String(),
                        MqttQueueId = c.Int(nullable: false),
                        ModificationDate = c.DateTime(nullable: false),
                        Version = c.Int(nullable: false),
                        IsCurrent = c.Boolean(nullable: false),
                        WebSocketConnectionsCount = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.ComponentId, clustered: true);
            
        }
        
        public override void Down()
        {
            // Dropped first, reversing the order in which Up created the tables.
            DropTable("dbo.ClusterManagementServers");
            DropTable("dbo.ClusterManagementServerBoss");
        }
    }
}

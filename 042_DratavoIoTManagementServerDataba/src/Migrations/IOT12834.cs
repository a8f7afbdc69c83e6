/*
 * Adds cluster fields to protocol adapters: three required integer columns and a nullable
 * ClusterProtocolAdapterId that points at another row of the same table through an index and a
 * foreign key; Down reverses these steps.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT12834 : DbMigration
    {
        public override void Up()
        {
            // With no default given, EF6 fills existing rows with 0.
            AddColumn("dbo.ProtocolAdapters", "ComponentType", c => c.Int(nullable: false));
            AddColumn("dbo.ProtocolAdapters", "ClusterState", c => c.Int(nullable: false));
            AddColumn("dbo.ProtocolAdapters", "ClusterRole", c => c.Int(nullable: false));
            AddColumn("dbo.ProtocolAdapters", "ClusterProtocolAdapterId", c => c.Int());
            CreateIndex("dbo.ProtocolAdapters", "ClusterProtocolAdapterId");
            AddForeignKey("dbo.ProtocolAdapters", "ClusterProtocolAdapterId", "dbo.ProtocolAdapters", "Id");
        }
        
        public override void Down()
        {
            // The key goes before its index and column, which SQL Server won't drop while
            // constrained.
            DropForeignKey("dbo.ProtocolAdapters", "ClusterProtocolAdapterId", "dbo.ProtocolAdapters");
            DropIndex("dbo.ProtocolAdapters", new[] { "ClusterProtocolAdapterId" });
            DropColumn("dbo.ProtocolAdapters", "ClusterProtocolAdapterId");
            DropColumn("dbo.ProtocolAdapters", "ClusterRole");
            DropColumn("dbo.ProtocolAdapters", "ClusterState");
            DropColumn("dbo.ProtocolAdapters", "ComponentType");
        }
    }
}

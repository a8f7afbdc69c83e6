/*
 * Removes the TransactionEngines table and the ProtocolAdapters column referencing it; Down
 * rebuilds that schema but not its rows.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5121 : DbMigration
    {
        public override void Up()
        {
            // Constraints go first: neither the referenced table nor the key column can be dropped
            // while one points at them.
            DropForeignKey("dbo.ProtocolAdapters", "TransactionEngineId", "dbo.TransactionEngines");
            DropForeignKey("dbo.TransactionEngines", "Id", "dbo.SystemComponents");
            DropIndex("dbo.ProtocolAdapters", new[] { "TransactionEngineId" });
            DropIndex("dbo.TransactionEngines", new[] { "Id" });
            // The column follows its index; the table goes last, once unreferenced.
            DropColumn("dbo.ProtocolAdapters", "TransactionEngineId");
            DropTable("dbo.TransactionEngines");
        }
        
        public override void Down()
        {
            // Id is not generated, since a later foreign key ties it to SystemComponents.Id.
            CreateTable(
                "dbo.TransactionEngines",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Enabled = c.Boolean(nullable: false),
                        InstanceInfo = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.ProtocolAdapters", "TransactionEngineId", c => c.Int(nullable: false));
            CreateIndex("dbo.TransactionEngines", "Id");
            CreateIndex("dbo.ProtocolAdapters", "TransactionEngineId");
            AddForeignKey("dbo.TransactionEngines", "Id", "dbo.SystemComponents", "Id");
            // Foreign keys come last, once both tables and the column exist.
            AddForeignKey("dbo.ProtocolAdapters", "TransactionEngineId", "dbo.TransactionEngines", "Id");
        }
    }
}

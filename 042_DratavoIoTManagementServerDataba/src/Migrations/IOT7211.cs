namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT7211 : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.DataEncryptionKeys",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PublicKey = c.String(),
                        PrivateKey = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.DataEncryptionKeys");
        }
    }
}

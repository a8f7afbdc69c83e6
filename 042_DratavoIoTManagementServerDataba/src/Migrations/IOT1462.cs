namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT1462 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IOT1462));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202108171849197_IOT-1462"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.Devices", "StoredPropertyStateJson", c => c.String());
            AddColumn("dbo.DeviceTypes", "StoredPropertyJsonProfile", c => c.String());
            CreateTable(
                "dbo.StoredProperties",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(maxLength: 256),
                        GroupName = c.String(nullable: false),
                        DeviceTypeId = c.Int(nullable: false),
                        CreatedAt = c.DateTimeOffset(nullable: false, precision: 7),
                        LastModifiedAt = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedBy = c.Int(nullable: false),
                        LastModifiedBy = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            AddForeignKey("dbo.StoredProperties", "CreatedBy", "dbo.SecurityUsers", "Id");
            AddForeignKey("dbo.StoredProperties", "LastModifiedBy", "dbo.SecurityUsers", "Id");
            AddForeignKey("dbo.StoredProperties", "DeviceTypeId", "dbo.DeviceTypes", "Id");
        }
        
        public override void Down()
        {
        }
    }
}

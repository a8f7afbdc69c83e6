namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT8775DeleteTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8775DeleteTables));

        public override void Up()
        {
            DropForeignKey("dbo.RuleDeviceSuspensions", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.RuleDeviceSuspensions", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.RuleGroupSuspensions", "DeviceGroupId", "dbo.DeviceGroups");
            DropForeignKey("dbo.RuleGroupSuspensions", "RuleId", "dbo.Rules");
            DropForeignKey("dbo.RuleSuspensions", "RuleId", "dbo.Rules");
            DropIndex("dbo.RuleDeviceSuspensions", new[] { "RuleId" });
            DropIndex("dbo.RuleDeviceSuspensions", new[] { "DeviceId" });
            DropIndex("dbo.RuleGroupSuspensions", new[] { "RuleId" });
            DropIndex("dbo.RuleGroupSuspensions", new[] { "DeviceGroupId" });
            DropIndex("dbo.RuleSuspensions", new[] { "RuleId" });
            DropTable("dbo.RuleDeviceSuspensions");
            DropTable("dbo.RuleGroupSuspensions");
            DropTable("dbo.RuleSuspensions");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.RuleSuspensions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.RuleGroupSuspensions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                        DeviceGroupId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.RuleDeviceSuspensions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        RuleId = c.Int(nullable: false),
                        DeviceId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateIndex("dbo.RuleSuspensions", "RuleId");
            CreateIndex("dbo.RuleGroupSuspensions", "DeviceGroupId");
            CreateIndex("dbo.RuleGroupSuspensions", "RuleId");
            CreateIndex("dbo.RuleDeviceSuspensions", "DeviceId");
            CreateIndex("dbo.RuleDeviceSuspensions", "RuleId");
            AddForeignKey("dbo.RuleSuspensions", "RuleId", "dbo.Rules", "Id", cascadeDelete: true);
            AddForeignKey("dbo.RuleGroupSuspensions", "RuleId", "dbo.Rules", "Id", cascadeDelete: true);
            AddForeignKey("dbo.RuleGroupSuspensions", "DeviceGroupId", "dbo.DeviceGroups", "Id", cascadeDelete: true);
            AddForeignKey("dbo.RuleDeviceSuspensions", "RuleId", "dbo.Rules", "Id", cascadeDelete: true);
            AddForeignKey("dbo.RuleDeviceSuspensions", "DeviceId", "dbo.Devices", "Id", cascadeDelete: true);
        }

        string IMigrationMetadata.Id
        {
            get { return "202009181528497_IOT-8775-DeleteTables"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}

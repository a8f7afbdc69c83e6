namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System;
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Resources;
  
  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT7146 : DbMigration, IMigrationMetadata
  {
    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7146));

    string IMigrationMetadata.Id
    {
      get { return "202004201343241_IOT-7146"; }
    }

    string IMigrationMetadata.Source
    {
      get { return null; }
    }

    string IMigrationMetadata.Target
    {
      get { return Resources.GetString("Target"); }
    }

    public override void Up()
    {
      CreateTable(
        "dbo.SMSTemplates",
        c => new
        {
          Id = c.Int(nullable: false, identity: true),
          RuleId = c.Int(),
          DeviceGroupId = c.Int(nullable: false),
          RuleName = c.String(nullable: false),
        })
        .PrimaryKey(t => t.Id)
        .ForeignKey("dbo.Rules", t => t.RuleId)
        .Index(t => t.RuleId);
    }
    
    public override void Down()
    {
      DropForeignKey("dbo.SMSTemplates", "RuleId", "dbo.Rules");
      DropIndex("dbo.SMSTemplates", new[] { "RuleId" });
      DropTable("dbo.SMSTemplates");
    }
  }
}

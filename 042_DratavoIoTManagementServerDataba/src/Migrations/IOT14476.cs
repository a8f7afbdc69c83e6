namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14476 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14476));
        
        string IMigrationMetadata.Id
        {
            get { return "202208191721034_IOT-14476"; }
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
                "dbo.SlackMessageTemplates",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        WebHookUrl = c.String(maxLength: 80),
                        Text = c.String(maxLength: 250),
                        RuleId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Rules", t => t.RuleId)
                .Index(t => t.RuleId);
            
            AddColumn("dbo.ReportSchedules", "SlackMessageTemplateId", c => c.Int());
            CreateIndex("dbo.ReportSchedules", "SlackMessageTemplateId");
            AddForeignKey("dbo.ReportSchedules", "SlackMessageTemplateId", "dbo.SlackMessageTemplates", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ReportSchedules", "SlackMessageTemplateId", "dbo.SlackMessageTemplates");
            DropForeignKey("dbo.SlackMessageTemplates", "RuleId", "dbo.Rules");
            DropIndex("dbo.SlackMessageTemplates", new[] { "RuleId" });
            DropIndex("dbo.ReportSchedules", new[] { "SlackMessageTemplateId" });
            DropColumn("dbo.ReportSchedules", "SlackMessageTemplateId");
            DropTable("dbo.SlackMessageTemplates");
        }
    }
}

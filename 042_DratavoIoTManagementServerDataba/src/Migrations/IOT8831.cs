namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT8831 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8831));

        public override void Up()
        {
            AddColumn("dbo.Rules", "LastEvaluationPassedDeviceIds", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Rules", "LastEvaluationPassedDeviceIds");
        }

        string IMigrationMetadata.Id
        {
            get { return "202009041227293_IOT-8831"; }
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

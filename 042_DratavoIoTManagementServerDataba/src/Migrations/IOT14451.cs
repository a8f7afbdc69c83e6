namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14451 : DbMigration, IMigrationMetadata
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14451));
        
        string IMigrationMetadata.Id
        {
            get { return "202208051638336_IOT-14451"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            { "Honeywell-General#type", "typeModule#type" },
            { "homecomfort#deviceType", "typeModule#type" },
            { "hue-dimmable-light-module#type","typeModule#type"},
        };
        
        public override void Up()
        {
            var dbContext = new DbContextFactory();
            var ctx = dbContext.Create();
            var duplicatesHelper = new DuplicatesPropertiesHelper();
            duplicatesHelper.EditProperties(ctx, DuplicatesNames);
        }
        
        public override void Down()
        {
        }
    }
}

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT15844_rule_action_configurations : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT15844_rule_action_configurations));
        
        string IMigrationMetadata.Id
        {
            get { return "202302142055317_IOT-15844_rule_action_configurations"; }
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

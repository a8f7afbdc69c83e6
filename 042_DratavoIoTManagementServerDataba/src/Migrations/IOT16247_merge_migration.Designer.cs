namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT16247_merge_migration : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT16247_merge_migration));
        
        string IMigrationMetadata.Id
        {
            get { return "202303062012275_IOT-16247_merge_migration"; }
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

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT15518autogmapperm : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT15518autogmapperm));
        
        string IMigrationMetadata.Id
        {
            get { return "202303072047071_IOT-15518-auto-g-map-perm"; }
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

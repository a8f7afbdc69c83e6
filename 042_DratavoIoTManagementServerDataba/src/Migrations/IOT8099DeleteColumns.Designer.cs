#pragma warning disable 1591

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT8099DeleteColumns : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8099DeleteColumns));
        
        string IMigrationMetadata.Id
        {
            get { return "202007132318168_IOT-8099DeleteColumns"; }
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

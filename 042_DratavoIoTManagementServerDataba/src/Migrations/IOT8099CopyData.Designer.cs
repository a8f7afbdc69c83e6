#pragma warning disable 1591

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT8099CopyData : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT8099CopyData));
        
        string IMigrationMetadata.Id
        {
            get { return "202007132316569_IOT-8099CopyData"; }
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

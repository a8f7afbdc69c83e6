namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT7564 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7564));

        string IMigrationMetadata.Id
        {
            get { return "202109200427350_IOT-7564"; }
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

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT5877deletestate : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT5877deletestate));
        
        string IMigrationMetadata.Id
        {
            get { return "201910311423532_IOT-5877-deletestate"; }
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

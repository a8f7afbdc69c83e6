namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT6979 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT6979));
        
        string IMigrationMetadata.Id
        {
            get { return "202004240318079_IOT-6979"; }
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

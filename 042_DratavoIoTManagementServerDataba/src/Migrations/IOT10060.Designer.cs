namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class IOT10060 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT10060));
        
        string IMigrationMetadata.Id
        {
            get { return "202101220331484_IOT-10060"; }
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

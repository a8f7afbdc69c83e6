using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT17302dtddbshrinktransactionlog : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT17302dtddbshrinktransactionlog));

        string IMigrationMetadata.Id
        {
            get { return "202306131017063_IOT-17302-dtd-db-shrink-transaction-log"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            Sql(@"ALTER DATABASE [DratavoConnectDeviceTypeDefinition] SET RECOVERY SIMPLE", suppressTransaction: true);
            Sql("DBCC SHRINKFILE(DratavoConnectDeviceTypeDefinition_log, 1024)", suppressTransaction: true);
        }

        public override void Down()
        {
        }
    }
}

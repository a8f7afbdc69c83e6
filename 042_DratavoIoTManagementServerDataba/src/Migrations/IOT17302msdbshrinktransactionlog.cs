namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT17302msdbshrinktransactionlog : DbMigration, IMigrationMetadata
    {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(IOT17302msdbshrinktransactionlog));

        string IMigrationMetadata.Id => "202306131014591_IOT-17302-ms-db-shrink-transaction-log";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            Sql("ALTER DATABASE CURRENT SET RECOVERY SIMPLE", suppressTransaction: true);
            Sql("DBCC SHRINKFILE(DratavoConnectManagementServer_log, 1024)", suppressTransaction: true);
        }
        
        public override void Down()
        {
        }
    }
}

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using Dratavo.IoT.ManagementServer.Database;
    using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

    /// <summary>
    /// IOT-13863 - Creation of new dtd id's and updating device states.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT13863 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT13863));

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //<se-id, dtd-id-to-duplicate>
        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            { "GenericPrinterState#serial-number", "GenericDeviceState#serial-number" },
            { "Bluerover-Common#serialNumber", "GenericDeviceState#serial-number" }
        };

        public override void Up()
        {
            var dbFactory = new DbContextFactory();
            var db = dbFactory.Create();
            var propertiesHelper = new DuplicatesPropertiesHelper();
            propertiesHelper.EditProperties(db, DuplicatesNames);
        }

        public override void Down()
        {
        }
        
        string IMigrationMetadata.Id => "202207041533342_IOT-13863";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");
    }
}

using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;
using log4net;
using System.Reflection;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14539RFID : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14539RFID));

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"AD-Printer-General#general-options-rfid","general-options-rfidModule#general-options-rfid"},
            {"SatoNotice#rfidEnabled","general-options-rfidModule#general-options-rfid"}
        };
        public override void Up()
        {
            var dbContextFactory = new DbContextFactory();
            var context = dbContextFactory.Create();
            var duplicatesPropertiesHelper = new DuplicatesPropertiesHelper();
            duplicatesPropertiesHelper.EditProperties(context, DuplicatesNames);
        }

        public override void Down()
        {
        }

        string IMigrationMetadata.Id
        {
            get { return "202208251442431_IOT-14539-RFID"; }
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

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
    public sealed class IOT14539Wirelass : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14539Wirelass));

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"Honeywell-Wireless-Industrial#NetworkInterfaces_Wireless80211_MACAddress","GenericNetworkIP4WLan#generic-network-mac"}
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
            get { return "202208251413100_IOT-14539-Wirelass"; }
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

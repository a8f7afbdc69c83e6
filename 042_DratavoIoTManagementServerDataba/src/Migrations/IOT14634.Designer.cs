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
    public sealed class IOT14634 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14634));

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"Printronix-PrintSpeed_6ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"Printronix-PrintSpeed_8ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"Printronix-PrintSpeed_7ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"Printronix-PrintSpeed_10ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"Printronix-PrintSpeed_12ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"Printronix-PrintSpeed_14ips#change-Print-Settings","Printronix-PrintSpeed#change-Print-Settings"},
            {"TSC-PrintSpeed_1to4ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_1to6ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_1to8ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_2to10ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_2to18ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_1pt5to6ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_2to12ips#change-media_settings","TSC-PrintSpeed#change-media_settings"},
            {"TSC-PrintSpeed_2to14ips#change-media_settings","TSC-PrintSpeed#change-media_settings"}
        };
        public override void Up()
        {
            var dbContextFactory = new DbContextFactory();
            var context = dbContextFactory.Create();
            var duplicatesPropertiesHelper = new DuplicatesPropertiesHelper();
            duplicatesPropertiesHelper.EditActions(context, DuplicatesNames);
        }

        string IMigrationMetadata.Id
        {
            get { return "202209211715230_IOT-14634"; }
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

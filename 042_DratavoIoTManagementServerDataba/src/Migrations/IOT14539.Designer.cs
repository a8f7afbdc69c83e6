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
    public sealed class IOT14539 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14539));

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"TSC-WiredLan#Network_Settings-Second_DNS","secondary_dns_server_ip_addressModule#secondary_dns_server_ip_address"},
            {"TSC-WiredLan#Network_Settings-Print_Data_Port","net_settings-ascii_data_port_setModule#net_settings-ascii_data_port_set"},
            {"Honeywell-General-Industrial#MediaLabel_Odometer","MediaLabel_OdometerModule#MediaLabel_Odometer"},
            {"Toshiba-General#device_information-total_print","MediaLabel_OdometerModule#MediaLabel_Odometer"},
            {"Honeywell-General-Industrial#MediaLabel_PrintHeadTemp","MediaLabel_PrintHeadTempModule#MediaLabel_PrintHeadTemp"},
            {"Honeywell-General-Industrial#MediaLabel_LastLabelLength","MediaLabel_LastLabelLengthModule#MediaLabel_LastLabelLength"},
            {"TSC-General#Printer_Statistics-Labels","printer_stat-total_label_countModule#printer_stat-total_label_count"},
            {"Printronix-General#printer_stat-total_label_count","printer_stat-total_label_countModule#printer_stat-total_label_count"},
            {"Printronix-WiredLan#net_settings-ascii_data_port_set","net_settings-ascii_data_port_setModule#net_settings-ascii_data_port_set"},
            {"DevConductorWiredIP4Lan#secondary_dns_server_ip_address","secondary_dns_server_ip_addressModule#secondary_dns_server_ip_address"},
            {"Honeywell-General#MediaLabel_LastLabelLength","MediaLabel_LastLabelLengthModule#MediaLabel_LastLabelLength"},
            {"Honeywell-General#MediaLabel_PrintHeadTemp","MediaLabel_PrintHeadTempModule#MediaLabel_PrintHeadTemp"},
            {"Honey-General#MediaLabel_Odometer","MediaLabel_OdometerModule#MediaLabel_Odometer"}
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
            get { return "202209191608293_IOT-14539"; }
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

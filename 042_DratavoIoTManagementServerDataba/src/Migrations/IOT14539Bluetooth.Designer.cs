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
    public sealed class IOT14539Bluetooth : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14539Bluetooth));

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"DevConductorBluetooth#bluetooth_device_name","bluetooth_device_nameModule#bluetooth_device_name"},
            {"Casio-Bluetooth#bluetooth-macAddress","bluetooth-macAddressModule#bluetooth-macAddress"},
            {"Honeywell-Industrial-BluetoothGeneral#NetworkInterfaces_Bluetooth_MACAddress","bluetooth-macAddressModule#bluetooth-macAddress"},
            {"Honeywell-Bluetooth#Bluetooth_DeviceAddress","Bluetooth_DeviceAddressModule#Bluetooth_DeviceAddress"},
            {"Toshiba-Bluetooth#bluetooth_settings-bluetooth_address","Bluetooth_DeviceAddressModule#Bluetooth_DeviceAddress"},
            {"Zebra-Bluetooth#bluetooth_address","Bluetooth_DeviceAddressModule#Bluetooth_DeviceAddress"},
            {"Bixolon-Bluetooth#bluetooth-fw_version","bluetooth-fw_versionModule#bluetooth-fw_version"},
            {"TSC-General#Device_Information-Bluetooth_Version","bluetooth-fw_versionModule#bluetooth-fw_version"},
            {"SatoInterfaceInfo#blu-firmwareVersion","bluetooth-fw_versionModule#bluetooth-fw_version"},
            {"Printronix-General#installed_modules-blue_installed","installed_modules-blue_installedModule#installed_modules-blue_installed"},
            {"TSC-General#Installed_Modules-Bluetooth_Installed","installed_modules-blue_installedModule#installed_modules-blue_installed"}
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
            get { return "202208232056210_IOT-14539-Bluetooth"; }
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

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14451Battery : DbMigration, IMigrationMetadata
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14451Battery));

        string IMigrationMetadata.Id
        {
            get { return "202208091841309_IOT-14451Battery"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>
        {
            {"sim-sens-state#state-of-charge", "chargeModule#charge"},
            {"BatteryInfo#charge", "chargeModule#charge"},
            {"Toshiba-Battery#battery_information-state_of_charge", "chargeModule#charge"},

            {"Bluerover-Sensor#dynamic_state-voltage", "voltageModule#voltage"},
            {"BatteryInfo#voltage", "voltageModule#voltage"},
            {"Advantech-Readings#BatteryVoltage", "voltageModule#voltage"},
            {"Casio-Battery#battery-voltage", "voltageModule#voltage"},
            {"mqtt-symcod-sensor-module#BatteryVolt", "voltageModule#voltage"},
            {"Toshiba-Battery#battery_information-voltage", "voltageModule#voltage"},
            {"Bixolon-Battery#battery_voltage", "voltageModule#voltage"},
            {"TSC-Smart-Battery#Battery-Current_Voltage", "voltageModule#voltage"},

            {"DevConductorBatteryStatus#battery_charge_cycle", "battery_charge_cycleModule#battery_charge_cycle"},
            {"mqtt-symcod-sensor-module#StateOfCharge", "chargeModule#charge"},
            {"Honeywell-Battery#Battery_CycleCount", "battery_charge_cycleModule#battery_charge_cycle"},

            {"Advantech-Readings#BatteryCapacity", "BatteryCapacityModule#BatteryCapacity"},
            {"TSC-Smart-Battery#Battery-Capacity", "BatteryCapacityModule#BatteryCapacity"},

            {"Monnit-Common#BatteryLevel", "battery_levelModule#battery_level"},
            {"GenericBattery#battery_level", "battery_levelModule#battery_level"},
            {"Bixolon-Battery#battery_level", "battery_levelModule#battery_level"},

            {"Casio-Battery#battery-batteryPercent", "battery-batteryPercentModule#battery-batteryPercent"},
            {"Honeywell-Battery#Battery_SOH", "battery-batteryPercentModule#battery-batteryPercent"},

            {"Casio-Battery#battery-temperature", "battery-temperatureModule#battery-temperature"},
            {"Toshiba-Battery#battery_information-temperature", "battery-temperatureModule#battery-temperature"},
            {"Bixolon-Battery#battery_temp", "battery-temperatureModule#battery-temperature"},
            {"TSC-Smart-Battery#Battery-Temperature", "battery-temperatureModule#battery-temperature"},

            {"MqttLabelPrinterBattery#BatterySerialNumber", "BatterySerialNumberModule#BatterySerialNumber"},
            {"Bixolon-Battery#battery_sn", "BatterySerialNumberModule#BatterySerialNumber"},
            {"TSC-Smart-Battery#Battery-Battery_Serial_Number", "BatterySerialNumberModule#BatterySerialNumber"},

            {"MqttLabelPrinterBattery#BatteryModel", "BatteryModelModule#BatteryModel"},
            {"Toshiba-Battery#battery_information-battery_model", "BatteryModelModule#BatteryModel"},
        };

        public override void Up()
        {
            var dbContext = new DbContextFactory();
            var ctx = dbContext.Create();
            var duplicatesHelper = new DuplicatesPropertiesHelper();
            duplicatesHelper.EditProperties(ctx, DuplicatesNames);
        }

        public override void Down()
        {
        }
    }
}

/*
 * Collects the fixed values used to build simulated devices and their settings: device class and
 * type names, the ID prefix, sensor limits and ranges, timing periods, schedule and firmware
 * strings, and a sample user profile.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public static class DeviceConsts
    {
        public const string LeakDetectorDeviceClassName = "LeakDetector";
        /// <summary>
        /// This is the same string as HomeComfortSimulatorInfo.SupportLeakDetectorType.
        /// ThermostatDeviceTypeName likewise matches SupportThermostatType.
        /// </summary>
        public const string LeakDetectorDeviceTypeName = "waterLeakDetectors";
        public const string ThermostatDeviceClassName = "Thermostat";
        public const string ThermostatDeviceTypeName = "thermostats";
        /// <summary>
        /// These match the literal 0 and 100 that the model constructors pass to Random.Next.
        /// </summary>
        public const int RandomMin = 0;
        public const int RandomMax = 100;
        public const string MacId = "00D02DAB5CBE";
        public const decimal Deadband = 0m;
        public const string ScheduleStatus = "Resume";
        public const int AllowedTimeIncrements = 15;
        /// <summary>
        /// Const string concatenation is evaluated at compile time, so the prefix is "LCC-"
        /// followed by MacId. CreateUniqueDeviceId then appends a running number.
        /// </summary>
        public const string DeviceIdPrefix = "LCC-" + MacId;
        public const string Name = "T6";
        public const string Units = "Fahrenheit";
        /// <summary>
        /// CurrentSensorReadings casts these limits to int and passes them to Random.Next, whose
        /// upper bound is exclusive, so readings stay below the high limit.
        /// </summary>
        public const double TempHighLimit = 60.0;
        public const double TempLowLimit = 20.0;
        public const double TempSelectRange = 10.0;
        public const double HumidityHighLimit = 100.0;
        public const double HumidityLowLimit = 50.0;
        public const double HumiditySelectRange = 20.0;
        public const string UserDefinedDeviceSettingName = "Basement";
        /// <summary>
        /// The DeviceSettings constructor copies this value and CurrentSensorReadPeriod into each
        /// new instance.
        /// </summary>
        public const int CheckinPeriod = 8;
        public const int CurrentSensorReadPeriod = 60;
        public const string ThermostatSetpointStatus = "NoHold";
        public const string NextPeriodTime = "18:00:00";
        public const string OperationStatusMode = "EquipmentOff";
        public const string ScheduledType = "TimedNorthAmerica";
        public const string ScheduleSubType = "NA";
        public const string FirmwareVer = "0.5.16A4";
        public const string AlarmType = "Water leak alarm";
        public const int WifiStrengthMax = -100;
        public const int WifiStrengthMin = -30;
        public const string BackendId = "31aae686-6b4a-476e-8cbc-da4a1cab2cd5";
        public const int UserId = 45798;
        public const string Username = "apisupport@devicevendor.example";
        public const string Firstname = "Demo";
        public const string Lastname = "Support";
        public const double Deleted = -62135596800;
        public const string RoleName = "Adult";
        public const int RoleStatus = 1;
        public const string  TimeZone = "Eastern";
    }
}

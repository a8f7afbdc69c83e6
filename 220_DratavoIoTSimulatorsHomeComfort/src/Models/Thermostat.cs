using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// Thermostat whose indoor readings are redrawn at every CheckIn. Its mode and set points
    /// (ChangeableValues) and its fan (Settings.Fan) change only through the thermostat routes.
    /// </summary>
    public class Thermostat : HomeComfortDevice
    {
        /// <summary>
        /// Keeps the generator out of the device's JSON.
        /// </summary>
        [JsonIgnore]
        private readonly Random random;

        /// <summary>
        /// All values are drawn from the one Random, which is kept for later check-ins.
        /// </summary>
        public Thermostat(Random random)
        {
            // The same instance feeds Settings, ChangeableValues and CurrentSensorReadings in this
            // order. With a seeded Random, reordering these constructions changes which values
            // each one draws.
            this.random = random;

            DeviceClass = DeviceConsts.ThermostatDeviceClassName;
            DeviceType = DeviceConsts.ThermostatDeviceTypeName;

            DeviceID = CreateUniqueDeviceId();

            UserDefinedDeviceName = DeviceConsts.ThermostatDeviceTypeName;
            Name = DeviceConsts.Name;
            MacID = DeviceConsts.MacId;
            Units = DeviceConsts.Units;
            Deadband = DeviceConsts.Deadband;
            ScheduleStatus = DeviceConsts.ScheduleStatus;
            AllowedTimeIncrements = DeviceConsts.AllowedTimeIncrements;
            // Mode strings are the enum member names in declaration order, so renaming a member
            // changes the advertised mode.
            AllowedModes = Enum.GetNames(typeof(EnumThermostatAllowedMode)).ToList();

            Settings = new Settings(random);
            ChangeableValues = new ChangeableValues(random);
            CurrentSensorReadings = new CurrentSensorReadings(random);
            OperationStatus = new OperationStatus();
            ScheduleCapabilities = new ScheduleCapabilities();
            ScheduleType = new ScheduleType();
            VacationHold = new VacationHold();
            IsAlive = true;
        }

        public string Name { get; set; }
        public string MacID { get; set; }
        public string Units { get; set; }
        public decimal Deadband { get; set; }
        public string ScheduleStatus { get; set; }
        public int AllowedTimeIncrements { get; set; }
        public List<string> AllowedModes { get; set; }
        public Settings Settings { get; set; }
        public ChangeableValues ChangeableValues { get; set; }
        public CurrentSensorReadings CurrentSensorReadings { get; set; }
        public OperationStatus OperationStatus { get; set; }
        public ScheduleCapabilities ScheduleCapabilities { get; set; }
        public ScheduleType ScheduleType { get; set; }
        public VacationHold VacationHold { get; set; }
        public bool IsAlive { get; set; }

        public override void CheckIn()
        {
            // Replaces the readings object rather than changing it, so a reference taken earlier
            // keeps the old readings.
            CurrentSensorReadings = new CurrentSensorReadings(random);
        }
    }
}

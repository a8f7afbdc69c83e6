/*
 * Models the editable thermostat settings. The parameterless constructor leaves every property at
 * its default. The Random constructor seeds cool mode, no-hold status, a fixed next period time
 * and random set points. SetThermostatMode copies part of another instance onto this one.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class ChangeableValues
    {
        public ChangeableValues() { }

        public ChangeableValues(Random random)
        {
            Mode = EnumThermostatAllowedMode.Cool.ToString();
            // Next(0, 100) plus NextDouble gives a value in [0, 100); for example, 42 + 0.37 =
            // 42.37.
            HeatSetpoint = random.Next(0, 100) + random.NextDouble();
            CoolSetpoint = random.Next(0, 100) + random.NextDouble();
            ThermostatSetpointStatus = "NoHold";
            NextPeriodTime = "18:00:00";
            EndCoolSetpoint = random.Next(0, 100) + random.NextDouble();
            EndHeatSetpoint = random.Next(0, 100) + random.NextDouble();
            HeatCoolMode = EnumThermostatAllowedMode.Cool.ToString();
            AutoChangeoverActive = true;
        }

        public string Mode { get; set; }

        public double HeatSetpoint { get; set; }

        public double CoolSetpoint { get; set; }

        public string ThermostatSetpointStatus { get; set; }

        public bool AutoChangeoverActive { get; set; }

        public string NextPeriodTime { get; set; }

        public double EndHeatSetpoint { get; set; }

        public double EndCoolSetpoint { get; set; }

        public string HeatCoolMode { get; set; }
        /// <summary>
        /// Copies only the mode, both set points and the changeover flag. The status, next period
        /// time and end set points keep their values. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public void SetThermostatMode(ChangeableValues newSettings)
        {
            Mode = newSettings.Mode;
            HeatSetpoint = newSettings.HeatSetpoint;
            CoolSetpoint = newSettings.CoolSetpoint;
            AutoChangeoverActive = newSettings.AutoChangeoverActive;
            // HeatCoolMode is taken from newSettings.Mode, so after this call the two mode
            // properties are equal.
            HeatCoolMode = newSettings.Mode;
        }
    }
}

/*
 * Simulates a water leak detector. The constructor fills fixed identity values and draws random
 * readings, battery level and Wi-Fi strength. CheckIn redraws those same values and stamps the
 * current UTC time. The Random passed in is kept and reused by every CheckIn, so sharing one
 * Random across devices ties all of their draws together. Alarm, water presence, failure and
 * registration fields change only through their setters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class WaterLeakDetector : HomeComfortDevice
    {
        [JsonIgnore]
        private readonly Random random;

        public WaterLeakDetector(Random random)
        {
            this.random = random;

            DeviceClass = "LeakDetector";
            DeviceType = "waterLeakDetectors";

            // The ID is created after the class and type strings are set.
            DeviceID = CreateUniqueDeviceId();

            UserDefinedDeviceName = "waterLeakDetectors";

            DeviceSettings = new DeviceSettings(this.random);
            FirmwareVer = "0.5.16A4";

            CurrentSensorReadings = new CurrentSensorReadings(random);
            // Starts with a single default alarm. CheckIn never replaces it.
            CurrentAlarms = new List<Alarm>() { new Alarm() };

            LastCheckin = DateTimeOffset.UtcNow;
            LastDeviceSettingUpdatedOn = DateTimeOffset.UtcNow;

            // Battery is 0 to 99, and Wi-Fi strength is -100 to -31, since the upper bound is
            // exclusive.
            BatteryRemaining = random.Next(0, 100);
            WifiSignalStrength = random.Next(-100, -30);
            Time = DateTimeOffset.UtcNow;

            Backend = new Backend();
            IsAlive = true;
            IsProvisioned = true;
        }

        public string FirmwareVer { get; set; }
        public bool WaterPresent { get; set; }
        public CurrentSensorReadings CurrentSensorReadings { get; set; }

        public List<Alarm> CurrentAlarms { get; set; }
        public DateTimeOffset LastCheckin { get; set; }

        public DateTimeOffset LastDeviceSettingUpdatedOn { get; set; }

        public int BatteryRemaining { get; set; }

        public bool IsRegistered { get; set; }

        public bool HasDeviceCheckedIn { get; set; }

        public bool IsDeviceOffline { get; set; }

        public DateTimeOffset FirstFailedAttemptTime { get; set; }

        public int FailedConnectionAttempts { get; set; }

        public int WifiSignalStrength { get; set; }

        public bool IsFirmwareUpdateRequired { get; set; }

        public DateTimeOffset Time { get; set; }

        public Backend Backend { get; set; }

        public bool IsAlive { get; set; }
        public bool IsUpgrading { get; set; }

        public bool IsProvisioned { get; set; }

        /// <summary>
        /// Refreshes readings, battery, signal and all three timestamps with the current time.
        /// Device settings, firmware, alarms and WaterPresent stay unchanged.
        /// </summary>
        public override void CheckIn()
        {
            CurrentSensorReadings = new CurrentSensorReadings(random);
            LastCheckin = DateTimeOffset.UtcNow;
            LastDeviceSettingUpdatedOn = DateTimeOffset.UtcNow;
            BatteryRemaining = random.Next(0, 100);
            WifiSignalStrength = random.Next(-100, -30);
            Time = DateTimeOffset.UtcNow;
        }
    }
}

/*
 * Models per-device settings. The shared Random builds the temperature and humidity settings, and
 * the name and both periods are copied from DeviceConsts.
 */
using System;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class DeviceSettings
    {
        public DeviceSettings(Random random)
        {
            Temp = new TempSetting(random);
            Humidity = new HumiditySetting(random);
            UserDefinedName = DeviceConsts.UserDefinedDeviceSettingName;
            CheckinPeriod = DeviceConsts.CheckinPeriod;
            CurrentSensorReadPeriod = DeviceConsts.CurrentSensorReadPeriod;
        }

        public TempSetting Temp { get; set; }

        public HumiditySetting Humidity { get; set; }

        public string UserDefinedName { get; set; }

        /// <summary>
        /// The constructor never sets this flag, so it starts false.
        /// </summary>
        public bool BuzzerMuted { get; set; }

        public int CheckinPeriod { get; set; }

        public int CurrentSensorReadPeriod { get; set; }
    }
}

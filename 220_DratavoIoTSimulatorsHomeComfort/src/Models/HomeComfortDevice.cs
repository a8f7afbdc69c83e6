/*
 * Base for simulated devices: shared identity fields, an overridable CheckIn hook that does
 * nothing here, and a helper that builds device IDs.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class HomeComfortDevice
    {
        public string DeviceClass { get; set; }
        public string DeviceType {get; set; }
        public string DeviceID {get; set; }
        public string UserDefinedDeviceName { get; set; }
        public DeviceSettings DeviceSettings { get; set; }

        public virtual void CheckIn() { }

        /// <summary>
        /// Each call takes the next number from the shared DeviceNumberTracking counter, so call it
        /// once per device to keep IDs distinct.
        /// </summary>
        protected string CreateUniqueDeviceId()
        {
            return string.Format("{0}{1}", DeviceConsts.DeviceIdPrefix, DeviceNumberTracking.GetDeviceNum());
        }
    }
}

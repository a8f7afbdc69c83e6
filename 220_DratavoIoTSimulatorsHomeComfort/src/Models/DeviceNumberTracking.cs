/*
 * Hands out consecutive device numbers from one shared static counter.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public static class DeviceNumberTracking
    {
        private static int deviceNum;
        public static void SetDeviceNum(int startIndex)
        {
            // Stores one less than the start, so the next GetDeviceNum returns startIndex. For
            // example, after SetDeviceNum(5), calls yield 5, 6, 7.
            deviceNum = startIndex - 1;
        }

        public static int GetDeviceNum()
        {
            deviceNum++;

            return deviceNum;
        }
    }
}

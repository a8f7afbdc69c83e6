using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    /// <summary>
    /// This class exposes device connection status related settings.
    /// </summary>
    public static class DeviceConnectionStatusSetting
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Values are in minutes. The default of 720 is 12 hours, and the allowed range runs from
        /// 60 (1 hour) to 2880 (48 hours).
        /// </summary>
        public const int DefaultIntervalInMin = 720;
        public const int MinIntervalInMin = 60;
        public const int MaxIntervalInMin = 2880;

        private static int pingIntervalInMin = DefaultIntervalInMin;

        /// <summary>
        /// Sets the device ping interval value.
        /// </summary>
        /// <param name="pingInterval"> Represents ping interval value in minutes. </param>
        public static bool SetPingInterval(int? pingInterval)
        {
            // A null input is refused and logged. It does not reset the interval to the default,
            // so the previous value stays in effect.
            if (!pingInterval.HasValue)
            {
                Log.Error("Failed to update ping interval value. The input value is null.");
                return false;
            }

            // Both bounds are inclusive, so 60 and 2880 are accepted while 59 and 2881 are
            // refused. A refused value leaves the current interval unchanged.
            if (pingInterval < MinIntervalInMin || pingInterval > MaxIntervalInMin)
            {
                Log.Error("Failed to update ping interval value. The input value {PingInterval} does not lie between the allowed range of {I} to {MaxIntervalInMin1} minutes", pingInterval, MinIntervalInMin, MaxIntervalInMin);
                return false;
            }

            pingIntervalInMin = pingInterval.Value;
            Log.Information("Updated ping interval value to {PingIntervalInMin}", pingIntervalInMin);
            return true;
        }

        /// <summary>
        /// Gets the device ping interval value.
        /// </summary>
        /// <returns> Device ping interval value. </returns>
        public static int GetPingInterval()
        {
            return pingIntervalInMin;
        }
    }
}

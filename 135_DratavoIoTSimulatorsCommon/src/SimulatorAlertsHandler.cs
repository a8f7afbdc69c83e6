/*
 * Picks a share of the simulated devices at random and makes each chosen one raise an
 * error-condition alert, either on the device itself or through a callback given the device key.
 * One shared instance holds the percentage and the timer. init must run first, because
 * percentageOfDevice is 0 until then and a 0% share selects no device.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Common
{
    public sealed class SimulatorAlertsHandler
    {
        /// <summary>
        /// Created on the first read of Instance. The lock on _lock makes concurrent first reads
        /// share one object.
        /// </summary>
        private static SimulatorAlertsHandler instance = null;
        private static readonly object _lock = new object();
        public int percentageOfDevice;
        /// <summary>
        /// Null until init runs with a non-zero period. init attaches no Elapsed handler to it.
        /// </summary>
        public System.Timers.Timer alertsTimer;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        public static SimulatorAlertsHandler Instance
        {
            get
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new SimulatorAlertsHandler();
                    }
                    return instance;
                }
            }
        }

        public void init(int alertTimePeriod, int randomPercentage)
        {
            // A period of 0 turns alerts off: no timer is created, and percentageOfDevice keeps
            // its earlier value.
            if (alertTimePeriod != 0)
            {
                // Converts seconds to milliseconds, so 30 gives a 30000 ms interval. A negative
                // period makes the Timer constructor throw.
                alertsTimer = new System.Timers.Timer(alertTimePeriod * 1000);
                percentageOfDevice = randomPercentage;
                alertsTimer.Enabled = true;
                Log.Information("Random Alerts handler initialized");
            }
            else
            {
                Log.Information("No Error alerts enabled");
            }
        }

        public async Task SendRandomAlertsAsync<T>(ConcurrentDictionary<string, T> devices) where T : Simulator
        {
            // Rounds the share up: 7 devices at 20% gives ceil(1.4) = 2. An empty dictionary gives
            // 0, so the loop never calls Next(0).
            double randomDevicesCount = Math.Ceiling(devices.Count * (percentageOfDevice / 100.0));

            // Caps shares above 100%, e.g. 150% of 4 devices gives 6, cut to 4. Without the cap
            // the loop below could never end.
            randomDevicesCount = Math.Min(randomDevicesCount, devices.Count);

            var randomDeviceIndices = new HashSet<int>();
            Random random = new Random();

            // Generate unique random indices
            while (randomDeviceIndices.Count < randomDevicesCount)
            {
                // The set drops repeated draws, so the loop runs until exactly randomDevicesCount
                // distinct positions are held.
                int randomIndex = random.Next(devices.Count);
                randomDeviceIndices.Add(randomIndex);
            }

            int i = 0;
            // Positions follow the dictionary's enumeration order, and i counts entries as they
            // are visited.
            foreach (var device in devices)
            {
                if (randomDeviceIndices.Contains(i))
                {
                    device.Value.SendDeviceErrorConditionAlert();
                }
                i++;
            }
        }

        /// <summary>
        /// Uses the same selection, but passes each chosen key to alertFunction instead of calling
        /// the device.
        /// </summary>
        public async Task SendRandomAlertsAsync<T>(ConcurrentDictionary<string, T> devices, Action<string> alertFunction) where T : Simulator
        {
            double randomDevicesCount = Math.Ceiling(devices.Count * (percentageOfDevice / 100.0));

            randomDevicesCount = Math.Min(randomDevicesCount, devices.Count);

            var randomDeviceIndices = new HashSet<int>();
            Random random = new Random();

            // Generate unique random indices
            while (randomDeviceIndices.Count < randomDevicesCount)
            {
                int randomIndex = random.Next(devices.Count);
                randomDeviceIndices.Add(randomIndex);
            }

            int i = 0;
            foreach (var device in devices)
            {
                if (randomDeviceIndices.Contains(i))
                {
                    alertFunction.Invoke(device.Key);
                }
                i++;
            }
        }

        /// <summary>
        /// Uses the same selection over a plain Dictionary of ISimulator devices.
        /// </summary>
        public async Task SendRandomAlertsForMqttAsync<T>(Dictionary<string, T> devices) where T : ISimulator
        {
            double randomDevicesCount = Math.Ceiling(devices.Count * (percentageOfDevice / 100.0));

            randomDevicesCount = Math.Min(randomDevicesCount, devices.Count);

            var randomDeviceIndices = new HashSet<int>();
            Random random = new Random();

            // Generate unique random indices
            while (randomDeviceIndices.Count < randomDevicesCount)
            {
                int randomIndex = random.Next(devices.Count);
                randomDeviceIndices.Add(randomIndex);
            }

            int i = 0;
            foreach (var device in devices)
            {
                if (randomDeviceIndices.Contains(i))
                {
                    device.Value.SendDeviceErrorConditionAlert();
                }
                i++;
            }
        }
    }
}

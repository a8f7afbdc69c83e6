/*
 * Creates one MqttDeviceHandler per simulated device, starts and stops them all, and persists
 * device states. Init optionally loads saved states; Start first starts a handler for each loaded
 * device, then creates fresh devices until the configured count is reached, and finally saves all
 * states. Handlers call StateUpdated whenever a device changes, which records the device in the
 * shared dictionary and saves it again. Init must run before Start for loaded states to be reused.
 */
using log4net;
using Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers;
using System.Collections.Concurrent;
using System.Reflection;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors
{
    public class MqttSensorsManager
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object LockObject = new object();
        private readonly Configuration startupParams;
        private readonly PersistenceStore store = new PersistenceStore();
        private readonly ConcurrentDictionary<string, MqttDeviceHandler> deviceHandlers = new ConcurrentDictionary<string, MqttDeviceHandler>();
        private PersistentData data;

        public MqttSensorsManager(Configuration startupParams)
        {
            this.startupParams = startupParams;
        }

        public void Init()
        {
            if (startupParams.StartWithPersistedDeviceState)
            {
                LoadStoredData();
            }
        }

        /// <summary>
        /// Startup stops at the first handler that fails and returns false; handlers started before
        /// it remain registered and running.
        /// </summary>
        public bool Start()
        {
            Log.Info($"Create {startupParams.NumberOfDevices} deviceHandlers.");
            var devicesToStore = startupParams.NumberOfDevices;
            if (data != null)
            {
                Log.Info($"Load from the disk {data.Devices.Count} device states.");
                // With 10 devices configured and 4 loaded, 6 new devices are created; if more are
                // loaded than configured, the loop below does not run and all loaded devices still
                // start.
                devicesToStore -= data.Devices.Count;
                foreach (var deviceSettings in data.Devices.Values)
                {
                    var deviceHandler = new MqttDeviceHandler(deviceSettings, startupParams, this);
                    if (deviceHandler.Start())
                    {
                        deviceHandlers[deviceSettings.ClientId] = deviceHandler;
                    }
                    else
                    {
                        Log.Error("Startup failed");
                        return false;
                    }
                }
            }

            for (var num = 0; num < devicesToStore; num++)
            {
                var mqttDevice = new MqttDevice();
                var deviceHandler = new MqttDeviceHandler(mqttDevice, startupParams, this);
                // Called after the handler constructor has run the device's Initialize, so the
                // device is recorded under the ClientId it has at that point.
                InitDeviceSettings(mqttDevice);
                if (deviceHandler.Start())
                {
                    deviceHandlers[mqttDevice.ClientId] = deviceHandler;
                }
                else
                {
                    Log.Error("Startup failed");
                    return false;
                }
            }

            foreach (var id in deviceHandlers.Keys)
            {
                Log.Info("Device " + id + " created.");
            }

            StoreSettings();
            return true;
        }

        public void Stop()
        {
            foreach (var deviceHandler in deviceHandlers.Values)
            {
                Log.Info($"Stopping  device {deviceHandler}.");
                deviceHandler.Stop();
            }
        }

        /// <summary>
        /// Handlers call this from thread-pool threads; the lock serializes saves so two devices do
        /// not write the store at once.
        /// </summary>
        public void StateUpdated(MqttDevice state)
        {
            Log.Info("Device " + state.ClientId + " is updated.");
            data.Devices[state.ClientId] = state;
            lock (LockObject)
            {
                StoreSettings();
            }
        }

        protected void LoadStoredData()
        {
            var state = store.Load();
            // A load without a device dictionary is ignored, leaving data null so Start creates
            // every device fresh.
            if (state?.Devices != null)
            {
                data = state;
                return;
            }

            Log.Debug("No data loaded from obj");
        }

        private void InitDeviceSettings(MqttDevice state)
        {
            if (data == null)
            {
                data = new PersistentData
                {
                    Devices = new ConcurrentDictionary<string, MqttDevice>()
                };
            }

            data.Devices[state.ClientId] = state;
        }

        /// <summary>
        /// Saving happens only when StoreDevices is set; the in-memory dictionary is updated either
        /// way.
        /// </summary>
        private void StoreSettings()
        {
            if (startupParams.StoreDevices)
            {
                store.Save(data);
            }
        }
    }
}

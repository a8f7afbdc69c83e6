/*
 * Creates and tracks one MqttDeviceHandler per simulated printer and keeps their states in a
 * PersistentData object that can be written to a PersistenceStore. Init must run before Start for
 * persisted states to be restored. Start then starts the restored devices first and adds new ones
 * up to the configured count. Handlers report changes through StateUpdated, which records the
 * device and saves under a lock.
 */
using System.Collections.Concurrent;
using System.Reflection;
using log4net;
using Dratavo.IoT.Simulators.Mqtt.Printers.Helpers;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class MqttPrintersManager
    {
        private readonly Configuration startupParams;
        /// <summary>
        /// Null until Init loads stored data or InitDeviceSettings creates it for the first new
        /// device.
        /// </summary>
        private PersistentData data;
        private readonly PersistenceStore store = new PersistenceStore();
        private readonly ConcurrentDictionary<string, MqttDeviceHandler> deviceHandlers = new ConcurrentDictionary<string, MqttDeviceHandler>();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so saves are serialized across all manager instances in the process.
        /// </summary>
        private static readonly object LockObject = new object();

        public MqttPrintersManager(Configuration startupParams)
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

        public bool Start()
        {
            Log.Info(string.Format("Create {0} deviceHandlers.", startupParams.NumberOfDevices));
            var devicesToCreate = startupParams.NumberOfDevices;

            //Create devices loaded from persistent store.
            if (data != null)
            {
                Log.Info(string.Format("Load from the disk {0} device states.", data.Devices.Count));
                // E.g. 5 configured and 3 restored leave 2 to create; 7 restored make this
                // negative, so the loop below creates none and all 7 start.
                devicesToCreate -= data.Devices.Count;

                foreach (MqttDevice state in data.Devices.Values)
                {
                    MqttDeviceHandler handler = new MqttDeviceHandler(state, startupParams, this);
                    state.Initialize(startupParams, handler);
                    if (handler.Start())
                    {
                        deviceHandlers[state.ClientId] = handler;
                    }
                    else
                    {
                        Log.Error("Startup failed");
                        // Startup stops at the first handler that fails; handlers already started
                        // stay running and stay in deviceHandlers.
                        return false;
                    }
                }
            }

            //Create additional devices if required
            for (var i = 0; i < devicesToCreate; i++)
            {
                MqttDevice state = new MqttDevice();
                MqttDeviceHandler handler = new MqttDeviceHandler(state, startupParams, this);
                state.Initialize(startupParams, handler);
                // Restored states are already in data; only new devices are registered here.
                InitDeviceSettings(state);
                if (handler.Start())
                {
                    deviceHandlers[state.ClientId] = handler;
                }
                else
                {
                    Log.Error("Startup failed");
                    return false;
                }
            }

            foreach (string clientId in deviceHandlers.Keys)
            {
                Log.Info("Device " + clientId + " created.");
            }

            // Writes all device states once after startup, but only when StoreDevices is set.
            StoreSettings();
            return true;
        }

        public void Stop()
        {
            foreach (MqttDeviceHandler handler in deviceHandlers.Values)
            {
                Log.Info(string.Format("Stopping  device {0}.", handler));
                handler.Stop();
            }
        }

        //Whenever data changes store current state on disk.
        public void StateUpdated(MqttDevice state)
        {
            Log.Info("Device " + state.ClientId + " is updated.");
            // The entry is replaced outside the lock because the dictionary is concurrent; only
            // the save is serialized.
            data.Devices[state.ClientId] = state;
            lock (LockObject)
            {
                StoreSettings();
            }
        }

        protected void LoadStoredData()
        {
            PersistentData persistentData = store.Load();

            // If nothing is loaded, or the result has no device map, data stays null and Start
            // creates every device fresh.
            if (persistentData?.Devices != null)
            {
                data = persistentData;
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

        private void StoreSettings()
        {
            if (startupParams.StoreDevices)
            {
                store.Save(data);
            }
        }
    }
}

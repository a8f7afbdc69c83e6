using System.Collections.Concurrent;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    /// <summary>
    /// Runs a fleet of IMqttSimulator devices (MQTT printers, Zebra RFID readers, Zebra MQTT-RPC
    /// printers) for the standalone simulator programs, as MQTTSimulatorManager does for
    /// MQTTSimulator devices: loads or creates them, gives each its MQTTHandler and keeps
    /// reconnecting them in batches until none is connected.
    /// </summary>
    public class MQTTDeviceManager<T> where T : class, IMqttSimulator, new()
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly ConcurrentDictionary<string, T> devices = new();
        private readonly SemaphoreSlim reconnectLock = new(1);
        private readonly MQTTConfiguration config;
        private readonly Action OnFinished;
        private bool keepReconnecting = true;
        private string simulatorName;
        private int numberOfDevices;
        private bool persistDeviceState;
        private bool loadSimulatorStates;
        private bool strictValidation;
        private int batchSize;
        private RetryConfig connectionRetryConfig;

        /// <summary>
        /// Called on each new or loaded device before its handler is made, so the handler's topics
        /// take what it sets (the tenant).
        /// </summary>
        public Action<T> DeviceCreated { get; set; } = _ => { };

        /// <summary>
        /// Called on each device once it is initialized (its alert timers read the device state).
        /// </summary>
        public Action<T> DeviceInitialized { get; set; } = _ => { };

        public MQTTDeviceManager(MQTTConfiguration config, Action onFinished)
        {
            this.config = config;
            OnFinished = onFinished;
        }

        public void Init(string simulatorName, int numberOfDevices, bool persistDeviceState, bool loadSimulatorStates, NetworkManager networkManager, int parallelMultiplier, RetryConfig retryConfig, bool strictValidation = true, bool dynamicIp = false)
        {
            this.simulatorName = simulatorName;
            this.numberOfDevices = numberOfDevices;
            this.persistDeviceState = persistDeviceState;
            this.loadSimulatorStates = loadSimulatorStates;
            this.strictValidation = strictValidation;
            connectionRetryConfig = retryConfig;
            // The devices take their addresses and names from the shared settings helper.
            SimulatorSettingsHelper.GetInstance().NetworkManager = networkManager;
            batchSize = Environment.ProcessorCount * Math.Max(1, parallelMultiplier);
        }

        public async Task StartAsync()
        {
            List<T> simulators = loadSimulatorStates ? await LoadStoredDevicesAsync().ConfigureAwait(false) : [];
            Log.Information("Loaded {Count} device states, creating {NumberOfNewDevices} devices.", simulators.Count, Math.Max(0, numberOfDevices - simulators.Count));
            while (simulators.Count < numberOfDevices)
            {
                simulators.Add(new T());
            }

            foreach (var device in simulators)
            {
                DeviceCreated(device);
                device.Initialize(config, new MQTTHandler(device, config,
                    device.GetTopic(TopicEnum.Connected, ""),
                    device.GetTopic(TopicEnum.Connected, ""),
                    device.GetTopic(TopicEnum.Request, ""),
                    reconnectLock, strictValidation));
                DeviceInitialized(device);
                devices[device.GetIId()] = device;
                // Connect makes the device's MQTT client; the connect passes below open it.
                if (!await device.Connect().ConfigureAwait(false))
                {
                    Log.Error("Couldn't create MQTT client for {DeviceId}", device.GetIId());
                }
                if (persistDeviceState)
                {
                    await device.SaveAsync().ConfigureAwait(false);
                }
                Log.Information("Device {Key} created.", device.GetIId());
            }

            _ = Task.Run(ConnectDevicesAsync);
        }

        public async Task StopAsync()
        {
            keepReconnecting = false;
            foreach (var device in devices.Values)
            {
                Log.Information("Stopping device {DeviceId}.", device.GetIId());
                await device.Disconnect().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saved states are files named after the device id in the simulator's state folder; at
        /// most numberOfDevices of them are used.
        /// </summary>
        private async Task<List<T>> LoadStoredDevicesAsync()
        {
            var folder = Path.Combine(Paths.GetSimulatorsStatePath(), simulatorName);
            if (!Directory.Exists(folder))
            {
                return [];
            }

            var loaded = new List<T>();
            foreach (var file in Directory.GetFiles(folder).Take(numberOfDevices))
            {
                try
                {
                    loaded.Add(await new SimulatorPersister(Path.GetFileName(file), simulatorName).LoadFromFileAsync<T>(true).ConfigureAwait(false));
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not load the device state {File}", file);
                }
            }
            return loaded.Where(d => d is not null).ToList();
        }

        private async Task ConnectDevicesAsync()
        {
            while (keepReconnecting)
            {
                // Handlers release the lock when a connection drops, which starts the next pass.
                await reconnectLock.WaitAsync().ConfigureAwait(false);
                // The disconnects of StopAsync release the lock too; they are not reconnected.
                if (!keepReconnecting)
                {
                    break;
                }
                Log.Information("Attempting to connect disconnected devices");
                foreach (var deviceBatch in devices.Values.Chunk(batchSize))
                {
                    await Task.WhenAll(deviceBatch.Select(ConnectAsync)).ConfigureAwait(false);
                }

                var connected = devices.Values.Count(d => d.IsConnected());
                if (connected == 0)
                {
                    OnFinished.Invoke();
                    break;
                }

                if (connected < devices.Count)
                {
                    if (reconnectLock.CurrentCount == 0)
                        reconnectLock.Release();
                    continue;
                }

                while (reconnectLock.CurrentCount > 0)
                {
                    await reconnectLock.WaitAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Up to MaxAttempts tries with exponential backoff; stops at the first success.
        /// </summary>
        private async Task ConnectAsync(T device)
        {
            for (var attempts = 0; attempts < connectionRetryConfig.MaxAttempts; attempts++)
            {
                var delay = connectionRetryConfig.InitialRetryDelay * (int)Math.Pow(connectionRetryConfig.RetryExponentialBase, attempts);
                while (device.IsDisconnecting())
                {
                    await Task.Delay(delay).ConfigureAwait(false);
                }

                if (device.IsConnected() || await device.StartAsync().ConfigureAwait(false))
                {
                    break;
                }

                Log.Warning("Fail to connect device {DeviceId} to broker (attempt {I}/{MaxAttempts}).", device.GetIId(), attempts + 1, connectionRetryConfig.MaxAttempts);
                await Task.Delay(delay).ConfigureAwait(false);
            }
        }
    }
}

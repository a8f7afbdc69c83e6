/*
 * Manages a set of simulated MQTT devices of one type. It restores saved device states and creates
 * new devices until the requested count is reached. Each device gets its own sensor handler and
 * client, and a background loop then connects them. Init must run before StartAsync, which relies
 * on the network manager, retry settings and batch size that Init sets. The loop connects and
 * subscribes devices in batches with exponential backoff and starts a new pass at once while any
 * device is down. Otherwise it waits on a semaphore shared with every handler, and StopAsync ends
 * it.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text.Json;
using Serilog;

namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    public class MQTTSimulatorManager<T> where T : MQTTSimulator, new()
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        ///  A concurrent dictionary to store the device handlers. The key is the device ID and the value is the device handler.
        /// </summary>
        private ConcurrentDictionary<string, T> devices = new();

        /// <summary>
        /// Read at the top of each reconnect pass; StopAsync clears it, so the loop exits at its
        /// next check, not mid-pass.
        /// </summary>
        private bool keepReconnecting = true;


        /// <summary>
        /// Starts with one permit and has no upper limit, so extra Release calls raise the count.
        /// The same instance goes to every MQTTSensorHandler, and the reconnect loop blocks on it
        /// between passes.
        /// </summary>
        private SemaphoreSlim reconnectLock = new(1);

        private int parallelMultiplier;

        private string simulatorName;
        private int numberOfDevices;

        private bool dynamicIp;

        private bool persistDeviceState;

        private bool loadSimulatorStates;

        private readonly MQTTConfiguration config;

        private NetworkManager networkManager;

        private bool strictValidation;

        /// <summary>
        /// Zero until Init runs, and Enumerable.Chunk throws for a size below 1, so the reconnect
        /// loop depends on Init having been called.
        /// </summary>
        private int batchSize;
        private RetryConfig connectionRetryConfig;
        private Action OnFinished;
        public DownloadFileOptions DownloadFileOptions;
        public SimulatorAlertsHandler alertsHandler;


        public MQTTSimulatorManager(MQTTConfiguration config, Action onFinished, DownloadFileOptions downloadFileOptions)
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
            this.networkManager = networkManager;
            this.dynamicIp = dynamicIp;
            this.strictValidation = strictValidation;
            this.parallelMultiplier = parallelMultiplier;
            this.connectionRetryConfig = retryConfig;
            // Clamping keeps batchSize at least the processor count, so Chunk never receives a
            // size below 1.
            if (this.parallelMultiplier < 1)
            {
                this.parallelMultiplier = 1;
                Log.Warning("Parallel multiplier cannot be less than 1, setting value to 1.");
            }


            // Number of devices connected concurrently per chunk; with 8 processors and a
            // multiplier of 3 it is 24.
            batchSize = Environment.ProcessorCount * this.parallelMultiplier;
        }

        public async Task StartAsync()
        {
            Log.Information("Create {NumberOfDevices} deviceHandlers.", numberOfDevices);

            var numberOfNewDevices = numberOfDevices;
            // create a list of device simulators
            List<T> deviceSimulators = [];


            // Stored devices enter the dictionary first, and the highest stored IP is passed to
            // the network manager as its starting address.
            if (loadSimulatorStates)
            {
                LoadStoredData();

                try
                {
                    if (devices.Count() > 0)
                    {
                        // find higher IP address number in the saved devices
                        var maxIpDevice = FindLargestIpAddressInDeviceDictionary();

                        // Set starting point for the network manager
                        networkManager.ChangeStartingIpAddress(devices[maxIpDevice].GetIPAddress());
                    }
                }
                catch (Exception e)
                {
                    // A stored address that IPAddress.Parse rejects lands here, and startup
                    // continues with the loaded devices.
                    Log.Error(e, "Could not find largest IP address: ");
                }
            }

            if (devices.Count > 0)
            {
                Log.Information("Load from the disk {DevicesCount} device states.", devices.Count);

                // Only the shortfall is created: 10 requested with 4 loaded gives 6 new devices.
                // If more were loaded than requested, no new device is made and every loaded one
                // is kept.
                numberOfNewDevices -= devices.Count;
                // add the device simulators to the list

                foreach (var device in devices.Values)
                {
                    deviceSimulators.Add(device);
                }
            }

            // Add the number of device simulators that need to be created
            while (numberOfNewDevices > 0)
            {
                deviceSimulators.Add(new T());
                numberOfNewDevices--;
            }

            foreach (var deviceSimulator in deviceSimulators)
            {
                deviceSimulator.MQTTConfig = config;


                deviceSimulator.Handler = new MQTTSensorHandler(
                    deviceSimulator,
                    config,
                    deviceSimulator.GetConnectedTopic(),
                    deviceSimulator.GetDisconnectedTopic(),
                    deviceSimulator.GetSubscribeTopic(),
                    reconnectLock,
                    strictValidation
                );

                deviceSimulator.Initialize();

                // Loaded devices are already present, so only new IDs are added; an existing entry
                // is never overwritten.
                if (!devices.ContainsKey(deviceSimulator.deviceId))
                {
                    devices[deviceSimulator.deviceId] = deviceSimulator;
                }

                // Create MQTT client
                if (!deviceSimulator.Handler.CreateClient(false))
                {
                    Log.Error("Couldn't create MQTT client for {DeviceDeviceId}", deviceSimulator.deviceId);
                }
            }

            // Not awaited: StartAsync returns while devices are still connecting, and exceptions
            // from the loop are not observed here.
            _ = Task.Run(ConnectDevicesAsync);

            if (persistDeviceState)
            {
                // This will create the file if there is no state, and set the data to the generated sims' data
                Log.Information("Saving simulator states...");
                Simulator.SaveSimulatorsToFile(devices.Values, false);
            }

            foreach (var key in devices.Keys)
            {
                Log.Information("Device {Key} created.", key);
            }

            Log.Information("MQTT Simulator Manager startup complete.");
        }

        public async Task StopAsync()
        {
            keepReconnecting = false;

            // Handlers are stopped one at a time, each awaited before the next.
            foreach (var device in devices.Values)
            {
                Log.Information("Stopping device {DeviceDeviceId}.", device.deviceId);
                await device.Handler.StopAsync().ConfigureAwait(false);
            }
        }

        public void StateUpdated(T sim)
        {
            Log.Information("Device {SimDeviceId} is updated.", sim.deviceId);
            // Adds the device if its ID is new, otherwise replaces the stored instance.
            devices[sim.deviceId] = sim;
        }

        private void LoadStoredData()
        {
            var loadedSimulators = Simulator.LoadSimulatorsFromDir<T>(simulatorName, false);
            foreach (var sim in loadedSimulators)
            {
                devices[sim.deviceId] = sim;
            }
        }

        public string GetFQDN()
        {
            return networkManager.GetFQDN();
        }

        public string GetIpAddress()
        {
            return networkManager.GetIpAddress();
        }

        private string FindLargestIpAddressInDeviceDictionary()
        {
            var tempDevice = devices.FirstOrDefault().Key;

            foreach (var item in devices)
            {
                var currentIpAddress = devices[tempDevice].GetIPAddress();
                var newIpAddress = item.Value.GetIPAddress();

                // If the seed entry has no address, every comparison is skipped and the seed is
                // returned.
                if (currentIpAddress is not null && newIpAddress is not null)
                {
                    // Switches whenever the candidate compares greater than the current pick, per
                    // IPExtensions.Compare returning -1.
                    if (IPExtensions.Compare(IPAddress.Parse(currentIpAddress), IPAddress.Parse(newIpAddress)) < 0)
                        tempDevice = item.Key;
                }
            }

            return tempDevice;
        }

        private async Task ConnectDevicesAsync()
        {
            while (keepReconnecting)
            {
                await reconnectLock.WaitAsync();
                Log.Information("Attempting to connect disconnected devices");
                foreach (var deviceBatch in devices.Values.Chunk(batchSize))
                {
                    // Batches run one after another while devices within a batch connect
                    // concurrently; 40 devices with batchSize 16 make batches of 16, 16 and 8.
                    await Task.WhenAll(deviceBatch.Select(ConnectAndSubscribeAsync).ToArray()).ConfigureAwait(false);
                }

                // Exit when no device is connected.
                var connected = devices.Values.Count(d => d.Handler.IsConnected());

                // With no device connected, OnFinished runs and the loop ends for good.
                if (connected == 0)
                {
                    OnFinished.Invoke();
                    break;
                }

                // Some devices are still down: the permit is given back and a new pass starts
                // immediately, with only each device's own backoff between tries.
                if (connected < devices.Values.Count)
                {
                    if (reconnectLock.CurrentCount == 0)
                        reconnectLock.Release();
                    continue;
                }

                // All devices are connected: drain any permits released meanwhile so the WaitAsync
                // at the top blocks until the shared semaphore is released again.
                while (reconnectLock.CurrentCount > 0)
                {
                    await reconnectLock.WaitAsync().ConfigureAwait(false);
                }
            }
        }

        private async Task ConnectAndSubscribeAsync(T device)
        {
            var subscribePending = false;
            // A MaxAttempts of zero or less skips the loop and leaves the device as it was.
            for (var attempts = 0; attempts < connectionRetryConfig.MaxAttempts; attempts++)
            {
                // InitialRetryDelay 500 with base 2 gives 500, 1000 and 2000 ms for attempts 0 to
                // 2; the power is cast to int before multiplying.
                var delay = connectionRetryConfig.InitialRetryDelay *
                            (int)Math.Pow(connectionRetryConfig.RetryExponentialBase, attempts);
                // Waiting out a disconnect in progress uses no attempt; it repeats with this
                // attempt's delay.
                while (device.Handler.IsDisconnecting())
                {
                    Log.Warning("Device {DeviceDeviceId} is disconnected (attempt {I}/{MaxAttempts}). {Empty}", device.deviceId, attempts + 1, connectionRetryConfig.MaxAttempts,
                        attempts == connectionRetryConfig.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms");
                    await Task.Delay(delay).ConfigureAwait(false);
                }

                // An already connected device is left alone unless a subscribe failed earlier in
                // this call.
                if (device.Handler.IsConnected() && !subscribePending)
                {
                    break;
                }

                if (device.Handler.IsConnected() || await device.Handler.ConnectAsync().ConfigureAwait(false))
                {
                    try
                    {
                        await device.Handler.SubscribeAsync().ConfigureAwait(false);
                        // Success requires both connect and subscribe; a subscribe failure falls
                        // through to the retry delay and is retried on the existing connection.
                        break;
                    }
                    catch (Exception e)
                    {
                        subscribePending = true;
                        Log.Error(e, "Failed to subscribe");
                    }
                }

                // Reached on a failed connect or subscribe; the final attempt drops the retry text
                // but still waits the delay.
                Log.Warning("Fail to connect device {DeviceDeviceId} to broker (attempt {I}/{MaxAttempts}). {Empty}", device.deviceId, attempts + 1, connectionRetryConfig.MaxAttempts,
                    attempts == connectionRetryConfig.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms");
                await Task.Delay(delay).ConfigureAwait(false);
            }
        }
    }
}

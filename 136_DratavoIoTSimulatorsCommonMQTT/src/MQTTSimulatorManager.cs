/*
 * Creates, connects and keeps reconnecting a pool of MQTT device simulators of type T. Init stores
 * the settings and must run before StartAsync. StartAsync merges states reloaded from disk with
 * new instances up to the requested count, gives each one an MQTTSensorHandler and client, and
 * starts a background connect loop. That loop shares one semaphore with every handler: it connects
 * devices in parallel batches, parks on the semaphore once all of them are connected, retries at
 * once while only some are, and calls the finishing callback when none are. StopAsync ends the
 * loop and stops each handler in turn.
 */
using log4net;
using Dratavo.IoT.Simulators.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Common.MQTT
{
    /// <summary>
    /// This class is used to manage MQTT simulators.
    /// </summary>
    public class MQTTSimulatorManager<T> where T : MQTTSimulator, new()
    {
        private readonly MQTTConfiguration config;
        /// <summary>
        /// Starts with one free slot and is handed to every handler. The connect loop takes it
        /// before each pass and drains it when all devices are connected, so a new pass begins only
        /// after someone releases it.
        /// </summary>
        private readonly SemaphoreSlim reconnectLock = new(1);
        /// <summary>
        /// Keyed by deviceId. It holds loaded, created and updated states and is read by the
        /// background connect loop while other calls may change it.
        /// </summary>
        private readonly ConcurrentDictionary<string, T> devices = new();
        private int parallelMultiplier;
        private string simulatorName;
        private int numberOfDevices;
        /// <summary>
        /// Checked only at the top of each connect-loop pass; StopAsync clears it.
        /// </summary>
        private bool keepReconnecting = true;
        private bool dynamicIp = false;
        private bool persistDeviceState;
        private bool loadSimulatorStates;
        private NetworkManager networkManager;
        private bool strictValidation;
        private int batchSize;
        private RetryConfig connectionRetryConfig;
        /// <summary>
        /// Invoked by the connect loop when a pass ends with no device connected, after which the
        /// loop exits.
        /// </summary>
        private Action OnFinished;
        //Specifies the Behavior when discovering dedicated file during On-Demand request
        public DownloadFileOptions DownloadFileOptions;

        /// <summary>
        /// Log for the Mqtt Simulator Manager
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Constructor file for MQTTSimulatorManager.
        /// </summary>
        /// <param name="config">MQTT config.</param>
        /// <param name="onFinished">Simulator's finishing callback action</param>
        public MQTTSimulatorManager(MQTTConfiguration config, Action onFinished, DownloadFileOptions downloadFileOptions)
        {
            this.config = config;
            OnFinished = onFinished;
            DownloadFileOptions = downloadFileOptions;
        }

        /// <summary>
        /// Initializes the simulator manager with the specified parameters.
        /// Note that this method does not start the simulator. Use the StartAsync method to start the simulator.
        /// </summary>
        /// <param name="simulatorName">The name of the simulator.</param>
        /// <param name="numberOfDevices">The number of devices to be simulated.</param>
        /// <param name="persistDeviceState">Indicates whether the device state should be persisted.</param>
        /// <param name="loadSimulatorStates">Indicates whether the simulator states should be loaded.</param>
        /// <param name="networkManager">The network manager.</param>
        /// <param name="parallelMultiplier">The parallel multiplier.</param>
        /// <param name="retryConfig">The retry configure for connection and reconnection</param>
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
            connectionRetryConfig = retryConfig;

            // A value below 1 would give a batch size of zero or less, which Chunk rejects with an
            // exception, so it is clamped to 1.
            if (this.parallelMultiplier < 1)
            {
                this.parallelMultiplier = 1;
                Log.Warn("Parallel multiplier cannot be less than 1, setting value to 1.");
            }

            // With 8 processors and a multiplier of 2, up to 16 devices connect at once in each
            // batch.
            batchSize = Environment.ProcessorCount * this.parallelMultiplier;
        }

        /// <summary>
        /// Starts all the device handlers and connects them to the broker.
        /// </summary>
        public async Task StartAsync()
        {
            Log.Info($"Create {numberOfDevices} deviceHandlers.");
            
            var created = numberOfDevices;
            var states = new List<T>();
            
            if (loadSimulatorStates)
            {
                LoadStoredData();
                try
                {
                    if (devices.Count() > 0)
                    {
                        // The highest stored address becomes the network manager's new starting
                        // address. A malformed stored address makes IPAddress.Parse throw; the
                        // exception is logged below and the starting address is left unchanged.
                        var ip = FindLargestIpAddressInDeviceDictionary();
                        networkManager.ChangeStartingIpAddress(devices[ip].GetIPAddress());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not find largest IP address: ", ex);
                }
            }

            if (devices.Count > 0)
            {
                Log.Info($"Load from the disk {devices.Count} device states.");
                // With 10 requested and 4 loaded, 6 new instances follow. If more are loaded than
                // requested, the count goes negative, no new ones are made and every loaded state
                // is kept.
                created = numberOfDevices - devices.Count;
                foreach (var state in devices.Values)
                {
                    states.Add(state);
                }
            }

            while (created > 0)
            {
                states.Add(new T());
                created--;
            }

            // Loaded and new states alike get the shared config and a fresh handler bound to the
            // shared semaphore. Initialize runs before the deviceId check, and only the first
            // state with a given deviceId is stored.
            foreach (var state in states)
            {
                state.MQTTConfig = config;
                state.Handler = new MQTTSensorHandler(state, config, state.GetConnectedTopic(), state.GetDisconnectedTopic(), state.GetSubscribeTopic(), reconnectLock, strictValidation);
                state.Initialize();
                if (!devices.ContainsKey(state.deviceId))
                {
                    devices[state.deviceId] = state;
                }

                // A failed client creation is only logged; the device stays in the dictionary and
                // the connect loop still tries it.
                if (!state.Handler.CreateClient(dynamicIp))
                {
                    Log.Error("Couldn't create MQTT client for " + state.deviceId);
                }
            }

            // Fire-and-forget: StartAsync returns without waiting for any connection, and
            // exceptions from the loop are not observed here.
            _ = Task.Run(ConnectDevicesAsync);

            if (persistDeviceState)
            {
                Log.Info($"Saving simulator states...");
                // Saves every stored state, including freshly created ones, while the connect loop
                // may already be running.
                Simulator.SaveSimulatorsToFile(devices.Values.AsEnumerable());
            }

            foreach (var key in devices.Keys)
            {
                Log.Info("Device " + key + " created.");
            }

            Log.Info("MQTT Simulator Manager startup complete.");
        }

        /// <summary>
        /// Stops all the device handlers and disconnects them from broker.
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            // The connect loop sees this only when it next reaches the top of its while loop.
            keepReconnecting = false;

            foreach (var device in devices.Values)
            {
                Log.Info($"Stopping device {device.deviceId}.");
                // Handlers are stopped one after another, not in parallel.
                await device.Handler.StopAsync().ConfigureAwait(false);
            }
        }

        public void StateUpdated(T sim)
        {
            Log.Info($"Device {sim.deviceId} is updated.");
            // Adds or replaces the entry for this deviceId, so the connect loop and any later save
            // use the given instance.
            devices[sim.deviceId] = sim;
        }

        private void LoadStoredData()
        {
            // Loaded states overwrite any existing entry with the same deviceId.
            var states = Simulator.LoadSimulatorsFromDir<T>(simulatorName);

            foreach (var state in states)
            {
                devices[state.deviceId] = state;
            }
        }

        public string GetFQDN()
        {
            // Delegates to the network manager given to Init, so it needs Init to have run.
            return networkManager.GetFQDN();
        }

        public string GetIpAddress()
        {
            return networkManager.GetIpAddress();
        }

        private string FindLargestIpAddressInDeviceDictionary()
        {
            // Starts from the first entry and keeps the key whose address compares highest. Pairs
            // where either address is null are skipped, so if the first entry has no address it is
            // never replaced. On an empty dictionary the key is null.
            var key = devices.FirstOrDefault().Key;
            foreach (var data in devices)
            {
                var lstr = devices[key].GetIPAddress();
                var rstr = data.Value.GetIPAddress();
                if (lstr == null || rstr == null)
                {
                    continue;
                }
                var left = IPAddress.Parse(lstr);
                var right = IPAddress.Parse(rstr);
                // The candidate replaces the current maximum when Compare returns a negative value
                // for (current, candidate).
                if (IPExtensions.Compare(left, right) < 0)
                {
                    key = data.Key;
                }
            }
            return key;
        }

        private async Task ConnectDevicesAsync()
        {
            while (keepReconnecting)
            {
                // Blocks until the semaphore is free; at start it is free, so the first pass runs
                // immediately.
                await reconnectLock.WaitAsync();
                Log.Info("Attempting to connect disconnected devices");
                // Each batch of batchSize devices is connected concurrently, and the next batch
                // starts only after the whole batch finishes.
                foreach (var chunked in devices.Values.Chunk(batchSize))
                {
                    await Task.WhenAll(chunked.Select(ConnectAndSubscribeAsync).ToArray()).ConfigureAwait(false);
                }

                var connectedDevices = devices.Values.Count(d => d.Handler.IsConnected());

                // Also true when there are no devices at all; the loop then exits while still
                // holding the semaphore.
                if (connectedDevices == 0)
                {
                    OnFinished.Invoke();
                    break;
                }
                else if (connectedDevices >= (devices.Values.Count))
                {
                    // All devices are up, so every remaining slot is taken. The WaitAsync at the
                    // top of the next pass then blocks until someone releases one.
                    while (reconnectLock.CurrentCount > 0)
                    {
                        await reconnectLock.WaitAsync().ConfigureAwait(false);
                    }
                    continue;
                }

                // Partial success: the slot is given back so the next pass starts at once and
                // retries the devices that are still down.
                if (reconnectLock.CurrentCount == 0)
                {
                    reconnectLock.Release();
                }
            }
        }

        private async Task ConnectAndSubscribeAsync(T device)
        {
            var subscribePending = false;
            // Makes at most MaxAttempts attempts; with zero or less, nothing is tried.
            for (int attempt = 0; attempt < connectionRetryConfig.MaxAttempts; attempt++)
            {
                // With an initial delay of 500 and base 2, attempts 0, 1 and 2 wait 500, 1000 and
                // 2000. Math.Pow's result is cast to int before multiplying.
                var delay = connectionRetryConfig.InitialRetryDelay * (int)Math.Pow(connectionRetryConfig.RetryExponentialBase, attempt);
                // Waits out an ongoing disconnect with the same delay, without using up attempts.
                while (device.Handler.IsDisconnecting())
                {
                    Log.Warn($"Device {device.deviceId} is disconnected (attempt {attempt+1}/{connectionRetryConfig.MaxAttempts}). {(attempt == connectionRetryConfig.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}" );
                    await Task.Delay(delay).ConfigureAwait(false);
                }
                
                // Already connected with nothing left to subscribe means there is nothing to do.
                if (device.Handler.IsConnected() && !subscribePending)
                {
                    break;
                }
                
                // An existing connection skips ConnectAsync, which is how a pending subscribe is
                // retried.
                if (device.Handler.IsConnected() || await device.Handler.ConnectAsync().ConfigureAwait(false))
                {
                    try
                    {
                        // A subscribe failure counts as a failed attempt even though the
                        // connection succeeded, so the next attempt retries the subscription on
                        // the existing connection.
                        await device.Handler.SubscribeAsync().ConfigureAwait(false);

                        // Success.
                        break;
                    }
                    catch (Exception ex)
                    {
                        subscribePending = true;
                        Log.Error(ex);
                    }
                }
                
                // Reached after a failed connect or a failed subscribe. The wait also happens on
                // the last attempt; only the log text drops the retry note.
                Log.Warn($"Fail to connect device {device.deviceId} to broker (attempt {attempt+1}/{connectionRetryConfig.MaxAttempts}). {(attempt == connectionRetryConfig.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}");
                await Task.Delay(delay).ConfigureAwait(false);
            }
        }
    }
}

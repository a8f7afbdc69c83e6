/*
 * Creates and runs the simulated devices. Initialization builds the MQTT-side simulators through a
 * factory and keys them by id, then derives TCP devices from the MQTT ones. Unless idle mode is
 * set, it starts the simulators and launches a background reconnect loop, then starts the TCP
 * servers with handler callbacks. Optional realistic-alert mode hooks timer events that send
 * random error alerts or print events. Later calls look devices up in the two dictionaries, and
 * failure-simulation choices are written to the shared settings helper, so
 * InitializeSimulatorsAsync must run before any other member.
 */
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Mqtt.Printers;
using Dratavo.Connect.Simulators.MqttRpc.Zebra;
using Dratavo.Connect.Simulators.Tcp;
using Dratavo.Connect.Simulators.Tcp.Services;
using System.Collections.Concurrent;

namespace Dratavo.Connect.Simulators.Mqtt.Services
{
    internal class DeviceService : IDeviceService, IDeviceStateStore
    {
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by each simulator's GetIId value and null until initialization; ToDictionary
        /// throws on a duplicate id.
        /// </summary>
        private Dictionary<string, ISimulator> simulators;
        /// <summary>
        /// Keyed by TcpDevice.deviceId; it stays null if creating the TCP simulators throws.
        /// </summary>
        private Dictionary<string, TcpDevice> tcpSimulators;
        private AppSettings appSettings;

        /// <summary>
        /// Created with a count of one on each initialization and passed to the factory; each pass
        /// of the reconnect loop first takes it.
        /// </summary>
        private SemaphoreSlim reconnectLock;
        private bool keepReconnecting = true;

        private readonly IConfigEncryptionUtility EncryptionUtility;
        /// <summary>
        /// Process-wide helper whose ErrorSimulationOptions are changed by the action timeout and
        /// failure setters below.
        /// </summary>
        private SimulatorSettingsHelper simulatorSettingsHelper = SimulatorSettingsHelper.GetInstance();

        private SimulatorAlertsHandler simulatorAlertsHandler;

        private readonly EventTeleHub eventTeleHub;
        private readonly TcpDevicesTeleHub tcpDevicesTeleHub;

        private readonly TcpMessageHandler tcpMessageHandler;

        private readonly TcpSimulatorMetricsState tcpSimulatorMetricsState;


        /// <summary>
        /// The two telemetry hubs are resolved once here by id and reused for every counted event.
        /// </summary>
        public DeviceService(IConfigEncryptionUtility encryptionUtility, TcpMessageHandler tcpMessageHandler, Telemetry.ITelemetryService telemetryService, TcpSimulatorMetricsState tcpSimulatorMetricsState)
        {
            EncryptionUtility = encryptionUtility;
            this.tcpMessageHandler = tcpMessageHandler;
            this.tcpSimulatorMetricsState = tcpSimulatorMetricsState;
            eventTeleHub = telemetryService.GetTelemetryHub<EventTeleHub>("Event");
            tcpDevicesTeleHub = telemetryService.GetTelemetryHub<TcpDevicesTeleHub>(TcpDevicesTeleHub.HubId);
        }

        /// <summary>
        /// Returns true whenever it reaches the end, because TCP creation and startup errors are
        /// only logged; exceptions from CreateSimulatorsAsync or building the dictionary still
        /// propagate.
        /// </summary>
        public async Task<bool> InitializeSimulatorsAsync(AppSettings appSettings)
        {
            this.appSettings = appSettings;

            var simulatorFactory = new SimulatorFactory(EncryptionUtility);

            // An initial count of one lets the first reconnect pass start at once.
            reconnectLock = new SemaphoreSlim(1);

            // Init Realistic Alerts and listener
            if (appSettings.RealisticAlertConfig.RealisticAlertMode)
            {
                simulatorAlertsHandler = SimulatorAlertsHandler.Instance;
                simulatorAlertsHandler.percentageOfDevice = this.appSettings.RealisticAlertConfig.RandomDevicePercentage;

                // A period of zero still enables the alerts timer; only a negative period skips
                // it.
                if (appSettings.SoftwareErrorAlertsPeriod >= 0)
                {
                    simulatorAlertsHandler.InitAlerts(appSettings.SoftwareErrorAlertsPeriod);
                    simulatorAlertsHandler.alertsTimer.Elapsed += this.RandomizerTimerElapsedForAlerts;
                }

                if (appSettings.RpcEventAlertsPeriodSec >= 0 && appSettings.RpcEventAlertsEnabled)
                {
                    simulatorAlertsHandler.InitEvents(appSettings.RpcEventAlertsPeriodSec);
                    simulatorAlertsHandler.eventsTimer.Elapsed += this.RandomizerTimerElapsedForEvents;
                }
            }

            var createdSimulators = await simulatorFactory.CreateSimulatorsAsync(appSettings, reconnectLock).ConfigureAwait(false);

            simulators = createdSimulators.ToDictionary(x => x.GetIId());

            try
            {
                // Only MqttDevice instances are handed on, so TCP devices are derived from the
                // MQTT subset of the simulators.
                var mqttDevices = createdSimulators.OfType<MqttDevice>().ToList();
                var tcpSimulatorsList = await simulatorFactory.CreateTcpSimulatorsAsync(appSettings, mqttDevices, tcpDevicesTeleHub, tcpSimulatorMetricsState);
                tcpSimulators = tcpSimulatorsList.ToDictionary(x => x.deviceId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failer to create tcp simulators");
            }

            if (!appSettings.MqttSettings.KeepMqttInIdleMode)
            {
                try
                {
                    foreach (var simulator in createdSimulators)
                    {
                        // A failed start is only logged; the reconnect loop started below retries
                        // those devices.
                        if (!await simulator.StartAsync().ConfigureAwait(false))
                        {
                            Logger.Error("Failed to start simulator " + simulator.GetIId());
                        }
                    }

                    // Fire-and-forget, so initialization returns without waiting, and exceptions
                    // inside this task are not caught by the surrounding try.
                    _ = Task.Run(async () =>
                    {
                        await ConnectDevicesAsync().ConfigureAwait(false);
                    });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failer to start/connect MQTT simulator servers");
                }
            }

            try
            {
                // Runs even in idle mode, so TCP servers start whether or not MQTT is connected.
                StartAndSubscribeTcp();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failer to start tcp simulators");
            }
            return true;
        }

        public List<string> GetAllDeviceIds()
        {
            return simulators.Values.Select(x => x.GetIId()).ToList();
        }

        public IEnumerable<TcpDevice> GetAllTcpDevices()
        {
            return tcpSimulators.Values;
        }

        /// <summary>
        /// Timer callback: the handler gets the full device map and calls back with chosen keys,
        /// and each key is looked up again before the error alert is sent.
        /// </summary>
        internal async void RandomizerTimerElapsedForAlerts(object sender, System.Timers.ElapsedEventArgs e)
        {
            await simulatorAlertsHandler.SendRandomAlertsAsync(simulators, key =>
            {
                if (simulators.TryGetValue(key, out var device))
                {
                    device.SendDeviceErrorConditionAlert();
                }
            });
        }

        internal async void RandomizerTimerElapsedForEvents(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A fresh RPC-only copy is built on each tick, so the handler can pick only devices
            // that support print events.
            var rpcSims = simulators
            .Where(x => x.Value is MqttRpcDevice)
            .ToDictionary(x => x.Key, x => x.Value);

            await simulatorAlertsHandler.SendRandomAlertsAsync(rpcSims, key =>
            {
                if (rpcSims.TryGetValue(key, out var rpcBasedDevice))
                {
                    if (rpcBasedDevice is MqttRpcDevice rpcDevice)
                    {
                        rpcDevice.SendPrintEventAlert();
                        eventTeleHub.CountPrintEventSent();
                    }
                }
            });
        }

        /// <summary>
        /// An unknown id throws instead of returning false; the returned flag comes from the
        /// device.
        /// </summary>
        public bool SetDeviceIpAddress(string deviceId, string ipAddress)
        {
            if (!simulators.TryGetValue(deviceId, out var device))
            {
                throw new Exception("Could not find device with id " + deviceId);
            }

            return device.SetIpAddress(ipAddress);
        }

        public async Task<bool> SetDeviceConnectedAsync(string deviceId)
        {
            if (!simulators.TryGetValue(deviceId, out var device))
            {
                throw new Exception("Could not find device with id " + deviceId);
            }

            return await device.Connect().ConfigureAwait(false);
        }

        public async Task<bool> SetDeviceDisconnectedAsync(string deviceId)
        {
            if (!simulators.TryGetValue(deviceId, out var device))
            {
                throw new Exception("Could not find device with id " + deviceId);
            }

            return await device.Disconnect().ConfigureAwait(false);
        }

        /// <summary>
        /// Timeout and failure modes exclude each other: each setter turns on its own flag, turns
        /// off the other and clears the id list. A null or empty list leaves the id set empty,
        /// which is logged as covering all actions.
        /// </summary>
        public void SetActionTimeOut(string messageIds)
        {
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = true;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = false;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();

            if (messageIds.IsNullOrEmpty())
            {
                Logger.Information("Activating Action timeout mode for simulator for all actions");
                return;
            }

            SetActionIdsToFail(messageIds);
        }

        /// <summary>
        /// The alert flag is stored for failure mode only; the timeout setter leaves it unchanged.
        /// </summary>
        public void SetActionFailure(string messageIds, bool shouldFailureSendAlert)
        {
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = true;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ShouldMetaTransactionSendAlert = shouldFailureSendAlert;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = false;
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();

            if (messageIds.IsNullOrEmpty())
            {
                Logger.Information("Activating Action failure mode for simulator for all actions");
                return;
            }

            SetActionIdsToFail(messageIds);
        }

        private void SetActionIdsToFail(string messageIds)
        {
            // Example: " a, ,b,a " splits and trims to a, b and a after the blank entry is
            // dropped, and the set below reduces that to {a, b}.
            var messageIdsArray = messageIds.Split(',')
               .Select(id => id.Trim())
               .Where(id => !string.IsNullOrEmpty(id))
               .ToArray();

            var messageIdsHashSet = new HashSet<string>(messageIdsArray);
            Logger.Information("Activating Action failure mode for messageIds: " + string.Join(", ", messageIdsHashSet));
            simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.UnionWith(messageIdsHashSet);
        }

        /// <summary>
        /// Each pass takes the lock, then tries to connect every simulator in batches of
        /// ProcessorCount times ParallelMultiplier, with each batch run concurrently. With 8 cores
        /// and a multiplier of 2, that is 16 devices at a time. The outcome decides whether the
        /// next pass runs at once or waits for the lock to be released elsewhere.
        /// </summary>
        private async Task ConnectDevicesAsync()
        {

            while (keepReconnecting)
            {
                await reconnectLock.WaitAsync();
                Logger.Information("Attempting to connect disconnected devices");

                foreach (var devices in simulators.Values.Chunk(Environment.ProcessorCount * this.appSettings.ParallelMultiplier))
                {
                    await Task.WhenAll(devices.Select(ConnectAndSubscribeAsync).ToArray()).ConfigureAwait(false);
                }

                int connectedDeviceCount = simulators.Values.Count(d => d.IsConnected());
                if (connectedDeviceCount < simulators.Values.Count)
                {
                    // Some devices are still disconnected, so the count goes back to one and the
                    // next pass runs immediately; the CurrentCount check keeps the count from
                    // rising above one.
                    if (reconnectLock.CurrentCount == 0)
                    {
                        reconnectLock.Release();
                    }
                }
                else
                {
                    // Every device is connected, so any remaining count is drained and the next
                    // WaitAsync blocks until something else releases the lock.
                    while (reconnectLock.CurrentCount > 0)
                    {
                        await reconnectLock.WaitAsync().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Delay for attempt i is InitialRetryDelay * RetryExponentialBase^i, so 500 ms with base 2
        /// gives 500, 1000 and 2000 ms. The loop does not stop on success; later attempts skip
        /// StartAsync because IsConnected is then true.
        /// </summary>
        private async Task ConnectAndSubscribeAsync(ISimulator device)
        {
            for (int i = 0; i < appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts; i++)
            {
                int delay = appSettings.MqttSettings.MqttBrokerConnectionRetry.InitialRetryDelay * (int)Math.Pow(appSettings.MqttSettings.MqttBrokerConnectionRetry.RetryExponentialBase, i);
                // This wait has no attempt limit of its own and repeats the same delay for as long
                // as the device reports it is disconnecting.
                while (device.IsDisconnecting())
                {
                    // On the last attempt the "Retry in" suffix is left out, because no retry
                    // follows.
                    Logger.Warning($"Device {device.GetIId()} is disconnected (attempt {i + 1}/{appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts}). {(i == appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}");
                    await Task.Delay(delay).ConfigureAwait(false);
                }

                if (!device.IsConnected())
                {
                    if (!await device.StartAsync().ConfigureAwait(false))
                    {
                        Logger.Warning($"Fail to connect device {device.GetIId()} to broker (attempt {i + 1}/{appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts}). {(i == appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}");
                        await Task.Delay(delay).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Each TCP server is started before its received and disconnected events are routed to the
        /// shared message handler.
        /// </summary>
        private void StartAndSubscribeTcp()
        {
            foreach (var tcpDevice in tcpSimulators.Values)
            {
                tcpDevice.TcpServer.Start();
                tcpDevice.SubscribeToReceived(tcpMessageHandler.HandleMessage);
                tcpDevice.SubscribeToDisconnected(tcpMessageHandler.InformOnDeviceDisconnected);
            }
        }

        /// <summary>
        /// Applies to every simulator in the map.
        /// </summary>
        public void ToggleFail()
        {
            foreach (var simulator in simulators)
            {
                simulator.Value.ToggleFail();
            }
        }

        /// <summary>
        /// The same delay value is passed to every simulator.
        /// </summary>
        public void SetDelay(int delay)
        {
            foreach (var simulator in simulators)
            {
                simulator.Value.SetDelay(delay);
            }
        }

        /// <summary>
        /// Throws if the id is missing or belongs to a device that is not an RPC device; a
        /// successful send is counted in event telemetry.
        /// </summary>
        public void SimulateZebraPrintEvent(string deviceId)
        {
            if (!simulators.TryGetValue(deviceId, out var device) ||
                device is not MqttRpcDevice mqttRpcDevice)
            {
                throw new Exception("Could not find RPC device with id " + deviceId);
            }

            mqttRpcDevice.SendPrintEventAlert();
            eventTeleHub.CountPrintEventSent();
        }

        /// <summary>
        /// Looks up any simulator by id through the GetOrDefault extension, not only printers.
        /// </summary>
        public ISimulator GetPrinter(string deviceId)
        {
            return simulators.GetOrDefault(deviceId);
        }

        public TcpDevice GetTcpDevice(string deviceId)
        {
            return tcpSimulators.GetOrDefault(deviceId);
        }
    }
}

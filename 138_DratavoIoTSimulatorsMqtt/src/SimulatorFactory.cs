/*
 * Builds the list of MQTT device simulators from AppSettings. It first fills the shared
 * SimulatorSettingsHelper instance with network, location and download settings, and builds one
 * MQTTConfiguration that every device reuses. For each entry in DeviceTypes it restores up to the
 * configured count from saved state files when UseExistingDeviceStateOnStart is set, then tops up
 * with new instances. Each device then gets a tenant and an MQTTHandler sharing the caller's
 * reconnect lock. Saved state is read in parallel, using the multiplier that CreateSimulatorsAsync
 * stores before any load. With StoreDevices on, every simulator is saved before the list is
 * returned.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.Mqtt.Config;
using Dratavo.IoT.Simulators.Mqtt.Printers;
using Dratavo.IoT.Simulators.MqttRpc.Zebra;
using Dratavo.IoT.Simulators.Zebra.RFID;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Mqtt
{
    public class SimulatorFactory
    {
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Fixes the order in which device groups are built, and so their order in the returned
        /// list: printers, ZD, ZQ, RFID, then RFID V2. A name with no matching case falls to the
        /// default branch and is skipped.
        /// </summary>
        private readonly List<string> DeviceTypes = new List<string>() { "MqttPrinterSimulator", "MqttZebraSimulatorZD", "MqttZebraSimulatorZQ", "MqttRFIDSimulator", "MqttRFIDV2Simulator" };
        /// <summary>
        /// Assigned from settings at the start of CreateSimulatorsAsync and read by
        /// GetParallelOptions; it holds 0 until that assignment.
        /// </summary>
        private int parallelMultiplier;
        /// <summary>
        /// Returns the initialized simulators. reconnectLock is handed to every MQTTHandler, so all
        /// devices share one semaphore.
        /// </summary>
        public async Task<List<ISimulator>> CreateSimulatorsAsync(AppSettings settings, SemaphoreSlim reconnectLock)
        {
            var sims = new List<ISimulator>();
            
            parallelMultiplier = settings.ParallelMultiplier;


            // Assigns network, location and download options on the instance returned by
            // GetInstance, replacing whatever those properties held before.
            var simSettings = SimulatorSettingsHelper.GetInstance();
            simSettings.NetworkManager = new NetworkManager(
                settings.NetworkSettings.IpAddressRangeStart,
                settings.NetworkSettings.FqdnPrefix,
                settings.NetworkSettings.FqdnSuffix,
                settings.NetworkSettings.FqdnRangeMin,
                settings.NetworkSettings.FqdnRangeMax
            );

            // One Random is passed both to the Location and to the LocationManager, so both draw
            // from the same sequence.
            var rand = new Random();
            simSettings.LocationManager = new LocationManager(new Location(rand), rand);
            simSettings.DownloadFileOptions = settings.DownloadFileOptions;

            // Built once and shared by every handler and device; Qos falls back to AtLeastOnce
            // when the configured text cannot be parsed.
            MQTTConfiguration mqttConfig = new MQTTConfiguration
            {
                Address = settings.MqttSettings.MqttServerAddress,
                Port = settings.MqttSettings.MqttPort,
                Username = settings.MqttSettings.MqttLogin,
                Password = settings.MqttSettings.MqttPassword,
                CaCertificatePath = settings.MqttSettings.MqttCaCert,
                CaCertPassword = settings.MqttSettings.MqttCaCertPassword,
                ClientCertificatePath = settings.MqttSettings.MqttCert,
                ClientCertPassword = settings.MqttSettings.MqttCertPassword,
                KeepAlive = settings.MqttSettings.KeepAlive,
                Qos = GetQOSFromConfiguration(settings.MqttSettings.Qos),
                PublishDelay = settings.PublishDelay
            };

            foreach (string deviceType in DeviceTypes)
            {
                switch (deviceType)
                {
                    case "MqttPrinterSimulator":
                        var numPrinters = settings.MqttPrinterConfig.NumberOfMqttPrinters;
                        var printers = new List<MqttDevice>();
                        // A zero or negative count skips this type entirely, including reading its
                        // saved state.
                        if (numPrinters <= 0)
                            break;

                        if (settings.UseExistingDeviceStateOnStart)
                        {
                            var savedPrinters = LoadSimulatorsFromDir<MqttDevice>(deviceType);
                            if (savedPrinters.Any() && numPrinters > 0)
                            {
                                // Example: 5 printers configured and 3 saved files give a limit of
                                // 3, and the loop below adds 2 new ones; with 8 saved files only 5
                                // are taken and the loop adds none.
                                var printerLimit = Math.Min(numPrinters, savedPrinters.Count());
                                printers.AddRange(savedPrinters.Take(printerLimit));
                            }
                        }

                        // Counts down from the shortfall; when restored devices already meet the
                        // count it starts at zero and creates nothing.
                        for (int i = numPrinters - printers.Count; i > 0; i--)
                        {
                            var printer = new MqttDevice();
                            printers.Add(printer);
                        }

                        // Restored and new printers are treated alike here. TenantId is copied as
                        // configured, so an empty setting stays empty, unlike the ZQ and ZD
                        // groups, which fall back to "zebra".
                        foreach (var printer in printers)
                        {
                            //assign printers to tenant if configured
                            printer.TenantId = settings.MqttSettings.TenantId;

                            // The handler receives the device's ClientPrinterRequestTopic as both
                            // its second and third topic arguments, its
                            // FirmwarePrinterResponseTopic as the fourth, the shared reconnect
                            // lock and the strict validation flag.
                            MQTTHandler handler = new MQTTHandler(printer,
                                mqttConfig,
                                printer.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                printer.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                printer.GetTopic(TopicEnum.FirmwarePrinterResponseTopic),
                                reconnectLock,
                                settings.MqttSettings.MqttStrictValidation);
                            // TenantId is assigned before this call for every device in the group.
                            printer.Initialize(mqttConfig, handler);

                            // Alerts are set up only when realistic alert mode is off, and only
                            // printers call InitializeAlerts; the other groups never do.
                            if (!settings.RealisticAlertConfig.RealisticAlertMode)
                            {
                                printer.InitializeAlerts(settings.SoftwarErrorAlertsEnabled, settings.SoftwarErrorAlertsPeriod);
                            }
                        }

                        sims.AddRange(printers);
                        break;

                    case "MqttZebraSimulatorZQ":
                        var numZQ = settings.MqttRpcConfig.NumberOfZQDevices;
                        var devicesZQ = new List<MqttRpcZQ>();
                        if (numZQ <= 0)
                            break;

                        if (settings.UseExistingDeviceStateOnStart)
                        {
                            var savedDevicesZQ = LoadSimulatorsFromDir<MqttRpcZQ>(deviceType);
                            if (savedDevicesZQ.Any() && numZQ > 0)
                            {
                                // Same limit as for printers: at most NumberOfZQDevices saved
                                // devices are kept, and the rest are created new below.
                                var deviceZQLimit = Math.Min(numZQ, savedDevicesZQ.Count());
                                devicesZQ.AddRange(savedDevicesZQ.Take(deviceZQLimit));
                            }
                        }

                        for (int i = numZQ - devicesZQ.Count; i > 0; i--)
                        {
                            var printer = new MqttRpcZQ();
                            devicesZQ.Add(printer);
                        }

                        // When no TenantId is configured, these devices get the tenant "zebra".
                        foreach (var MqttRpcZQ in devicesZQ)
                        {
                            //assign printers to tenant if configured
                            MqttRpcZQ.TenantId = string.IsNullOrEmpty(settings.MqttSettings.TenantId) ? "zebra" : settings.MqttSettings.TenantId;

                            MQTTHandler handler = new MQTTHandler(MqttRpcZQ,
                                mqttConfig,
                                MqttRpcZQ.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                MqttRpcZQ.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                MqttRpcZQ.GetTopic(TopicEnum.FirmwarePrinterResponseTopic),
                                reconnectLock,
                                settings.MqttSettings.MqttStrictValidation);
                            MqttRpcZQ.Initialize(mqttConfig, handler);
                        }

                        sims.AddRange(devicesZQ);
                        break;

                    case "MqttZebraSimulatorZD":
                        var numZD = settings.MqttRpcConfig.NumberOfZDDevices;
                        var devicesZD = new List<MqttRpcZD>();
                        if (numZD <= 0)
                            break;

                        if (settings.UseExistingDeviceStateOnStart)
                        {
                            var savedDevicesZD = LoadSimulatorsFromDir<MqttRpcZD>(deviceType);
                            if (savedDevicesZD.Any() && numZD > 0)
                            {
                                var deviceZDLimit = Math.Min(numZD, savedDevicesZD.Count());
                                devicesZD.AddRange(savedDevicesZD.Take(deviceZDLimit));
                            }
                        }

                        for (int i = numZD - devicesZD.Count; i > 0; i--)
                        {
                            var device = new MqttRpcZD();
                            devicesZD.Add(device);
                        }

                        // Same "zebra" tenant fallback and handler setup as the ZQ group.
                        foreach (var MqttRpcZD in devicesZD)
                        {
                            //assign printers to tenant if configured
                            MqttRpcZD.TenantId = string.IsNullOrEmpty(settings.MqttSettings.TenantId) ? "zebra" : settings.MqttSettings.TenantId;

                            MQTTHandler handler = new MQTTHandler(MqttRpcZD,
                                mqttConfig,
                                MqttRpcZD.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                MqttRpcZD.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                MqttRpcZD.GetTopic(TopicEnum.FirmwarePrinterResponseTopic),
                                reconnectLock,
                                settings.MqttSettings.MqttStrictValidation);
                            MqttRpcZD.Initialize(mqttConfig, handler);
                        }

                        sims.AddRange(devicesZD);
                        break;

                    case "MqttRFIDSimulator":
                        var numRfids = settings.MqttRfdConfig.NumberOfRfidDevices;
                        var rfids = new List<ZebraRFID>();
                        if (numRfids <= 0)
                            break;

                        if (settings.UseExistingDeviceStateOnStart)
                        {
                            var savedRFIDDevices = LoadSimulatorsFromDir<ZebraRFID>(deviceType);
                            if (savedRFIDDevices.Any() && numRfids > 0)
                            {
                                var printerLimit = Math.Min(numRfids, savedRFIDDevices.Count());
                                rfids.AddRange(savedRFIDDevices.Take(printerLimit));
                            }
                        }

                        for (int i = numRfids - rfids.Count; i > 0; i--)
                        {
                            var printer = new ZebraRFID();
                            rfids.Add(printer);
                        }

                        // RFID devices take TenantId unchanged, so an empty setting stays empty.
                        foreach (var rfidDevice in rfids)
                        {
                            //assign printers to tenant if configured
                            rfidDevice.TenantId = settings.MqttSettings.TenantId;

                            MQTTHandler handler = new MQTTHandler(rfidDevice,
                                mqttConfig,
                                rfidDevice.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                rfidDevice.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                rfidDevice.GetTopic(TopicEnum.FirmwarePrinterResponseTopic),
                                reconnectLock,
                                settings.MqttSettings.MqttStrictValidation);
                            rfidDevice.Initialize(mqttConfig, handler);
                        }

                        sims.AddRange(rfids);
                        break;
                    case "MqttRFIDV2Simulator":
                        var numRfidsV2 = settings.MqttRfdConfig.NumberOfRfidV2Devices;
                        var rfidsV2 = new List<ZebraRFIDV2>();
                        // Same restore-then-top-up steps as the other groups, written as a block
                        // guarded by a positive count instead of an early break.
                        if (numRfidsV2 > 0)
                        {
                            if (settings.UseExistingDeviceStateOnStart)
                            {
                                var savedRFIDV2Devices = LoadSimulatorsFromDir<ZebraRFIDV2>(deviceType);
                                if (savedRFIDV2Devices.Any() && numRfidsV2 > 0)
                                {
                                    var printerLimit = Math.Min(numRfidsV2, savedRFIDV2Devices.Count());
                                    rfidsV2.AddRange(savedRFIDV2Devices.Take(printerLimit));
                                }
                            }

                            for (int i = numRfidsV2 - rfidsV2.Count; i > 0; i--)
                            {
                                var printer = new ZebraRFIDV2();
                                rfidsV2.Add(printer);
                            }

                            foreach (var rfidDevice in rfidsV2)
                            {
                                //assign printers to tenant if configured
                                rfidDevice.TenantId = settings.MqttSettings.TenantId;

                                MQTTHandler handler = new MQTTHandler(rfidDevice,
                                    mqttConfig,
                                    rfidDevice.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                    rfidDevice.GetTopic(TopicEnum.ClientPrinterRequestTopic),
                                    rfidDevice.GetTopic(TopicEnum.FirmwarePrinterResponseTopic),
                                    reconnectLock,
                                    settings.MqttSettings.MqttStrictValidation);
                                rfidDevice.Initialize(mqttConfig, handler);
                            }

                            sims.AddRange(rfidsV2);
                        }
                        break;

                    default:
                        break;
                }
            }
            // Saves run one after another, after every group is built, so restored devices are
            // written back along with new ones.
            if (settings.StoreDevices)
            {
                foreach (ISimulator sim in sims)
                {
                    await sim.SaveAsync().ConfigureAwait(false);
                }
            }
            return sims;
        }

        /// <summary>
        /// Reads every file in the state directory named by name and deletes any file whose load
        /// returns null. The list order follows the ConcurrentBag, not the files, so which saved
        /// devices Take keeps in CreateSimulatorsAsync is not fixed.
        /// </summary>
        public List<T> LoadSimulatorsFromDir<T>(string name, bool useNewtonSoft = true) where T : ISimulator
        {
            var sims = new ConcurrentBag<T>();
            var simulatorDir = Path.Combine(Paths.GetSimulatorsStatePath(), name);

            try
            {
                var parallelOptions = GetParallelOptions();
                // Directory.GetFiles runs before the loop starts, so a missing directory raises
                // DirectoryNotFoundException directly and ends as a warning with an empty list. A
                // failure inside the loop body arrives wrapped in an AggregateException and goes
                // to the general catch, and whatever loaded before it is still returned.
                Parallel.ForEach(Directory.GetFiles(simulatorDir), parallelOptions, file =>
                {
                    var task = LoadSimulatorFromFileAsync<T>(Path.GetFileName(file), name, useNewtonSoft);
                    // Parallel.ForEach bodies are synchronous, so each worker blocks on its own
                    // asynchronous load.
                    task.Wait();

                    if (task.Result != null)
                    {
                        sims.Add(task.Result);
                    }
                    else
                    {
                        Logger.Debug($"deleting bad file {file}");
                        // The file is removed from disk at once, so it is not offered again on
                        // later starts.
                        File.Delete(file);
                    }
                });
            }
            catch (DirectoryNotFoundException)
            {
                Logger.Warning($"Simulator state directory not found: {simulatorDir}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }

            return sims.ToList();
        }

        /// <summary>
        /// Passes the file name as the device id, together with the type directory name, to
        /// SimulatorPersister.
        /// </summary>
        private async Task<T> LoadSimulatorFromFileAsync<T>(string deviceId, string name, bool useNewtonSoft) where T : ISimulator
        {
            var persister = new SimulatorPersister(deviceId, name);
            return await persister.LoadFromFileAsync<T>(useNewtonSoft).ConfigureAwait(false);
        }

        private ParallelOptions GetParallelOptions()
        {
            // Example: 8 processors with a multiplier of 2 allow 16 files to load at once.
            return new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount * parallelMultiplier
            };
        }

        private MQTTnet.Protocol.MqttQualityOfServiceLevel GetQOSFromConfiguration(string qos)
        {
            // Enum.TryParse accepts member names such as AtLeastOnce, or numeric strings; null,
            // empty or unrecognized text logs a warning and falls back to AtLeastOnce.
            if (!Enum.TryParse(qos, out MQTTnet.Protocol.MqttQualityOfServiceLevel qosOut))
            {
                Logger.Warning($"Could not parse QOS value: {qos} using default of QOS 1");
                return MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
            }

            return qosOut;
        }
    }

    /// <summary>
    /// Stores state at a path built from the simulators state path, then the type directory name,
    /// then the device id, and passes that path and a wrapped Serilog logger to ObjectPersister.
    /// </summary>
    public class SimulatorPersistor : ObjectPersister
    {
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public SimulatorPersistor(string deviceId, string name) : base(
            Path.Combine(Paths.GetSimulatorsStatePath(), name, deviceId), logger: Logger.Wrap())
        {
        }
    }
}

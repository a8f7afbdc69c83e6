/*
 * Builds the simulated devices for a run and connects them to shared infrastructure.
 * CreateSimulatorsAsync first fills the SimulatorSettingsHelper instance and builds one MQTT
 * configuration with decrypted secrets. For each device type it then restores saved devices from
 * the state directory up to the configured count, creates the rest new, and gives every device its
 * own handler; all handlers share one reconnect semaphore. CreateTcpSimulatorsAsync pairs TCP
 * devices with the MQTT printers it is given, hands out device ids and ports, writes each port and
 * the server address back into the paired printer, and builds one TCP server per device.
 * LoadSimulatorsFromDir sets its parallelism from the multiplier that CreateSimulatorsAsync
 * stores, so CreateSimulatorsAsync has to run first.
 */
using System.Collections.Concurrent;
using System.Net;
using MQTTnet.Protocol;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Mqtt.Printers;
using Dratavo.Connect.Simulators.MqttRpc.Zebra;
using Dratavo.Connect.Simulators.Tcp;
using Dratavo.Connect.Simulators.Zebra.RFID;
using Location = Dratavo.Connect.Simulators.Common.Location;

namespace Dratavo.Connect.Simulators.Mqtt.Services;

// Factory that creates simulator instances.
public class SimulatorFactory(IConfigEncryptionUtility encryptionUtility)
{
    /// <summary>
    /// Logger tagged with the declaring type as its source context; CreateTcpSimulatorsAsync logs
    /// through the static Log instead.
    /// </summary>
    private static readonly Serilog.ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Set from settings at the start of CreateSimulatorsAsync and read by GetParallelOptions;
    /// until then it holds 0.
    /// </summary>
    private int parallelMultiplier;
    /// <summary>
    /// Copies the primary-constructor parameter into a field; CreateSimulatorsAsync uses it to
    /// decrypt the three secured MQTT settings.
    /// </summary>
    private IConfigEncryptionUtility encryptionUtility = encryptionUtility;

    /// <summary>
    /// The order of these names sets the order of device groups in the list CreateSimulatorsAsync
    /// returns: printers, ZD, ZQ, RFID, then RFID V2. The order of the case labels below does not
    /// matter. Each name is also the state subdirectory that the type's saved devices are loaded
    /// from.
    /// </summary>
    private readonly List<string> MqttDeviceTypes =
    [
        "MqttPrinterSimulator",
        "MqttZebraSimulatorZD",
        "MqttZebraSimulatorZQ",
        "MqttRFIDSimulator",
        "MqttRFIDV2Simulator"
    ];

    /// <summary>
    /// Returns every MQTT simulator built here. The handlers created in this method all receive the
    /// same reconnectLock and the same MQTTConfiguration instance.
    /// </summary>
    public async Task<List<ISimulator>> CreateSimulatorsAsync(AppSettings settings, SemaphoreSlim reconnectLock)
    {
        var sims = new List<ISimulator>();
        // Must be stored before any LoadSimulatorsFromDir call below, because GetParallelOptions
        // multiplies ProcessorCount by it.
        parallelMultiplier = settings.ParallelMultiplier;

        // The managers are assigned on the instance returned by GetInstance, so calling this
        // method again replaces the ones held there.
        var simulationHelper = SimulatorSettingsHelper.GetInstance();
        var networkSettings = settings.NetworkSettings;
        simulationHelper.NetworkManager = new NetworkManager(
            networkSettings.IpAddressRangeStart,
            networkSettings.FqdnPrefix,
            networkSettings.FqdnSuffix,
            networkSettings.FqdnRangeMin,
            networkSettings.FqdnRangeMax,
            networkSettings.Port);

        // One Random instance feeds both the Location and the LocationManager.
        var random = new Random();
        simulationHelper.LocationManager = new LocationManager(new Location(random), random);
        simulationHelper.DownloadFileOptions = settings.DownloadFileOptions;

        // Built once and shared by all devices. The three secured values pass through
        // DecryptConfigValue, and GetQOSFromConfiguration parses QoS from its string.
        var mqttConfiguration = new MQTTConfiguration
        {
            // Address is the host name of the MQTT broker to connect to.
            Address = settings.MqttSettings.MqttServerAddress,
            // Port is tcp port of the MQTT broker to connect to.
            Port = settings.MqttSettings.MqttPort,
            // Username is the the username used for authentication with the MQTT broker.
            Username = settings.MqttSettings.MqttLogin,
            // Password is the password used for authentication with the MQTT broker.
            Password = encryptionUtility.DecryptConfigValue(settings.MqttSettings.MqttPasswordSecured),
            // CaCertificatePath is a path to CA file.
            CaCertificatePath = settings.MqttSettings.MqttCaCert,
            // CaCertPassword is a password for certificate.
            CaCertPassword = encryptionUtility.DecryptConfigValue(settings.MqttSettings.MqttCaCertPasswordSecured),
            // ClientCertificatePath is a path to a client certificate file.
            ClientCertificatePath = settings.MqttSettings.MqttCert,
            // ClientCertPassword is a password for a certificate.
            ClientCertPassword = encryptionUtility.DecryptConfigValue(settings.MqttSettings.MqttCertPasswordSecured),
            // KeepAlive is a keep-alive period in seconds.
            KeepAlive = settings.MqttSettings.KeepAlive,
            // Qos is Quality of Service.
            Qos = GetQOSFromConfiguration(settings.MqttSettings.Qos),
            PublishDelay = settings.PublishDelay
        };

        List<MqttDevice> mqttDevices = new List<MqttDevice>();

        // In each case, a count of zero or less skips that type. There, continue moves on to the
        // next name in the foreach; the RFID V2 case uses break, which has the same effect because
        // nothing follows the switch.
        foreach (var device in MqttDeviceTypes)
        {
            #region Printer Devices
            switch (device)
            {

                case "MqttPrinterSimulator":
                    var numberOfMqttPrinters = settings.MqttPrinterConfig.NumberOfMqttPrinters;
                    mqttDevices = new List<MqttDevice>();

                    if (numberOfMqttPrinters <= 0) continue;

                    // Example: 5 printers configured and 3 saved files give 3 restored devices
                    // plus 2 new ones; 8 saved files give 5 restored and none new. The loader
                    // fills a concurrent bag in parallel, so when there are more saved devices
                    // than needed, which ones are kept is not fixed.
                    if (settings.UseExistingDeviceStateOnStart)
                    {
                        var simsFromDir = LoadSimulatorsFromDir<Printers.MqttDevice>(device, useNewtonSoft: true);
                        if (simsFromDir.Any() && numberOfMqttPrinters > 0)
                        {
                            // Caps the number taken at the configured count, so a larger state
                            // directory never produces more devices than requested.
                            var take = Math.Min(numberOfMqttPrinters, simsFromDir.Count());
                            mqttDevices.AddRange(simsFromDir.Take(take));
                        }
                    }

                    // Create what is left
                    for (int remaining = numberOfMqttPrinters - mqttDevices.Count; remaining > 0; remaining--)
                    {
                        mqttDevices.Add(new Printers.MqttDevice());
                    }

                    foreach (var mqttDevice in mqttDevices)
                    {
                        mqttDevice.TenantId = settings.MqttSettings.TenantId;
                        // The Connected topic is passed twice, followed by the Request topic. Each
                        // device gets its own handler.
                        var mqttHandler = new MQTTHandler(mqttDevice, mqttConfiguration,
                            mqttDevice.GetTopic(TopicEnum.Connected),
                            mqttDevice.GetTopic(TopicEnum.Connected),
                            mqttDevice.GetTopic(TopicEnum.Request),
                            reconnectLock, settings.MqttSettings.MqttStrictValidation);

                        mqttDevice.Initialize(mqttConfiguration, mqttHandler);
                        // Periodic alert setup is skipped in realistic alert mode. Printers use
                        // the software error alert settings, ZQ and ZD devices below use the RPC
                        // event alert settings, and RFID devices get no alert setup here.
                        if (!settings.RealisticAlertConfig.RealisticAlertMode)
                        {
                            mqttDevice.InitializeAlerts(settings.SoftwareErrorAlertsEnabled, settings.SoftwareErrorAlertsPeriod);
                        }
                    }

                    // Added after initialization, so the returned list only holds devices that
                    // already have their handler.
                    sims.AddRange(mqttDevices);
                    break;
                #endregion

                #region Zebra Printer ZQ Devices
                case "MqttZebraSimulatorZQ":
                    numberOfMqttPrinters = settings.MqttRpcConfig.NumberOfZQDevices;
                    var simulators = new List<MqttRpcZQ>();

                    if (numberOfMqttPrinters <= 0) continue;

                    if (settings.UseExistingDeviceStateOnStart)
                    {
                        var simsFromDir = LoadSimulatorsFromDir<MqttRpcZQ>(device, useNewtonSoft: true);
                        if (simsFromDir.Any() && numberOfMqttPrinters > 0)
                        {
                            var take = Math.Min(numberOfMqttPrinters, simsFromDir.Count());
                            simulators.AddRange(simsFromDir.Take(take));
                        }
                    }

                    // Create what is left
                    for (int remaining = numberOfMqttPrinters - simulators.Count; remaining > 0; remaining--)
                    {
                        simulators.Add(new MqttRpcZQ());
                    }

                    foreach (var sim in simulators)
                    {
                        // Zebra RPC devices fall back to tenant "zebra" when the configured tenant
                        // is null or empty; printers and RFID devices take the configured value as
                        // it is.
                        sim.TenantId = string.IsNullOrEmpty(settings.MqttSettings.TenantId) ? "zebra" : settings.MqttSettings.TenantId;
                        var mqttHandler = new MQTTHandler(sim, mqttConfiguration,
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Request),
                            reconnectLock, settings.MqttSettings.MqttStrictValidation);

                        sim.Initialize(mqttConfiguration, mqttHandler);
                        if (!settings.RealisticAlertConfig.RealisticAlertMode)
                        {
                            sim.InitializeAlerts(settings.RpcEventAlertsEnabled, settings.RpcEventAlertsPeriodSec);
                        }
                    }

                    sims.AddRange(simulators);
                    break;
                #endregion Zebra Printer ZQ Device
                #region Zebra Printer ZD Device
                case "MqttZebraSimulatorZD":
                    numberOfMqttPrinters = settings.MqttRpcConfig.NumberOfZDDevices;
                    var simulatorsZD = new List<MqttRpcZD>();

                    if (numberOfMqttPrinters <= 0) continue;

                    if (settings.UseExistingDeviceStateOnStart)
                    {
                        var simsFromDir = LoadSimulatorsFromDir<MqttRpcZD>(device, useNewtonSoft: true);
                        if (simsFromDir.Any() && numberOfMqttPrinters > 0)
                        {
                            var take = Math.Min(numberOfMqttPrinters, simsFromDir.Count());
                            simulatorsZD.AddRange(simsFromDir.Take(take));
                        }
                    }

                    // Create what is left
                    for (int remaining = numberOfMqttPrinters - simulatorsZD.Count; remaining > 0; remaining--)
                    {
                        simulatorsZD.Add(new MqttRpcZD());
                    }

                    foreach (var sim in simulatorsZD)
                    {
                        sim.TenantId = string.IsNullOrEmpty(settings.MqttSettings.TenantId) ? "zebra" : settings.MqttSettings.TenantId;
                        var mqttHandler = new MQTTHandler(sim, mqttConfiguration,
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Request),
                            reconnectLock, settings.MqttSettings.MqttStrictValidation);
                        sim.Initialize(mqttConfiguration, mqttHandler);
                        if (!settings.RealisticAlertConfig.RealisticAlertMode)
                        {
                            sim.InitializeAlerts(settings.RpcEventAlertsEnabled, settings.RpcEventAlertsPeriodSec);
                        }
                    }

                    sims.AddRange(simulatorsZD);
                    break;

                #endregion Zebra Printer ZD Device

                #region MqttRfid device
                case "MqttRFIDSimulator":
                    numberOfMqttPrinters = settings.MqttRfdConfig.NumberOfRfidDevices;
                    var rfidDevices =  new List<ZebraRFID>();

                    if (numberOfMqttPrinters <= 0) continue;

                    if (settings.UseExistingDeviceStateOnStart)
                    {
                        var simsFromDir = LoadSimulatorsFromDir<ZebraRFID>(device, useNewtonSoft: true);
                        if (simsFromDir.Any() && numberOfMqttPrinters > 0)
                        {
                            var take = Math.Min(numberOfMqttPrinters, simsFromDir.Count());
                            rfidDevices.AddRange(simsFromDir.Take(take));
                        }
                    }

                    // Create what is left
                    for (int remaining = numberOfMqttPrinters - rfidDevices.Count; remaining > 0; remaining--)
                    {
                        rfidDevices.Add(new ZebraRFID());
                    }

                    foreach (var sim in rfidDevices)
                    {
                        sim.TenantId = settings.MqttSettings.TenantId;
                        var mqttHandler = new MQTTHandler(sim, mqttConfiguration,
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Request),
                            reconnectLock, settings.MqttSettings.MqttStrictValidation);

                        sim.Initialize(mqttConfiguration, mqttHandler);
                    }

                    sims.AddRange(rfidDevices);
                    break;
                #endregion

                #region MqttRfidV2 device
                case "MqttRFIDV2Simulator":
                    numberOfMqttPrinters = settings.MqttRfdConfig.NumberOfRfidV2Devices;
                    var rfidDevicesV2 = new List<ZebraRFIDV2>();
                    // A count of zero or less leaves the switch here, and the loop moves on.
                    if (numberOfMqttPrinters <= 0) break;

                    if (settings.UseExistingDeviceStateOnStart)
                    {
                        var simsFromDir = LoadSimulatorsFromDir<ZebraRFIDV2>(device, useNewtonSoft: true);
                        if (simsFromDir.Any() && numberOfMqttPrinters > 0)
                        {
                            var take = Math.Min(numberOfMqttPrinters, simsFromDir.Count());
                            rfidDevicesV2.AddRange(simsFromDir.Take(take));
                        }
                    }

                    // Create what is left
                    for (int remaining = numberOfMqttPrinters - rfidDevicesV2.Count; remaining > 0; remaining--)
                    {
                        rfidDevicesV2.Add(new ZebraRFIDV2());
                    }

                    foreach (var sim in rfidDevicesV2)
                    {
                        sim.TenantId = settings.MqttSettings.TenantId;
                        var mqttHandler = new MQTTHandler(sim, mqttConfiguration,
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Connected),
                            sim.GetTopic(TopicEnum.Request),
                            reconnectLock, settings.MqttSettings.MqttStrictValidation);

                        sim.Initialize(mqttConfiguration, mqttHandler);
                    }

                    sims.AddRange(rfidDevicesV2);
                    break;
                    #endregion
            }
        }

        // Saves run one after another. If a SaveAsync throws, the method ends with that exception
        // and returns no list.
        if (settings.StoreDevices)
        {
            foreach (var simulator in sims)
            {
                await simulator.SaveAsync().ConfigureAwait(false);
            }
        }

        return sims;
    }
    /// <summary>
    /// Pairs TCP devices one-to-one with MQTT printer simulators. The printers' GetIId values
    /// become dictionary keys, so they must be distinct.
    /// </summary>
    public async Task<List<TcpDevice>> CreateTcpSimulatorsAsync(
            AppSettings settings,
            List<MqttDevice> mqttPrinterSims,
            TcpDevicesTeleHub teleHub,
            TcpSimulatorMetricsState metricsState)
    {
        Log.Debug("Creating TCP devices based on MQTT Printers");
        var tcpConfig = settings.TcpConfig;
        // Caps the total at the printer count, and each kind at half of that cap, rounded down.
        // Example: a total of 10, 7 printers, and 5 plain plus 5 TLS configured give a cap of 7,
        // then 3 plain and 3 TLS, so 6 devices in all.
        var maxTcpDevices = Math.Min(tcpConfig.TotalNumberOfTcpDevices, mqttPrinterSims.Count);
        var plainNumber = Math.Min(tcpConfig.NumberOfPlainTcpDevices, maxTcpDevices / 2);
        var tlsNumber = Math.Min(tcpConfig.NumberOfTlsTcpDevices, maxTcpDevices / 2);

        // The warning comes before the zero check, so with no printers both messages are logged.
        if (maxTcpDevices < tcpConfig.TotalNumberOfTcpDevices)
        {
            Log.Warning($"Could not create requested number of TCP devices, as number of MQTT Printer devices is not big enough");
        }

        if (maxTcpDevices <= 0)
        {
            Log.Debug($"0 TCP devices created");
            return [];
        }

        var tcpSims = new List<TcpDevice>();

        if (settings.UseExistingDeviceStateOnStart)
        {
            var simsFromDir = LoadSimulatorsFromDir<TcpDevice>(name: "TcpSimulator", useNewtonSoft: true);
            // The code treats group 0 as the plain devices and group 1 as the TLS devices.
            var tcpSimGroups = simsFromDir.SplitByPredicates(x => !x.IsTls, x => x.IsTls);
            // Keeps the saved devices with the lowest ports. Example: with 3 plain devices wanted
            // and 1 saved, it keeps that one and creates 2 new; with 5 saved, it keeps the 3 with
            // the lowest ports and creates none.
            var plainTcpSims = tcpSimGroups[0].OrderBy(x => x.Port).Take(plainNumber);
            tcpSims.AddRange(plainTcpSims);
            var toCreatePlainSims = Math.Max(0, plainNumber - tcpSimGroups[0].Count);
            var createdPlainSims = Enumerable.Range(0, toCreatePlainSims).Select(_ => new TcpDevice { IsTls = false });
            tcpSims.AddRange(createdPlainSims);

            var tlsTcpSims = tcpSimGroups[1].OrderBy(x => x.Port).Take(tlsNumber);
            tcpSims.AddRange(tlsTcpSims);
            var toCreateTlsSims = Math.Max(0, tlsNumber - tcpSimGroups[1].Count);
            var createdTlsSims = Enumerable.Range(0, toCreateTlsSims).Select(_ => new TcpDevice { IsTls = true });
            tcpSims.AddRange(createdTlsSims);
        }
        else
        {
            var createdPlainSims = Enumerable.Range(0, plainNumber).Select(_ => new TcpDevice { IsTls = false });
            tcpSims.AddRange(createdPlainSims);
            var createdTlsSims = Enumerable.Range(0, tlsNumber).Select(_ => new TcpDevice { IsTls = true });
            tcpSims.AddRange(createdTlsSims);
        }

        // assign deviceId to match mqtt sim deviceId
        var mqttDeviceDict = mqttPrinterSims.ToDictionary(x => x.GetIId());
        var existingTcpDevicesDeviceIds = tcpSims.Select(x => x.deviceId).Where(x => !string.IsNullOrEmpty(x)).ToHashSet();

        // Printer ids still free to pair, after removing the ids that restored TCP devices already
        // hold.
        var availableMqttPrinterSims = mqttDeviceDict.Keys.Except(existingTcpDevicesDeviceIds).ToHashSet();

        // Holds the ports of restored devices of both kinds, so new plain and new TLS devices
        // avoid every port a restored device already uses. The range sizes come from the
        // configured counts, not from the capped plainNumber and tlsNumber.
        var existingPlainTcpPorts = tcpSims.Select(x => x.Port).Where(x => x > 0).ToHashSet();
        var availablePlainTcpPorts = RangeHelper.FindAllAvailableInRange(tcpConfig.PortMinPlainTcpDevices,
                                                                        tcpConfig.NumberOfPlainTcpDevices,
                                                                        existingPlainTcpPorts);

        var existingTlsTcpPorts = existingPlainTcpPorts;// Tls and Plain cannot have same port;
        var availableTlsTcpPorts = RangeHelper.FindAllAvailableInRange(tcpConfig.PortMinTlsTcpDevices,
                                                                        tcpConfig.NumberOfTlsTcpDevices,
                                                                        existingTlsTcpPorts);

        // A configured timeout of zero or less becomes TimeSpan.Zero.
        var idleTimeout = tcpConfig.IdleConnectionTimeoutSeconds > 0
            ? TimeSpan.FromSeconds(tcpConfig.IdleConnectionTimeoutSeconds)
            : TimeSpan.Zero;


        for (int i = 0; i < tcpSims.Count; i++)
        {
            var sim = tcpSims[i];

            // A device with no id, or with an id that no longer matches a printer, takes the next
            // free printer id. That id is removed from the set so it is not handed out again.
            // HashSet order is unspecified, so which printer is picked is not fixed.
            if (string.IsNullOrEmpty(sim.deviceId))
            {
                var nextId = availableMqttPrinterSims.First();
                sim.deviceId = nextId;
                availableMqttPrinterSims.Remove(nextId);
            }
            else
            {
                if (!mqttDeviceDict.ContainsKey(sim.deviceId))
                {
                    var nextId = availableMqttPrinterSims.First();
                    sim.deviceId = nextId;
                    availableMqttPrinterSims.Remove(nextId);
                }

            }

            // Only devices without a port draw one, from the set for their kind. If that set is
            // empty, FirstOrDefault yields the default 0, and that is what gets assigned.
            if (sim.Port == 0)
            {
                var availableSet = sim.IsTls ? availableTlsTcpPorts : availablePlainTcpPorts;
                var assigned = availableSet.FirstOrDefault();
                sim.Port = assigned;
                availableSet.Remove(assigned);
            }

            // Writes the device's port into the paired printer's network settings, plus either an
            // IP address or a host name taken from HttpServerAddress. This changes the printer
            // objects the caller passed in.
            if (mqttDeviceDict.TryGetValue(sim.deviceId, out var mqttSim))
            {
                var network = mqttSim.PrinterState.Settings.Network;
                network.Port = sim.Port;
                if (LooksLikeIp(settings.HttpServerAddress))
                {
                    network.IP_Address = settings.HttpServerAddress;
                }
                else
                {
                    network.Fqdn = GetHostName(settings.HttpServerAddress);
                }
            }
        }

        //init TCP servers with devices
        foreach (var sim in tcpSims)
        {
            // Each server listens on all IPv4 interfaces at the device's port. The device's IsTls
            // flag and the shared server certificate go to the factory.
            var dto = new CreateTcpServerDto(IPAddress.Any, sim.Port, idleTimeout, teleHub, metricsState);
            sim.TcpServer = TcpServerFactory.Create(
                sim.IsTls,
                settings.ServerCertificateObject,
                dto);
        }

        Log.Debug("Created TCP Devices count = {Count}", tcpSims.Count);
        // Each TCP device is written under the TcpSimulator state directory, keyed by its device
        // id, so the next start with UseExistingDeviceStateOnStart can load it.
        if (settings.StoreDevices)
        {
            foreach (var sim in tcpSims)
            {
                var persister = new SimulatorPersister(sim.deviceId, "TcpSimulator");
                await persister.SaveToFileAsync(sim, useNewtonSoft: false);
            }
        }

        return tcpSims;
    }

    static private bool LooksLikeIp(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return false;

        return s.Trim().All(ch => (ch >= '0' && ch <= '9') || ch == '.');
    }

    /// <summary>
    /// Parses the Host name in <paramref name="urlString"/> as a valid URL and returns it without paths,
    /// Returns the original input if invalid
    /// </summary>
    /// <param name="urlString">Incoming address string</param>
    /// <returns>Just the Host name without any paths, or the original input if not a valid URL</returns>
    static private string GetHostName(string urlString)
    {
        if (Uri.TryCreate(urlString, UriKind.Absolute, out var uri))
            return uri.Host;
        Log.Warning($"Invalid URL, Could not retrieve Host name");
        return urlString;
    }


    /// <summary>
    /// Reads every file in the named subdirectory of the simulator state path and passes each file
    /// name as the device id. Returns the devices that loaded, in no fixed order. A missing
    /// directory, or any other exception, is logged, and whatever was collected before it is still
    /// returned.
    /// </summary>
    public List<T> LoadSimulatorsFromDir<T>(string name, bool useNewtonSoft = true)
    {
        var sims = new ConcurrentBag<T>();
        var dir = Path.Combine(Dratavo.Connect.Common.LocalSettings.Paths.GetSimulatorsStatePath(), name);
        try
        {
            var options = GetParallelOptions();
            // Each worker blocks on its own async load. An exception thrown inside the body
            // reaches the general catch below, wrapped in an AggregateException.
            Parallel.ForEach(Directory.GetFiles(dir), options, file =>
            {
                var task = LoadSimulatorFromFileAsync<T>(Path.GetFileName(file), name, useNewtonSoft);
                task.Wait();
                // When the load returns null, the file is deleted, so later starts do not read it
                // again.
                if (task.Result is not null)
                {
                    sims.Add(task.Result);
                }
                else
                {
                    Logger.Debug($"deleting bad file {file}");
                    File.Delete(file);
                }
            });
        }
        catch (DirectoryNotFoundException)
        {
            Logger.Warning($"Simulator state directory not found: {dir}");
        }
        catch (Exception e)
        {
            Logger.Error(e.ToString());
        }

        return sims.ToList();
    }

    /// <summary>
    /// Thin async wrapper, so the parallel loop can wait on one task per file.
    /// </summary>
    private async Task<T?> LoadSimulatorFromFileAsync<T>(string deviceId, string name, bool useNewtonSoft)
    {
        var simulatorPersister = new SimulatorPersister(deviceId, name);
        return await simulatorPersister.LoadFromFileAsync<T>(useNewtonSoft).ConfigureAwait(false);
    }

    /// <summary>
    /// ParallelOptions rejects zero or any value below -1. parallelMultiplier therefore needs a
    /// positive value, set through CreateSimulatorsAsync, before loading. Otherwise the throw
    /// happens inside LoadSimulatorsFromDir's try block, and that method returns an empty list.
    /// </summary>
    private ParallelOptions GetParallelOptions()
    {
        return new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount * parallelMultiplier };
    }

    /// <summary>
    /// Enum.TryParse here is case-sensitive and accepts enum names such as "AtLeastOnce" or numeric
    /// strings. Anything else, including null, falls back to QoS 1 with a warning.
    /// </summary>
    private MqttQualityOfServiceLevel GetQOSFromConfiguration(string qos)
    {
        if (Enum.TryParse(qos, out MqttQualityOfServiceLevel result))
        {
            return result;
        }
        Logger.Warning($"Could not parse QOS value: {qos} using default of QOS 1");

        return MqttQualityOfServiceLevel.AtLeastOnce;
    }
}

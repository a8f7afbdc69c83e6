/*
 * Simulates an MQTT-connected label printer. It answers request messages with response messages,
 * publishes alerts and observation notifications, and changes its own battery, label counter and
 * location on timers. Callers must run Initialize first, which attaches the MQTTHandler,
 * configuration and settings helper and builds the state and device token. They must also run
 * InitializeAlerts, which creates the timers, before connecting or handling requests.
 * HandleRequestMessage decodes each request, applies the simulated timeout or error options,
 * dispatches on the message Id, and sends one reply to the sender's response topic carrying the
 * request's transaction id. Alerts, notifications and connection messages draw ids from one locked
 * counter, and every topic can be prefixed with TenantId.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.Mqtt.Printers.Helpers;
using Dratavo.IoT.Simulators.Mqtt.Printers.Model;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
#pragma warning restore IDE0005

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class MqttDevice : IMqttSimulator
    {
        /// <summary>
        /// Name of class
        /// </summary>
        [JsonIgnore]
        public const string NAME = "MqttPrinterSimulator";

        // number of cycle
        protected const int MaxCycles = 4;
        /// <summary>
        /// Observation ids serve both as keys into Observers and as the Id of the published
        /// notification messages, so a client observing battery charge receives messages with this
        /// Id.
        /// </summary>
        private const string BatteryCharge = "SimBatteryChargeNotification";
        private const string LocationNotif = "SimLocationNotification";
        /// <summary>
        /// Ids of the connection-state messages built by GetConnectionStateMessage: Disconnected
        /// for the last-will form, Connected otherwise.
        /// </summary>
        private const string ConnectedMessageId = "Connected";
        private const string DisconnectedMessageId = "Disconnected";

        /// <summary>
        /// Base topic for each kind of message. GetTopic, BuildAndSendResponse and
        /// SendObservationMessageAsync append the requester and/or DeviceId and an optional
        /// TenantId prefix. ClientStatus, ClientAlert and ClientRequest take only the DeviceId
        /// suffix.
        /// </summary>
        private readonly Dictionary<TopicEnum, string> Topics = new() {
            {TopicEnum.ClientStatus, @"SOTICONNECT/clients/status/json" },
            {TopicEnum.ClientRequest, @"SOTICONNECT/clients/request/json" },
            {TopicEnum.ClientResponse, @"SOTICONNECT/clients/response/json" },
            {TopicEnum.ClientAlert, @"SOTICONNECT/clients/alerts/json" },
            {TopicEnum.ClientNotify, @"SOTICONNECT/clients/notify/json" },
        };

        /// <summary>
        /// When this is empty or whitespace, no tenant prefix is added to topics; any other value
        /// is put in front with a slash.
        /// </summary>
        public string TenantId = "";

        /// <summary>
        /// Counter behind GetTransactionId. It is read and advanced only under LockingObject, and
        /// wraps back to 0 once it passes 0xffffff.
        /// </summary>
        private uint transactionBase;
        private readonly object LockingObject = new();
        private MQTTHandler Handler;
        private MQTTConfiguration Configuration;
        /// <summary>
        /// Maps an observation id (BatteryCharge or LocationNotif) to the client ids that asked for
        /// it. The Observe and CancelObserve requests fill and empty it, and
        /// SendObservationMessageAsync reads it on each cycle tick.
        /// </summary>
        private ConcurrentDictionary<string, List<string>> Observers = new();
        private System.Timers.Timer cycleTimer;
        /// <summary>
        /// Counts CycleUpdate calls since the last StartNewCycle; CycleTimerElapsed compares it
        /// with MaxCycles.
        /// </summary>
        private int cycleCounter;
        private System.Timers.Timer alertsTimer;
        private System.Timers.Timer installTimer;
        /// <summary>
        /// JSON form of DeviceId and DeviceType, built by Initialize and sent as the Resource of
        /// the Connected message.
        /// </summary>
        private JsonNode deviceToken;
        private readonly string DeviceType = "DRATAVO@@MQTT-Mobile-Label-Printer@@1";
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in both constructors with the device id known at that point, together with NAME.
        /// </summary>
        private SimulatorPersister persister;

        /// <summary>
        /// The whole simulated printer state. Initialize replaces it with fresh defaults, after
        /// which the request handlers and timer callbacks change it in place.
        /// </summary>
        public PrinterState PrinterState { get; set; }

        private SimulatorSettingsHelper SettingsHelper { get; set; }

        [JsonPropertyName("DeviceId")]
        [Dratavo.IoT.Simulators.Common.JsonExtensions.DisallowNull("DeviceId")]
        [JsonRequired]
        public string DeviceId { get; set; }

        [JsonPropertyName("FirmwareVersion")]
        [Dratavo.IoT.Simulators.Common.JsonExtensions.DisallowNull("FirmwareVersion")]
        public string FirmwareVersion { get; set; } = "1.0";

        public MqttDevice() {
            // A fresh GUID is used as the id, so every parameterless instance gets its own; the
            // empty PrinterState created here is rebuilt by Initialize.
            DeviceId = Guid.NewGuid().ToString();
            PrinterState = new PrinterState();
            persister = new SimulatorPersister(DeviceId, NAME);
        }
        /// <summary>
        /// Ctor with device id
        /// </summary>
        /// <param name="deviceId"></param>
        [JsonConstructor]
        public MqttDevice(string deviceId) {
            // PrinterState is not created here, so it stays unset until the serializer assigns it
            // or Initialize builds it.
            DeviceId = deviceId;
            persister = new SimulatorPersister(deviceId, NAME);
        }

        #region ISimulator
        /// <summary>
        /// Gets device id
        /// </summary>
        /// <returns>id</returns>
        public string GetIId() => DeviceId;

        /// <summary>
        /// Connect device to service
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Connect() => Handler.Start();

        /// <summary>
        /// Gets connection status
        /// </summary>
        /// <returns></returns>
        public bool IsConnected() => Handler.IsConnected();

        /// <summary>
        /// check if device is disconnecting
        /// </summary>
        /// <returns></returns>
        public bool IsDisconnecting() => Handler.IsDisconnecting();

        /// <summary>
        /// Disconnect device from service
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Disconnect() {
            // Any exception from the handler is caught, logged with the device id, and reported as
            // false.
            try {
                await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception) {
                Logger.Error("Failed to connect mqtt client for device : {S}", DeviceId);
                return false;
            }
        }
        /// <summary>
        /// Save the current settings
        /// </summary>
        /// <returns></returns>
        public async Task SaveAsync() {
            await persister.SaveToFileAsync(this).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends an alert for Low battery
        /// </summary>
        public void SendAlert() {
            // ProcessAlert is not awaited, so this returns before the alert is published and does
            // not observe a publish failure.
            var alert = AlertBuilder("LowBattery", "Low battery", "Warning");
            ProcessAlert(alert);
        }

        /// <summary>
        /// Needs Initialize to have run, since CreateDeviceState creates Settings and Network.
        /// </summary>
        public string GetIpAddress() => PrinterState.Settings.Network.IP_Address;

        /// <summary>
        /// Start simulator
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StartAsync() {
            // Start runs before ConnectAsync and its result is ignored; only the connect result is
            // returned.
            Handler.Start();
            return await Handler.ConnectAsync().ConfigureAwait(false);
        }
        #endregion

        #region Creators and initializers
        /// <summary>
        /// Order matters: Handler, Configuration and SettingsHelper must be set before
        /// CreateDeviceState, which reads Configuration.Address and Port and the network and
        /// location managers from SettingsHelper. Any existing PrinterState is replaced.
        /// </summary>
        public void Initialize(MQTTConfiguration configuration, MQTTHandler handler) {
            Handler = handler;
            Configuration = configuration;
            SettingsHelper = SimulatorSettingsHelper.GetInstance();
            CreateDeviceToken();
            CreateDeviceState();
        }

        public async Task ProcessAlert(Alert alert) {
            // Because of this cast, only ConnectAlert instances can be sent; any other Alert type
            // throws InvalidCastException.
            var connectAlert = (ConnectAlert)alert;
            Logger.Information("Publish alert message {ConnectAlertId}", connectAlert.Id);
            // Every alert gets a new transaction id and is published under the fixed Id SimAlert,
            // with the alert serialized as the Resource.
            var msg = new ConnectMessage {
                Id = "SimAlert",
                From = DeviceId,
                Resource = JsonSerializer.SerializeToNode(connectAlert),
                TransactionId = GetTransactionId(),
            };

            // Alerts go to the device's own alert topic, with no requester segment.
            var topic = GetTopic(TopicEnum.ClientAlert);
            await Handler.PublishMessageAsync(msg, topic).ConfigureAwait(false);
        }

        /// <summary>
        /// Requires InitializeAlerts to have run, since that method creates both timers.
        /// </summary>
        public void Close() {
            alertsTimer.Dispose();
            cycleTimer.Dispose();
        }

        /// <summary>
        /// Example: with TenantId "t1", DeviceId "dev1" and topicParameter "app1", ClientResponse
        /// gives t1/&lt;response base&gt;/app1/dev1 and ClientAlert gives t1/&lt;alert
        /// base&gt;/dev1. topicParameter is ignored for the three kinds that have no middle
        /// segment, and an enum value not listed returns null.
        /// </summary>
        public string GetTopic(TopicEnum topic, string topicParameter = "") {
            switch (topic) {
                case TopicEnum.ClientStatus:
                    return GetTopicWithTenantIdCheck($@"{Topics[topic]}/{DeviceId}");
                case TopicEnum.ClientResponse:
                    return GetTopicWithTenantIdCheck($@"{Topics[topic]}/{topicParameter}/{DeviceId}");
                case TopicEnum.ClientAlert:
                    return GetTopicWithTenantIdCheck($@"{Topics[topic]}/{DeviceId}");
                case TopicEnum.ClientNotify:
                    return GetTopicWithTenantIdCheck($@"{Topics[topic]}/{topicParameter}/{DeviceId}");
                case TopicEnum.ClientRequest:
                    return GetTopicWithTenantIdCheck($@"{Topics[TopicEnum.ClientRequest]}/{DeviceId}");
                default:
                    return null;
            }
        }

        /// <summary>
        /// IsNullOrWhiteSpace means a tenant made only of spaces counts as no tenant.
        /// </summary>
        private string GetTopicWithTenantIdCheck(string topic) {
            if (!string.IsNullOrWhiteSpace(TenantId)) {
                return TenantId + '/' + topic;
            }

            return topic;
        }
        #endregion

        #region Process Data and Message
        /// <summary>
        /// Processes incoming messages
        /// </summary>
        /// <param name="payload"></param>
        public async Task HandleRequestMessage(byte[] payload) {
            Logger.Information("Start processing request message.");
            try {
                // The payload is read as UTF-8 JSON. A payload that fails here lands in the catch
                // below, which sends a SoftwareFault alert instead of a response.
                string msgString = System.Text.Encoding.UTF8.GetString(payload);
                Logger.Debug("Processing message {MsgTxt}.", msgString);
                var msg = (ConnectMessage) JsonSerializer.Deserialize(msgString, typeof(ConnectMessage));

                // Default response; every branch of the switch below replaces it.
                Message response = new ConnectMessage();

                // A simulated timeout returns before any reply is built, so the requester gets no
                // response at all for this message id.
                if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.Id)) {
                    Logger.Information("Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
                    return;
                }
                // A simulated error replies at once with an Error message and skips the real
                // handling.
                if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.Id)) {
                    response = Error($"{msg.Id} action fail Simulated");
                    await BuildAndSendResponse(msg.From, msg.TransactionId, response).ConfigureAwait(false);
                    return;
                }

                switch (msg.Id) {
                    case "ObserveBatteryCharge":
                        // Adding the same sender twice keeps only one entry; the first observer
                        // creates the list under the key.
                        if (Observers.TryGetValue(BatteryCharge, out List<string> observersCharge)) {
                            if (!observersCharge.Contains(msg.From))
                                observersCharge.Add(msg.From);
                        }
                        else {
                            observersCharge = [msg.From];
                            Observers[BatteryCharge] = observersCharge;
                        }
                        response = Success("Observer Added");
                        break;
                    case "CancelObserveBatteryCharge":
                        // Cancel fails only when nobody has ever observed the key. Removing a
                        // sender that is not in the list still returns Success, and an emptied
                        // list stays in the map.
                        if (Observers.TryGetValue(BatteryCharge, out List<string> observersCancel)) {
                            observersCancel.Remove(msg.From);
                            response = Success("Observer Removed");
                        }
                        else {
                            response = Error("Observer not found");
                        }
                        break;
                    case "ObserveLocation":
                        // Same rules as the battery-charge case, applied to the location
                        // notifications sent on each cycle tick.
                        if (Observers.TryGetValue(LocationNotif, out List<string> observers1)) {
                            if (!observers1.Contains(msg.From))
                                observers1.Add(msg.From);
                        }
                        else {
                            observers1 = [msg.From];
                            Observers[LocationNotif] = observers1;
                        }
                        response = Success("Observer Added");
                        break;
                    case "CancelObserveLocation":
                        if (Observers.TryGetValue(LocationNotif, out List<string> observerscancel)) {
                            observerscancel.Remove(msg.From);
                            response = Success("Observer Removed");
                        }
                        else {
                            response = Error("Observer not found");
                        }
                        break;
                    case "InstallPackage":
                        // A missing Resource yields null, which is handled below, after the
                        // simulated-failure check.
                        var jsonPackage = (Package)msg.Resource?.Deserialize(typeof(Package));
                        // The simulated install failure is checked before the payload, so it
                        // applies even to an empty package; it replies with Error and sends an
                        // InstallPackageFailure alert.
                        if (SettingsHelper.ErrorSimulationOptions.IsFailureWithtAlert(msg.Id)) {
                            response = Error("Install package failed");
                            var installFailAlert = AlertBuilder("InstallPackageFailure", "Install package failed", "Alert");
                            await ProcessAlert(installFailAlert);
                            break;
                        }
                        if (jsonPackage is null) {
                            Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                            response = Error("No package data is found.");
                            var installFailAlert = AlertBuilder("InstallPackageFailure", "Install package failed", "Alert");
                            await ProcessAlert(installFailAlert);
                            break;
                        }
                        else {
                            // A package over the size limit gets an Error reply and no alert.
                            // Otherwise the reply is Success and an InstallPackageSuccess alert is
                            // sent right away, while the install timer sends its own Installation
                            // alert later.
                            var installResult = Install(jsonPackage, out string resultMsg);
                            response = installResult ? Success(resultMsg) : Error(resultMsg);
                            if (!installResult) {
                                break;
                            }
                            var installSucessAlert = AlertBuilder("InstallPackageSuccess", "sucessfully installed package", "Alert");
                            await ProcessAlert(installSucessAlert).ConfigureAwait(false);
                        }
                        break;
                    case "InstallPackageFromFileStore":
                        // The reply is sent before the download ends; the outcome arrives later as
                        // an alert.
                        response = await DownloadFirmwareAsync(msg).ConfigureAwait(false);
                        break;
                    case "PrintTestPage":
                        response = Success("Printing...");
                        break;
                    case "Reboot":
                        response = Success("Rebooting...");
                        break;
                    case "FactoryReset":
                        response = Success("Rebooting.");
                        break;
                    case "DRATAVOGetLogFile":
                        // The log is a timestamp, a label, 32 * 1024 = 32768 requested filler
                        // characters and an end marker, joined by single spaces. ContentLength
                        // counts the characters of that string, not bytes, and the reply Id is
                        // DRATAVOLogFile rather than Success.
                        var logText = string.Join(" ", DateTimeOffset.UtcNow.ToStringISO(),
                            "Some Test Log Data:", FakeDataHelper.GenerateStringOfLength(32 * 1024), "---END-OF-LOG---");
                        var logResponse = new ConnectMessage {
                            Id = "DRATAVOLogFile",
                            From = DeviceId,
                            Resource = JsonSerializer.SerializeToNode(new DataFileType {
                                Content = logText,
                                ContentLength = logText.Length,
                                ContentName = "most_recent_log.txt",
                                ContentType = "text/plain",
                            }) as JsonNode
                        };
                        response = logResponse;
                        break;
                    case "GetPrinterState":
                        // The location is refreshed first, so each snapshot carries a new
                        // position.
                        UpdateLocation();
                        var connectMessage = new ConnectMessage {
                            Id = "SimPrinterState",
                            From = DeviceId,
                            Resource = JsonNode.Parse(MessageSerializer<PrinterState>.SerializeToJson(PrinterState))
                        };
                        response = connectMessage;
                        break;
                    case "SimChangePrinterSettings":
                        response = ChangePrinterSettings(msg);
                        break;
                    case "SimChangeLocation":
                        // A missing Resource is refused; otherwise PrinterState.UpdateLocation
                        // decides whether the location is accepted and supplies the error text.
                        var newLocation = (Location)msg.Resource?.Deserialize(typeof(Location));
                        if (newLocation is null) {
                            Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                            response = Error("No new state data is found.");
                            break;
                        }
                        var result = ChangeDeviceLocation(newLocation, out string resultMessage);
                        // On success, the reply carries the Settings part taken from the
                        // serialized PrinterState, not the location itself.
                        response = result ? new ConnectMessage { Id = "SimPrinterSettings", From = DeviceId, Resource = JsonSerializer.SerializeToNode(PrinterState).SelectToken("$..Settings") }
                            : Error(resultMessage);
                        break;
                    case "MqttPrinterWLANCertFromUrl":
                        // The reply is sent once the downloads have been started; their results
                        // come later as alerts.
                        response = await DownloadWifiCertificatesAsync(msg).ConfigureAwait(false);
                        break;
                    default:
                        // Unknown ids still get a reply, an Error naming the id.
                        var logMsg = $"Unknown message {msg.Id}";
                        Logger.Debug(logMsg);
                        response = Error(logMsg);
                        break;
                }
                // Each switch branch leaves exactly one response, sent here with the requester's
                // transaction id.
                await BuildAndSendResponse(msg.From, msg.TransactionId, response).ConfigureAwait(false);
            }
            catch (Exception e) {
                // A failure during handling sends no reply; it is reported as a SoftwareFault
                // alert carrying the exception message instead.
                Logger.Error("Can't process message; Internal error {ExMessage}", e.Message);
                var errorAlert = AlertBuilder("SoftwareFault", $"Internal error {e.Message} processing the command", "Error");
                await ProcessAlert(errorAlert).ConfigureAwait(false);
            }
        }
        private async Task<Message> DownloadFirmwareAsync(ConnectMessage msg) {
            // A missing Resource and a missing Url both lead to the empty-url branch.
            var jsonurl = (UrlData)msg.Resource?.Deserialize(typeof(UrlData));
            string url = jsonurl?.Url;
            if (string.IsNullOrEmpty(url)) {                
                Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                var response = Error("Empty url found.");
                var installFailAlert = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
                await ProcessAlert(installFailAlert).ConfigureAwait(false);
                return response;
            }

            if (Dratavo.IoT.Simulators.Common.FileDownloadHelper.IsValidUrl(url)) {
                var urls = new List<string>() { url };
                // The download runs in the background and is not awaited. The caller gets Success
                // "Downloading..." at once, and the result is sent later as a success or failure
                // alert, with the elapsed time logged.
                _ = Task.Run(async () => {
                    var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                    Logger.Information("Starting File download for {S}", DeviceId);
                    var result = await Dratavo.IoT.Simulators.Common.FileDownloadHelper.InstallFromUrl(urls, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id).ConfigureAwait(false);
                    stopWatch.Stop();
                    Logger.Information("File download completed for {S}. Result: {Failure}, Took: {Round}ms", DeviceId, result ? "Success" : "Failure", stopWatch.TotalMilliseconds().Round(3));
                    if (result) {
                        var installSucessAlert = AlertBuilder("InstallPackagefromFilestoreSuccess", "Succesfully installed package from filestore", "Alert");
                        await ProcessAlert(installSucessAlert).ConfigureAwait(false);
                    }
                    else {
                        var installFailAlert = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
                        await ProcessAlert(installFailAlert).ConfigureAwait(false);
                    }
                });
                return Success("Downloading...");
            }
            // Reached only for a non-empty url that IsValidUrl rejects; it replies with Error and
            // sends the same failure alert as the empty case.
            Logger.Error("string {Url} is not a valid url", url);
            var message = Error(url + " is not valid url.");
            var installFailureAlert = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
            await ProcessAlert(installFailureAlert).ConfigureAwait(false);
            return message;
        }

        private async Task BuildAndSendResponse(string from, string tid, Message responseMessage) {
            // This is the same topic as GetTopic(TopicEnum.ClientResponse, from): the requester's
            // id sits before DeviceId. The response must be a ConnectMessage because To and
            // TransactionId are set through a cast, and copying the request's transaction id lets
            // the requester match the reply.
            var topic = GetTopicWithTenantIdCheck($"{Topics[TopicEnum.ClientResponse]}/{from}/{DeviceId}");
            ((ConnectMessage)responseMessage).To = from;
            ((ConnectMessage)responseMessage).TransactionId = tid;
            await Handler.PublishMessageAsync(responseMessage, topic).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the alert and update device battery and print label count 
        /// </summary>
        public void SendDeviceErrorConditionAlert() {
            //for the sake of DE Sim battery level is toggled between 20 and 100
            PrinterState.Battery.StateOfCharge = PrinterState.Battery.StateOfCharge == 100 ? 20 : 100;
            // The status follows the toggled charge. Example: 100 becomes 20 and Discharging; 20,
            // or any other value, becomes 100 and Charging.
            PrinterState.Battery.Status = PrinterState.Battery.StateOfCharge == 100 ? "Charging" : "Discharging";
            PrinterState.GeneralInfo.LabelCounter += 100;//for the sake of DE Sim PrinterState.GeneralInfo.LabelCounter is +100
            // The counter resets only on exactly 100000; for example, 99900 + 100 = 100000 becomes
            // 1000.
            if (PrinterState.GeneralInfo.LabelCounter == 100000) { //for pseudo realism
                PrinterState.GeneralInfo.LabelCounter = 1000;
            }
            // The current time passed here stamps the battery alert.
            CycleAlertSender(DateTime.Now);
        }

        /// <summary>
        /// Each call sends exactly one battery alert chosen by charge: 100 gives BatteryFull, 20 or
        /// below gives LowBattery, and anything in between gives LowBatteryClear. A RibbonNearEnd
        /// alert is added when the label counter is above 99000. None of the ProcessAlert tasks are
        /// awaited.
        /// </summary>
        public void CycleAlertSender(DateTime alertTime) {
            // send alert for updated device status (low battery)
            var batteryAlert = new ConnectAlert();
            if (PrinterState.Battery.StateOfCharge == 100) {
                batteryAlert = new ConnectAlert {
                    Id = "BatteryFull",
                    Description = "Low battery cleared",
                    Type = "Warning",
                    Priority = 2,
                    Timestamp = alertTime,
                };
                ProcessAlert(batteryAlert);
            }
            else if (PrinterState.Battery.StateOfCharge <= 20) {
                batteryAlert = new ConnectAlert {
                    Id = "LowBattery",
                    Description = "Low battery",
                    Type = "Warning",
                    Priority = 2,
                    Timestamp = alertTime,
                };
                ProcessAlert(batteryAlert);
            }
            else {
                batteryAlert = new ConnectAlert {
                    Id = "LowBatteryClear",
                    Description = "Low battery cleared",
                    Type = "Warning",
                    Priority = 2,
                    Timestamp = alertTime,
                };
                ProcessAlert(batteryAlert);
            }
            // send alert for updated device status (Ribbon Near End)
            if (PrinterState.GeneralInfo.LabelCounter > 99000) {
                batteryAlert = new ConnectAlert {
                    Id = "RibbonNearEnd",
                    Description = "Ribbon Near End",
                    Type = "Warning",
                    Priority = 2,
                    Timestamp = DateTime.Now,
                };
                ProcessAlert(batteryAlert);
            }
        }
        #endregion
        #region general helper functions (not for calls)
        /// <summary>
        /// Alerts built here carry priority 5, while those built inline in CycleAlertSender and
        /// AlertsTimerElapsed use priority 2.
        /// </summary>
        protected ConnectAlert AlertBuilder(string alertId, string alertDesctiption, string type) => new(){
                    Id = alertId,
                    Description = alertDesctiption,
                    Type = type,
                    Priority = 5,
                    Timestamp = DateTime.Now
                };

        /// <summary>
        /// The description string becomes the Resource as a JSON string value; BuildAndSendResponse
        /// fills in To and TransactionId later.
        /// </summary>
        protected Message Error(string description) => new ConnectMessage {
            Id = "Error",
            From = DeviceId,
            Resource = description
        };
        protected Message Success(string description) => new ConnectMessage {
            Id = "Success",
            From = DeviceId,
            Resource = description
        };

        /// <summary>
        /// When isLwt is true, this builds the Disconnected message with no Resource, which
        /// WhenWritingNull drops from the JSON. When false, it builds Connected carrying
        /// deviceToken. Each call uses up a new transaction id.
        /// </summary>
        public string GetConnectionStateMessage(bool isLwt) =>
            JsonSerializer.Serialize(new ConnectMessage() {
                Id = isLwt ? DisconnectedMessageId : ConnectedMessageId,
                From = DeviceId,
                TransactionId = GetTransactionId(),
                Resource = isLwt ? null : deviceToken
            }, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });

        private string GetTransactionId() {
            lock (LockingObject) {
                // The counter runs from 0 to 0xffffff and then wraps, so it stays within 24 bits.
                if (transactionBase > 0xffffff) {
                    transactionBase = (0);
                }
                // Shift binds tighter than OR, so the top bit 0x80000000 is set on top of the
                // counter: 0 gives 2147483648, 5 gives 2147483653, and the largest counter value,
                // 0xffffff, gives 2164260863.
                var result = (uint)(transactionBase++ | 0x00000080 << 24);
                return result.ToString();
            }
        }

        private void CreateDeviceToken() {
            // Built from DeviceId and DeviceType as they are when Initialize runs.
            deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo { Id = DeviceId, Type = DeviceType });
        }

        private void CreateDeviceState() {
            // Builds the whole state from scratch: info from DeviceId, DeviceType and
            // FirmwareVersion, default sub-settings, the Bluetooth name "Printer " + DeviceId, and
            // the MQTT server address and port from Configuration.
            PrinterState = new PrinterState();
            PrinterState.GeneralInfo = new Info(DeviceId, DeviceType, FirmwareVersion);
            PrinterState.Battery = new Battery();
            PrinterState.Settings = new Dratavo.IoT.Simulators.Mqtt.Printers.Model.Settings {
                Bluetooth = new Bluetooth { Name = "Printer " + DeviceId },
                Network = new Dratavo.IoT.Simulators.Mqtt.Printers.Model.Network(),
                MediaHandling = new Dratavo.IoT.Simulators.Mqtt.Printers.Model.MediaHandling(),
                PrintControl = new Dratavo.IoT.Simulators.Mqtt.Printers.Model.PrintControl(),
                Wifi = new Dratavo.IoT.Simulators.Mqtt.Printers.Model.Wifi(),
                SystemSettings = new SystemSettings { MqttServerAddr = Configuration.Address,  MqttServerPort = Configuration.Port}
            };

            // The network identity comes from the settings helper's network manager, not from the
            // configuration.
            PrinterState.Settings.Network.Fqdn = SettingsHelper.NetworkManager.GetFQDN();
            PrinterState.Settings.Network.IP_Address = SettingsHelper.NetworkManager.GetIpAddress();
            Logger.Debug("Device {S} has ip: {NetworkIpAddress} and fqdn: {NetworkFqdn}",
                DeviceId, PrinterState.Settings.Network.IP_Address, PrinterState.Settings.Network.Fqdn);

            UpdateLocation();
            PrinterState.folder = [];
        }
        /// <summary>
        /// Takes the next location from the LocationManager. It is called during state creation,
        /// for GetPrinterState, and on every cycle tick.
        /// </summary>
        public void UpdateLocation() {
            PrinterState.Location = SettingsHelper.LocationManager.UpdateLocation();
        }

        private Message ChangePrinterSettings(ConnectMessage msg) {
            // An absent Resource is refused without touching the settings.
            if (msg.Resource == null) {
                Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                return Error("No new state data is found.");
            }
            // Only the fields present in Resource change; the rest of Settings keeps its values
            // (see MergeJsonNode).
            PrinterState.Settings = PatchSettingsWithJsonNode(msg.Resource);
            var connectMessage = new ConnectMessage {
                Id = "SimPrinterSettings",
                From = DeviceId,
                Resource = JsonSerializer.SerializeToNode(PrinterState).SelectToken("$..Settings")
            };

            return connectMessage;
        }

        private Dratavo.IoT.Simulators.Mqtt.Printers.Model.Settings PatchSettingsWithJsonNode(JsonNode newObjectJsonNode) {
            // Round trip: the current settings become a JSON tree, the patch is merged into it in
            // place, and the result is read back into a Settings object. WhenWritingNull affects
            // only writing, so it has no effect on this read.
            var originalObjectJsonNode = JsonSerializer.SerializeToNode(PrinterState.Settings);
            MergeJsonNode(originalObjectJsonNode, newObjectJsonNode);

            return (Dratavo.IoT.Simulators.Mqtt.Printers.Model.Settings)JsonSerializer.Deserialize(originalObjectJsonNode,
                typeof(Dratavo.IoT.Simulators.Mqtt.Printers.Model.Settings), new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
        }

        /// <summary>
        /// Merges newSetting into originalSetting in place, property by property: nested objects
        /// recurse, and everything else, including arrays, is replaced. Example: original
        /// {"A":{"X":1,"Y":2}} with patch {"A":{"X":5}} becomes {"A":{"X":5,"Y":2}}. A nested
        /// object whose key is missing in the original meets a null original and is dropped by this
        /// guard. newSetting must be a JSON object, or AsObject throws InvalidOperationException.
        /// </summary>
        private void MergeJsonNode(JsonNode originalSetting, JsonNode newSetting) {
            if (originalSetting == null || newSetting == null) {
                return;
            }
            foreach (var item in newSetting.AsObject()) {
                var newValue = item.Value;
                var key = item.Key;

                if (newValue is JsonObject) {
                    MergeJsonNode(originalSetting[key], newValue);
                }
                else {
                    // DeepClone is needed because a JsonNode that already has a parent in the
                    // patch tree cannot be attached to a second parent.
                    originalSetting[key] = newValue.DeepClone();
                }
            }
        }

        private bool ChangeDeviceLocation(Location location, out string resultMessage) {
            return PrinterState.UpdateLocation(location, out resultMessage);
        }

        private async Task SendObservationMessageAsync<T>(Observation<T> observation) {
            Logger.Information("Publish observation message {ObservationId} to observers", observation.Id);
            // Nothing is published when no client has ever observed this id; an existing but empty
            // list also publishes nothing.
            if (!Observers.TryGetValue(observation.Id, out List<string> observers)) {
                Logger.Debug("No observers for observation {ObservationId}", observation.Id);
                return;
            }
            // One message and one transaction id are shared by all observers; only To and the
            // topic change for each observer.
            var msg = new ConnectMessage {
                Id = observation.Id,
                From = DeviceId,
                Resource = JsonSerializer.SerializeToNode(observation.Value),
                TransactionId = GetTransactionId(),
            };

            foreach (var item in observers) {
                // Each observer gets its own notify topic, <notify base>/<observer>/<DeviceId>,
                // plus the tenant prefix.
                var topic = GetTopicWithTenantIdCheck($"{Topics[TopicEnum.ClientNotify]}/{item}/{DeviceId}");
                msg.To = item;
                await Handler.PublishMessageAsync(msg, topic).ConfigureAwait(false);
            }
        }
        #endregion

        #region Get Timers and Timer functions
        /// <summary>
        /// Sets the timers for alerts and cycling
        /// </summary>
        /// <param name="alertsEnabled"></param>
        /// <param name="alertsPeriod"></param>
        public void InitializeAlerts(bool alertsEnabled, int alertsPeriod) {
            // Example: alertsPeriod 10 gives a 30200 ms cycle, a 10000 ms alerts timer and a 20200
            // ms install timeout. alertsPeriod must be at least 1, because Timer rejects a zero
            // interval.
            cycleTimer = new System.Timers.Timer(alertsPeriod * 3 * 1000 + 200);
            cycleTimer.Elapsed += CycleTimerElapsed;
            alertsTimer = new System.Timers.Timer(alertsPeriod * 1000);
            alertsTimer.Elapsed += AlertsTimerElapsed;
            installTimer = new System.Timers.Timer(alertsPeriod * 2 * 1000 + 200); // Defines package installation Timeout
            installTimer.Elapsed += InstallTimerElapsed;
            // All three timers are created either way. With alerts disabled, the cycle and alerts
            // timers stay off, and the install timer is started only by Install.
            if (alertsEnabled) {
                cycleTimer.Enabled = true;
                alertsTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Event to run after the period of the cycle has gone, resets cycle counter and updates the running battery and labels as well as start new cycle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void CycleTimerElapsed(object sender, ElapsedEventArgs e) {
            // cycleCounter runs from 0 to 4 with one CycleUpdate per tick. After a reset to 100,
            // the next five ticks give 80, 60, 40, 20 and 0, and the sixth tick resets to 100
            // again.
            if (cycleCounter > MaxCycles) {
                StartNewCycle(); // ps reset everything
                cycleCounter = 0;
            }
            else {
                CycleUpdate(); // update them based on the cycle
                cycleCounter++;
            }
            Logger.Information("State updated on cycle");
            // Both notifications are started without awaiting them, and the location is refreshed
            // between them so observers get the new position.
            _ = SendObservationMessageAsync(new Observation<int>() { Id = BatteryCharge, Value = PrinterState.Battery.StateOfCharge });
            UpdateLocation();
            _ = SendObservationMessageAsync(new Observation<Location>() { Id = LocationNotif, Value = PrinterState.Location });
        }

        /// <summary>
        /// discharges battery and adds to label count
        /// </summary>
        public void CycleUpdate() {
            // In a cycle that started at 100, low-battery alerts fire at 20 and at 0. Ribbon
            // alerts fire while the counter is above 99000, and exactly 100000 wraps to 1000
            // first.
            PrinterState.Battery.StateOfCharge -= 20;
            PrinterState.Battery.Status = "Discharging";
            PrinterState.GeneralInfo.LabelCounter += 100;
            if (PrinterState.GeneralInfo.LabelCounter == 100000) { //for pseudo realism
                PrinterState.GeneralInfo.LabelCounter = 1000;
            }
            if (PrinterState.Battery.StateOfCharge <= 20) {
                var batteryAlert = AlertBuilder("LowBattery", "Low battery", "Warning");
                ProcessAlert(batteryAlert);
            }
            if (PrinterState.GeneralInfo.LabelCounter > 99000) {
                var labelCounterAlert = AlertBuilder("RibbonNearEnd", "Ribbon Near End", "Warning");
                ProcessAlert(labelCounterAlert);
            }
        }

        /// <summary>
        /// Reset the battery and label count
        /// </summary>
        public void StartNewCycle() {
            // Only the battery is reset; the label counter keeps rising across cycles.
            PrinterState.Battery.StateOfCharge = 100;
            PrinterState.Battery.Status = "Charging";
        }

        /// <summary>
        /// Send an an error alert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected internal void AlertsTimerElapsed(object sender, ElapsedEventArgs e) {
            // Every tick of the alerts timer sends this fixed Internal Error alert until
            // InstallTimerElapsed turns the timer off.
            var alert = new ConnectAlert {
                Id = "Internal Error",
                Description = "Internal Error",
                Type = "Error",
                Priority = 2,
                Timestamp = DateTime.Now
            };
            ProcessAlert(alert);
        }

        internal void InstallTimerElapsed(object sender, ElapsedEventArgs e) {
            // Runs once, because Install sets AutoReset to false, and also stops the periodic
            // Internal Error alerts.
            alertsTimer.Enabled = false;
            var alert = AlertBuilder("Installation", "Installation success", "Info");
            ProcessAlert(alert);
        }

        private bool Install(Package package, out string msg) {
            // Packages above 100000000 bytes are refused, with the name and size put into the
            // reply text.
            if (package.File.Size > 100000000) {
                msg = $"Package {package.File.Name} is too large; {package.File.Size} byte";
                Logger.Error(msg);
                return false;
            }
            // Only the exact type string "Firmware Update" bumps the firmware version.
            if (package.Type == "Firmware Update") {
                UpdateFirmwareVersion();
            }
            msg = package.Type + " Installation started";
            // Requires InitializeAlerts to have created installTimer; the timer runs once and its
            // Elapsed handler sends the Installation alert.
            installTimer.AutoReset = false;
            installTimer.Enabled = true;
            return true;
        }
        #endregion
        #region Dev Delay and Error Fail
        /// <summary>
        /// Increments the firmware version; can be overridden by derived classes
        /// </summary>
        public virtual void UpdateFirmwareVersion() {
            // get the print label version from FirmwareVersion
            // validate that the firmware is in a proper format that can be parsed into float
            if (!float.TryParse(FirmwareVersion, out float result)) {
                // A version that does not parse as a float is left unchanged. A parsed one gains 1
                // and is written back as a number, so "1.0" becomes "2" and "1.5" becomes "2.5".
                // The same text then goes into PrinterState.GeneralInfo.Version.
                Logger.Error("Could not parse firmware version");
                return;
            }
            // add 1 to the result
            // set the firmware version
            FirmwareVersion = (result + 1.0).ToString();
            // set the firmware version for the printer state's firmware version
            PrinterState.GeneralInfo.Version = FirmwareVersion;
        }

        private async Task<Message> DownloadWifiCertificatesAsync(ConnectMessage msg)
        {
            // A missing Resource is refused before any download starts.
            var resource = msg.Resource;
            if (resource is null) {
                Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                var response = Error("Empty url found.");
                return response;
            }

            var startingTask = false;
            try {
                // The root certificate download starts when CaCrt is present;
                // HandleWifiRootCertificateUpdateResultAsync receives its result later.
                if (resource["CaCrt"] != null) {
                    startingTask = true;
                    Dratavo.IoT.Simulators.Common.FileDownloadHelper.DownloadRootCertificate(resource["CaCrt"]?.ToString(), SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id, HandleWifiRootCertificateUpdateResultAsync, DeviceId);
                }
            }
            catch (ArgumentException e) {
                // Argument problems log only the message, while other exceptions log the full
                // exception; both reply with an Error carrying the message.
                Logger.Error("Failed to start downloads: {ExMessage}", e.Message);
                return Error(e.Message);
            }
            catch (Exception e) {
                Logger.Error(e, "Failed to start downloads");
                return Error(e.Message);
            }
            try {
                // Either ClientCrt or ClientKey is enough to start the client download, and a
                // missing one is passed as null. If this step throws, the reply is an Error even
                // when the root download above has already been started.
                if (resource["ClientCrt"] != null || resource["ClientKey"] != null) {
                    startingTask = true;
                    Dratavo.IoT.Simulators.Common.FileDownloadHelper.DownloadClientCertificate(resource["ClientCrt"]?.ToString(), resource["ClientKey"]?.ToString(), SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id, HandleWifiClientCertificateUpdateResultAsync, DeviceId);
                }
            }
            catch (ArgumentException e) {
                Logger.Error("Failed to start downloads: {ExMessage}", e.Message);
                return Error(e.Message);
            }
            catch (Exception e) {
                Logger.Error(e, "Failed to start downloads");
                return Error(e.Message);
            }
            // With neither certificate field present nothing was started, so the reply is an
            // Error.
            if (!startingTask) {
                return Error("No certificates provided");
            }
            return Success("Starting downloads...");
        }

        /// <summary>
        /// Turns the root download result into a success or failure alert; the client handler below
        /// does the same with its own alert ids.
        /// </summary>
        private async Task HandleWifiRootCertificateUpdateResultAsync(bool result) {
            ConnectAlert alert = null;
            if (result) {
                alert = AlertBuilder("WifiRootCertificateDownloadSuccess", "Successfully downloaded wifi root certificate", "Alert");
                await ProcessAlert(alert);
                return;
            }
            alert = AlertBuilder("WifiRootCertificateDownloadFailure", "Failed to downloaded wifi root certificate", "Alert");
            await ProcessAlert(alert);
        }

        private async Task HandleWifiClientCertificateUpdateResultAsync(bool result) {
            ConnectAlert alert = null;
            if (result) {
                alert = AlertBuilder("WifiClientCertificateDownloadSuccess", "Successfully downloaded wifi root certificate", "Alert");
                await ProcessAlert(alert);
                return;
            }
            alert = AlertBuilder("WifiClientCertificateDownloadFailure", "Failed to downloaded wifi root certificate", "Alert");
            await ProcessAlert(alert);
        }


        /// <summary>
        /// Always returns true; the address is written straight into the network settings that
        /// GetIpAddress reads.
        /// </summary>
        public bool SetIpAddress(string ipAddress) {
            PrinterState.Settings.Network.IP_Address = ipAddress;
            return true;
        }

        /// <summary>
        /// Writes to the ErrorSimulationOptions held by SettingsHelper, which HandleRequestMessage
        /// consults on every request.
        /// </summary>
        public void SetDelay(int delay) {
            SettingsHelper.ErrorSimulationOptions.DelayMs = delay;
        }
        /// <summary>
        /// Each call flips the Fail flag on the same options object.
        /// </summary>
        public void ToggleFail() {
            SettingsHelper.ErrorSimulationOptions.Fail = !SettingsHelper.ErrorSimulationOptions.Fail;
        }
        #endregion
    }
}

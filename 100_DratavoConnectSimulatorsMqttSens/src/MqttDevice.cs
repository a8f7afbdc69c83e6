/*
 * Simulates one MQTT sensor device. A cycle timer produces battery, signal, temperature, humidity
 * and location readings and publishes each set as an observation. Incoming request messages are
 * parsed, dispatched by their Id and answered on a response topic built from the sender. Every
 * instance shares the static settings and manager set by SetStaticProperties, which must run
 * before Initialize because Initialize reads config. Initialize builds a fresh SensorState and
 * both timers, and ResetToDefaults disposes the timers and calls Initialize again. Low charge and
 * internal errors are published through ProcessAlert on the device's alerts topic.
 */
using System.Text.Json.Nodes;
using System.Text.Json;
using System.Text.Json.Serialization;
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Mqtt.Sensors.Model;
using SMM = System.Timers;

namespace Dratavo.Connect.Simulators.Mqtt.Sensors
{
    public class MqttDevice : ConnectMQTTSimulator
    {
        /// <summary>
        /// Shared by every device instance and assigned through SetStaticProperties. Initialize
        /// reads the device type and both timer periods from it.
        /// </summary>
        private static SettingsConfig config;
        /// <summary>
        /// Shared manager. It is told through StateUpdated after a settings change or a reset, and
        /// it supplies the download options for package installs.
        /// </summary>
        private static MQTTSimulatorManager<MqttDevice> manager;
        /// <summary>
        /// Created on the first UpdateLocation from the location current at that time, then reused
        /// for every later move.
        /// </summary>
        private LocationManager locationManager;

        /// <summary>
        /// This propery is added to stop it being serialized
        /// </summary>
        [JsonIgnore]
        public new const string NAME = "MqttSensorSimulator";

        /// <summary>
        /// Initialize and ResetToDefaults replace the whole object, so any reference taken before a
        /// reset keeps pointing at the old state.
        /// </summary>
        public SensorState SensorState { get; set; }

        public MqttDevice() : base(NAME)
        {
        }

        [JsonConstructor]
        public MqttDevice(string deviceId)
            : base(deviceId, NAME)
        {
        }

        /// <summary>
        /// If this has not run when a device calls Initialize, config is null there and reading
        /// DeviceType throws.
        /// </summary>
        internal static void SetStaticProperties(SettingsConfig config, MQTTSimulatorManager<MqttDevice> manager)
        {
            MqttDevice.config = config;
            MqttDevice.manager = manager;
        }

        public override void SendDeviceErrorConditionAlert()
        {
            Log.Information("No random alert condition is configured so alerts are not being sent.");
        }

        /// <summary>
        /// Decodes the payload as UTF-8 JSON into a ConnectMessage and builds a reply according to
        /// its Id. The reply is published with the request's sender as To and the request's
        /// TransactionId, so the requester can match it. Any exception, including malformed JSON or
        /// a JSON null payload, is caught and becomes a high-priority SoftwareFault alert instead
        /// of a reply.
        /// </summary>
        public async override Task HandleRequestMessage(byte[] payload)
        {
            Log.Information("Start processing request message.");
            try
            {
                var msgTxt = System.Text.Encoding.UTF8.GetString(payload);

                Log.Debug("Processing message {MsgTxt}.", msgTxt);

                var msg = JsonSerializer.Deserialize<ConnectMessage>(msgTxt);
                Message responseMsg = null;
                var respTopic = "";

                switch (msg.Id)
                {
                    // Moves the location first, so the returned state carries the updated
                    // position.
                    case "SimSensGetDeviceSystemInfo":
                        UpdateLocation();
                        responseMsg = new ConnectMessage
                                                {
                                                    Id = "SimSensInfo",
                                                    From = deviceId,
                                                    Resource = JsonSerializer.SerializeToNode(SensorState)
                                                };
                        break;

                    case "SimSensChangeSettings":
                        // The Resource text must parse as an integer, for example 15, which
                        // becomes the period of the new Settings.
                        if (int.TryParse(msg.Resource.ToString(), out var period))
                        {
                            var newState = new Settings(period);
                            // The manager is notified whether or not the update succeeded. On
                            // success only the Settings part of the state is returned, picked out
                            // with a recursive JSONPath query.
                            var success = ChangeDeviceSettings(newState, out var message);
                            manager.StateUpdated(this);
                            responseMsg = success
                                ? new ConnectMessage
                                {
                                    Id = "SimSensSettings",
                                    From = deviceId,
                                    Resource = JsonSerializer.SerializeToNode(SensorState)?.SelectToken("$..Settings", false)
                                }
                                : Error(message);
                        }
                        else // empty data
                        {
                            Log.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                            responseMsg = Error("Invalid data.");
                        }

                        break;

                    case "InstallPackageFromFileStore":
                        // A null Resource skips deserialization and leads to the empty-url error
                        // below.
                        var urlData = msg.Resource is null ? null : JsonSerializer.Deserialize<UrlData>(msg.Resource);
                        var url = urlData?.Url;
                        if (string.IsNullOrEmpty(url))
                        {
                            Log.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
                            responseMsg = Error("Empty url found.");
                        }
                        else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        {
                            var urls = new List<string> { url };
                            // The download runs in the background and is not awaited. The
                            // Downloading reply therefore goes out at once, and the download's
                            // outcome is only logged.
                            _ = Task.Run(async () =>
                            {
                                var sw = System.Diagnostics.Stopwatch.StartNew();
                                Log.Debug("Starting File download for {DeviceId}", deviceId);
                                var success = await InstallFromUrl(urls, deviceId, manager.DownloadFileOptions).ConfigureAwait(false);
                                sw.Stop();
                                Log.Debug("File download completed for {DeviceId}. Result: {Failure}, Took: {Round}ms", deviceId, success ? "Success" : "Failure", sw.TotalMilliseconds().Round(3));
                            });
                            responseMsg = Success("Downloading...");
                        }
                        else
                        {
                            Log.Error("string {Url} is not a valid url", url);
                            responseMsg = Error($"{url} is not valid url.");
                        }

                        break;

                    case "FactoryReset":
                        // Rebuilds the state and timers, then lets the manager record the new
                        // state before the reply is sent.
                        ResetToDefaults();
                        manager.StateUpdated(this);
                        var success1 = this.Success("Rebooting...");
                        responseMsg = success1;
                        break;

                    default:
                        // An unknown id gets an error reply that names the id rather than being
                        // ignored.
                        var mesg = "Unknown message " + msg.Id;
                        Log.Debug(mesg);
                        responseMsg = Error(mesg);
                        break;
                }

                if (responseMsg is not null)
                {
                    // Replies go to a topic built from the requester and this device id, passed
                    // through the tenant check.
                    respTopic = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/response/json/{msg.From}/{deviceId}");
                    ((ConnectMessage)responseMsg).To = msg.From;
                    ((ConnectMessage)responseMsg).TransactionId = msg.TransactionId;
                    await Handler.PublishMessageAsync(responseMsg, respTopic).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error("Can't process message; Internal error {ExMessage}", e.Message);
                // The exception text goes into the alert description, so the failure is published
                // as well as logged.
                ProcessAlert(new ConnectAlert
                                 {
                                     Id = "SoftwareFault",
                                     Description = "Internal error " + e.Message + " processing the command",
                                     Type = "Error",
                                     Priority = MQTTItemPriority.High,
                                 });
            }
        }

        /// <summary>
        /// Wraps the observation's value as the JSON resource of a SimSensState message with a
        /// fresh transaction id, then publishes it on this device's observations topic.
        /// </summary>
        protected async override Task SendObservationMessage<T>(Observation<T> observation)
        {
            Log.Information("Publish observation message {Observation}", observation);
            Message msg = new ConnectMessage
                              {
                                  Id = "SimSensState",
                                  From = deviceId,
                                  Resource = JsonSerializer.SerializeToNode(observation.Value),
                                  TransactionId = GetTransactionId()
                              };

            var top = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/observations/json/{this.deviceId}");
            await Handler.PublishMessageAsync(msg, top).ConfigureAwait(false);
        }

        /// <summary>
        /// Charge drops by 10 and is clamped at 0 (5 becomes 0, not -5), and the other readings are
        /// drawn again at random. A LowBattery warning follows when charge after the drop is 20 or
        /// less: 30 becomes 20 and alerts, while 40 becomes 30 and does not.
        /// </summary>
        public void CycleUpdate()
        {
            if (SensorState.LastReadings.StateOfCharge >= 10)
            {
                SensorState.LastReadings.StateOfCharge = SensorState.LastReadings.StateOfCharge - 10;
            }
            else
            {
                SensorState.LastReadings.StateOfCharge = 0;
            }

            // The upper bound is exclusive, so strength ranges from -90 to -61.
            SensorState.LastReadings.SignalStrength = rand.Next(-90, -60);
            // NextDouble lies in [0,1), so temperature falls between 3.0 and 5.0 after rounding to
            // one decimal; for example 0.4321 gives 3.8642, which rounds to 3.9.
            SensorState.LastReadings.Temperature = Math.Round(rand.NextDouble() * 2.0 + 3.0, 1, MidpointRounding.AwayFromZero);
            // Humidity falls between 20.0 and 50.0 after rounding; for example 0.5 gives 35.0.
            SensorState.LastReadings.Humidity = Math.Round(rand.NextDouble() * 30.0 + 20.0, 1, MidpointRounding.AwayFromZero);

            if (SensorState.LastReadings.StateOfCharge > 20)
            {
                // Do not process alert as nothing to send
                return;
            }

            // The returned task is not awaited, so the caller continues while the alert is
            // published.
            ProcessAlert(new ConnectAlert
            {
                Id = "LowBattery",
                Description = "Low battery",
                Type = "Warning",
                Priority = MQTTItemPriority.Default
            });
        }

        /// <summary>
        /// Full recharge, applied by CycleTimerElapsed on every fifth tick.
        /// </summary>
        public void StartNewCycle()
        {
            SensorState.LastReadings.StateOfCharge = 100;
        }

        public void ResetToDefaults()
        {
            // The old timers are disposed before Initialize creates new ones; otherwise both sets
            // would keep firing on this device.
            SensorState = new SensorState();
            cycleTimer?.Dispose();
            alertsTimer?.Dispose();
            Initialize();
        }

        public override string GetIPAddress() => null;

        /// <summary>
        /// Accepts only a ConnectAlert; any other Alert type fails the cast with
        /// InvalidCastException. The alert is serialized as the resource of a SimSensAlert message
        /// and published on this device's alerts topic.
        /// </summary>
        protected override async Task ProcessAlert(Alert alert)
        {
            var conAlert = (ConnectAlert)alert;

            Log.Information("Publish alert message {ConnectAlertId}", conAlert.Id);
            Message msg = new ConnectMessage
            {
                Id = "SimSensAlert",
                From = deviceId,
                Resource = JsonSerializer.SerializeToNode(conAlert),
                TransactionId = GetTransactionId()
            };

            var top = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/alerts/json/{this.deviceId}");
            await Handler.PublishMessageAsync(msg, top).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs on a timer thread once per cycle interval. Four ticks call CycleUpdate while
        /// cycleCounter goes from 0 to 3, and the fifth tick, at 4, recharges and resets the
        /// counter. So a charge starting at 100 goes 90, 80, 70, 60 and then back to 100. After
        /// either branch, the readings and then a freshly moved location are published as two
        /// observations, neither awaited.
        /// </summary>
        internal void CycleTimerElapsed(object sender, SMM.ElapsedEventArgs e)
        {
            if (cycleCounter >= 4)
            {
                StartNewCycle();
                cycleCounter = 0;
            }
            else
            {
                CycleUpdate();
                cycleCounter++;
            }

            Log.Information("State updated on cycle");
            this.SendObservationMessage(new Observation<LastReadings>
            {
                Value = SensorState.LastReadings
            });

            //update and send our location
            UpdateLocation();

            this.SendObservationMessage(new Observation<Common.Location>
            {
                Value = SensorState.Location
            });
        }

        /// <summary>
        /// SensorState validates and applies the change; resultMessage carries the text used in the
        /// error reply.
        /// </summary>
        internal bool ChangeDeviceSettings(Settings newState, out string resultMessage)
        {
            return SensorState.TryUpdateSettings(newState, out resultMessage);
        }



        /// <summary>
        /// Builds a fresh state and new timers, and needs config and MQTTConfig to be set already.
        /// The cycle interval is AlertsPeriod seconds plus 200 ms and the alerts interval is ten
        /// times AlertsPeriod seconds, so an AlertsPeriod of 6 gives 6200 ms and 60000 ms.
        /// </summary>
        protected override void Initialize()
        {
            deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo { Id = deviceId, Type = config.DeviceType });
            SensorState = new SensorState();
            SensorState.Info = new Model.Info(deviceId, MQTTConfig.TenantId);
            SensorState.LastReadings = new LastReadings();
            SensorState.Settings = new Settings(10);
            SensorState.Location = new Common.Location(rand);

            cycleTimer = new SMM.Timer(config.AlertsPeriod * 1000 + 200);
            cycleTimer.Elapsed += this.CycleTimerElapsed;
            cycleTimer.Enabled = true;

            alertsTimer = new SMM.Timer(config.AlertsPeriod * 10000);
            alertsTimer.Elapsed += AlertsTimerElapsed;
            alertsTimer.Enabled = true;
        }

        protected override void Initialize(MQTTConfiguration configuration, MQTTSensorHandler handler)
        {
            // Handler and MQTTConfig are assigned before Initialize, because it reads
            // MQTTConfig.TenantId and the timers then publish through Handler. The final
            // UpdateLocation creates the location manager and moves the starting position once.
            Handler = handler;
            MQTTConfig = configuration;
            deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo { Id = deviceId, Type = config.DeviceType });
            Initialize();
            UpdateLocation();
        }

        public void UpdateLocation()
        {
            if (locationManager == null)
                locationManager = new LocationManager(SensorState.Location, rand);

            SensorState.Location = locationManager.UpdateLocation();
        }
    }
}

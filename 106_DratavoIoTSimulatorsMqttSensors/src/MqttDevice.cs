/*
 * Simulates an MQTT sensor device that answers JSON requests and, on a timer, drains a simulated
 * battery, randomizes readings, moves its location and publishes observations and alerts. Every
 * reply, observation and alert is a ConnectMessage published through Handler on a topic that
 * carries the device id. The static config and manager are shared by all devices. They must be set
 * through SetStaticProperties before any device initializes or handles a request.
 * Initialize(configuration, handler) stores the handler and MQTT settings, then the parameterless
 * Initialize builds fresh state and timers. ResetToDefaults reuses that same parameterless
 * Initialize.
 */
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.Mqtt.Sensors.Model;

using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;


using Info = Dratavo.IoT.Simulators.Mqtt.Sensors.Model.Info;
using SimulatorSettings = Dratavo.IoT.Simulators.Mqtt.Sensors.Model.Settings;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;



namespace Dratavo.IoT.Simulators.Mqtt.Sensors;

public class MqttDevice : ConnectMQTTSimulator
{
    [JsonIgnore]
    public const string NAME = "MqttSensorSimulator";

    /// <summary>
    /// Static, so one value is shared by every MqttDevice; Initialize reads DeviceType and
    /// AlertsPeriod from it.
    /// </summary>
    private static SettingsConfig config = default!;
    /// <summary>
    /// Also shared by all devices; it is told of state changes and supplies the download options.
    /// </summary>
    private static MQTTSimulatorManager<MqttDevice> manager = default!;
    public SensorState SensorState { get; set; } = default!;

    /// <summary>
    /// Created lazily by the first UpdateLocation call; Initialize and ResetToDefaults do not clear
    /// it, so it survives a factory reset.
    /// </summary>
    LocationManager locationManager = default!;

    public MqttDevice() : base(NAME)
    {
    }

    [JsonConstructor]
    public MqttDevice(string deviceId) : base(deviceId, NAME)
    {
    }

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
    /// Decodes the payload as UTF-8 JSON into a ConnectMessage, chooses a reply by message Id and
    /// publishes it to the requester. Any exception, including a null message, is caught and
    /// reported as a SoftwareFault alert with no reply sent.
    /// </summary>
    public override async Task HandleRequestMessage(byte[] payload)
    {
        Log.Information("Start processing request message.");

        string msgTxt = Encoding.UTF8.GetString(payload);
        
        Log.Debug("Processing message {MsgTxt}.", msgTxt);

        try
        {
            ConnectMessage? message = JsonSerializer.Deserialize<ConnectMessage>(msgTxt);
            Message responseMessage;
            switch (message!.Id)
            {
                case "InstallPackageFromFileStore":
                    {
                        // A null Resource or a missing Url yields null, which is handled by the
                        // empty-url branch below.
                        string? url = message.Resource is not null? JsonSerializer.Deserialize<UrlData>(message.Resource)?.Url: null;

                        if (string.IsNullOrEmpty(url))
                        {
                            Log.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", message.Id, message.From, message.TransactionId);
                            responseMessage = Error("Empty url found.");

                        }
                        else if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
                            || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                        {
                            Log.Error("string {Url} is not a valid url", url);
                            responseMessage = Error($"{url} is not valid url.");
                        }
                        else
                        {
                            List<string> urls = new() { url };
                            // The download runs in the background and is not awaited, so the
                            // "Downloading..." reply goes out at once and says nothing about the
                            // outcome.
                            _ = Task.Run(async () =>
                            {
                                Stopwatch sw = Stopwatch.StartNew();

                                Log.Debug("Starting File download for {DeviceId}", deviceId);

                                bool fail = await InstallFromUrl(urls, deviceId, manager.DownloadFileOptions).ConfigureAwait(false);

                                sw.Stop();

                                Log.Debug("File download completed for {DeviceId}. Result: {Failure}, Took: {Round}ms", deviceId, fail ? "Success" : "Failure", sw.TotalMilliseconds().Round(3));
                            });

                            responseMessage = Success("Downloading...");
                        }
                        break;
                    }
                case "FactoryReset":
                    {
                        // Replaces SensorState and recreates both timers, then tells the manager
                        // about the new state.
                        ResetToDefaults();
                        manager.StateUpdated(this);
                        responseMessage = Success("Rebooting...");
                        break;
                    }
                case "SimSensGetDeviceSystemInfo":
                    {
                        // The location is advanced first, so the returned info carries a fresh
                        // position.
                        UpdateLocation();
                        responseMessage = new ConnectMessage
                        {
                            Id = "SimSensInfo",
                            From = deviceId,
                            Resource = JsonSerializer.SerializeToNode(SensorState)
                        };
                        break;
                    }
                case "SimSensChangeSettings":
                    {
                        // The resource text must parse as an integer, which becomes the new
                        // period; a null Resource throws and ends in the SoftwareFault alert.
                        if (!Int32.TryParse(message.Resource!.ToString(), out var period))
                        {
                            Log.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", message.Id, message.From, message.TransactionId);

                            responseMessage = Error("Invalid data.");
                        }
                        else
                        {
                            var newState = new SimulatorSettings(period);
                            bool changed = ChangeDeviceSettings(newState, out string resultMessage);
                            // The manager is notified whether or not the change was accepted.
                            manager.StateUpdated(this);
                            if (!changed)
                            {
                                responseMessage = Error(resultMessage);
                            }
                            else
                            {
                                // Only the Settings part of the serialized state is returned,
                                // found by a recursive JSONPath search.
                                responseMessage = new ConnectMessage
                                {
                                    Id = "SimSensSettings",
                                    From = deviceId,
                                    Resource = JsonSerializer.SerializeToNode(SensorState)?.SelectToken($"$..Settings", false)
                                };
                            }
                        }
                        break;
                    }
                default:
                    {
                        string unknownMessage = $"Unknown message {message.Id}";

                        Log.Debug(unknownMessage);

                        responseMessage = Error(unknownMessage);
                        break;
                    }
            }

            // The response topic names both the requester and this device.
            string topic = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/response/json/{message.From}/{deviceId}");

            // Copy the transaction ID
            ((ConnectMessage)responseMessage).To = message.From;
            ((ConnectMessage)responseMessage).TransactionId = message.TransactionId;

            await Handler.PublishMessageAsync(responseMessage, topic).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error("Can't process message; Internal error {ExMessage}", ex.Message);

            // The alert is not awaited.
            _ = ProcessAlert(
                new ConnectAlert
                {
                    Id = "SoftwareFault",
                    Description = $"Internal error {ex.Message} processing the command",
                    Type = "Error",
                    Priority = 3
                }
            );
        }
    }

    /// <summary>
    /// Wraps the observation value in a SimSensState message with a new transaction ID and
    /// publishes it on this device's observations topic.
    /// </summary>
    protected override async Task SendObservationMessage<T>(Observation<T> observation)
    {
        Log.Information("Publish observation message {Observation}", observation);
        ConnectMessage cmessage = new ConnectMessage
        {
            Id = "SimSensState",
            From = deviceId,
            Resource = JsonSerializer.SerializeToNode(observation.Value),
            TransactionId = MQTTSimulator.GetTransactionId()
        };

        string topic = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/observations/json/{deviceId}");
        await Handler.PublishMessageAsync(cmessage, topic).ConfigureAwait(false);
    }

    /// <summary>
    /// Drains the battery by 10, clamped at 0, so 15 becomes 5 and 5 becomes 0. Signal strength is
    /// drawn from -90 to -61, because the upper bound of Next is exclusive. Temperature falls
    /// between 3.0 and 5.0 and humidity between 20.0 and 50.0, each rounded to one decimal.
    /// </summary>
    public void CycleUpdate()
    {
        if (SensorState.LastReadings.StateOfCharge >= 10)
        {
            SensorState.LastReadings.StateOfCharge -= 10;
        }
        else
        {
            SensorState.LastReadings.StateOfCharge = 0;
        }

        SensorState.LastReadings.SignalStrength = rand.Next(-90, -60);
        SensorState.LastReadings.Temperature = Math.Round(rand.NextDouble() * 2 + 3, 1, MidpointRounding.AwayFromZero);
        SensorState.LastReadings.Humidity = Math.Round(rand.NextDouble() * 30 + 20, 1, MidpointRounding.AwayFromZero);
        // The alert is sent on every update while the charge stays at 20 or below, not only once.
        if (SensorState.LastReadings.StateOfCharge <= 20)
        {
            _ = ProcessAlert(new ConnectAlert
            {
                Id = "LowBattery",
                Description = "Low battery",
                Type = "Warning",
                Priority = 2
            });
        }
    }

    public void StartNewCycle()
    {
        SensorState.LastReadings.StateOfCharge = 100;
    }

    public void ResetToDefaults()
    {
        SensorState = new SensorState();
        Initialize();
    }

    public override string GetIPAddress()
    {
        // No IP address is reported for the simulated device.
        return null;
    }

    protected override async Task ProcessAlert(Alert alert)
    {
        // Assumes every alert is a ConnectAlert; any other Alert type throws InvalidCastException.
        var cAlert = (ConnectAlert)alert;

        Log.Information("Publish alert message {ConnectAlertId}", cAlert.Id);

        ConnectMessage amessage = new ConnectMessage
        {
            Id = "SimSensAlert",
            From = deviceId,
            Resource = JsonSerializer.SerializeToNode(cAlert),
            TransactionId = MQTTSimulator.GetTransactionId()
        };
        string topic = GetTopicWithTenantIdCheck($"SOTICONNECT/clients/alerts/json/{deviceId}");
        await Handler.PublishMessageAsync(amessage, topic).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs on each cycleTimer tick. While cycleCounter is 0 to 3, each tick drains the battery and
    /// increments the counter; at 4 the battery is recharged and the counter reset. From a
    /// recharge, four ticks give 90, 80, 70, 60 and the fifth restores 100. Both observation sends
    /// are started without being awaited.
    /// </summary>
    internal void CycleTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        if (cycleCounter >= 4)
        {
            // Start a new cycle.
            StartNewCycle();
            cycleCounter = 0;
        }
        else
        {
            // Depreciate the battery lineraly during a cycle
            CycleUpdate();
            cycleCounter++;
        }
        Log.Information("State updated on cycle");
        SendObservationMessage(new Observation<LastReadings>
        {
            Value = SensorState.LastReadings
        });

        UpdateLocation();

        SendObservationMessage(new Observation<Common.Location>
        {
            Value = SensorState.Location
        });
    }

    internal bool ChangeDeviceSettings(SimulatorSettings newState, out string resultMessage)
    {
        // Validation is left to SensorState; resultMessage becomes the error text when it returns
        // false.
        return SensorState.TryUpdateSettings(newState, out resultMessage);
    }

    /// <summary>
    /// Needs MQTTConfig and the static config to be set already, since it reads TenantId,
    /// DeviceType and AlertsPeriod. It builds a fresh SensorState with default settings (10) and a
    /// random location.
    /// </summary>
    protected override void Initialize()
    {
        deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo
        {
            Id = deviceId,
            Type = config.DeviceType,
        });

        SensorState = new SensorState();

        // Default sensor state props
        SensorState.Info = new Info(deviceId, MQTTConfig!.TenantId);
        SensorState.LastReadings = new LastReadings();
        SensorState.Settings = new Model.Settings(10);
        SensorState.Location = new Common.Location(rand);

        // Config specified alerts period
        cycleTimer?.Dispose();
        // Period is AlertsPeriod seconds plus 200 ms, so an AlertsPeriod of 5 gives 5200 ms.
        cycleTimer = new System.Timers.Timer(config.AlertsPeriod * 1000 + 200);
        cycleTimer.Elapsed += CycleTimerElapsed;
        cycleTimer.Enabled = true;

        alertsTimer?.Dispose();
        // Ten times AlertsPeriod in seconds, so an AlertsPeriod of 5 gives 50000 ms.
        alertsTimer = new System.Timers.Timer(config.AlertsPeriod * 10000);
        alertsTimer.Elapsed += AlertsTimerElapsed;
        alertsTimer.Enabled = true;
    }

    protected override void Initialize(MQTTConfiguration configuration, MQTTSensorHandler handler)
    {
        // Handler and MQTTConfig are set before Initialize because it reads MQTTConfig.TenantId
        // and later publishes use Handler.
        Handler = handler;
        MQTTConfig = configuration;
        deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo
        {
            Id = deviceId,
            Type = config.DeviceType,
        });

        Initialize();

        // Runs after Initialize, so that on first use the location manager starts from the newly
        // created location.
        UpdateLocation();
    }

    /// <summary>
    /// Creates the location manager from the current location if none exists, then stores its next
    /// position in SensorState.
    /// </summary>
    public void UpdateLocation()
    {
        if (locationManager == null)
        {
            locationManager = new LocationManager(SensorState.Location, rand);
        }
        SensorState.Location = locationManager.UpdateLocation();
    }
}

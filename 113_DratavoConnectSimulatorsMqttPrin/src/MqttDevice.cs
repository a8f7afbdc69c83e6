using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Timers;
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.JsonExtensions;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Mqtt.Printers.Helpers;
using Dratavo.Connect.Simulators.Mqtt.Printers.Model;

namespace Dratavo.Connect.Simulators.Mqtt.Printers;

/// <summary>
/// The Mqtt device class - will handle the messages related to a client device.
/// </summary>
public class MqttDevice : IMqttSimulator
{ 
  /// <summary>
  /// Name of the simulator.
  /// </summary>
  [JsonIgnore]
  public const string NAME = "MqttPrinterSimulator"; 

   

  private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

  /// <summary>
  /// Used to manage the Printer State Status over time
  /// </summary>
  protected const int MaxCycles = 4;
  
  /// <summary>
  /// Printer state object.
  /// </summary>
  public PrinterState PrinterState { get; set; }

  /// <summary>
  /// Reference to settings static class
  /// </summary>
  private SimulatorSettingsHelper SettingsHelper { get; set; } = null!;
  
  private uint transactionBase;

  private MQTTHandler Handler = null!;
  private MQTTConfiguration Configuration = null!;
  private System.Timers.Timer cycleTimer = null!;
  private int cycleCounter;
  private System.Timers.Timer alertsTimer = null!;
  private System.Timers.Timer installTimer = null!;
  private JsonNode deviceToken = null!;
  private readonly Dictionary<TopicEnum, string> Topics = new()
  {
    { TopicEnum.Connected, "SOTICONNECT/clients/status/json"},
    { TopicEnum.Request, "SOTICONNECT/clients/request/json" },
    { TopicEnum.Response, "SOTICONNECT/clients/response/json" },
    { TopicEnum.Alert, "SOTICONNECT/clients/alerts/json" },
    { TopicEnum.Notification, "SOTICONNECT/clients/notify/json" }
  };

  /// <summary>
  /// The custom id identifying the tenant this simulator will use
  /// </summary>
  public string TenantId = "";
  private readonly object LockingObject = new();

  private SimulatorPersister persister = null!;
  private const string BatteryCharge = "SimBatteryChargeNotification";
  private const string LocationNotif = "SimLocationNotification";
  private const string ConnectedMessageId = "Connected";
  private const string DisconnectedMessageId = "Disconnected";
  private ConcurrentDictionary<string, List<string>> Observers = [];

  /// <summary>
  /// Device id to identify the Mqtt device.
  /// </summary>
  [JsonPropertyName("DeviceId")]
  [Dratavo.Connect.Simulators.Common.JsonExtensions.DisallowNull("DeviceId")]
  [JsonRequired]
  public string DeviceId { get; set; }

  /// <summary>
  /// Device type to identify the Mqtt device.
  /// </summary>
  private readonly string DeviceType = "DRATAVO@@MQTT-Mobile-Label-Printer@@1";

  /// <summary>
  /// Device's firmware version
  /// </summary>
  [JsonPropertyName("FirmwareVersion")]
  [Dratavo.Connect.Simulators.Common.JsonExtensions.DisallowNull("FirmwareVersion")]
  public string FirmwareVersion { get; set; } = "1.0";

  public MqttDevice()
  {
    DeviceId = Guid.NewGuid().ToString();
    PrinterState = new PrinterState();
    persister = new SimulatorPersister(DeviceId, NAME);
  }


  /// <summary>
  /// This constructor leaves PrinterState unset and does not generate an id. Initialize, which
  /// calls CreateDeviceState, has to run before anything reads PrinterState.
  /// </summary>
  [JsonConstructor]
  public MqttDevice(string deviceId)
  {
    DeviceId = deviceId;
    persister = new SimulatorPersister(deviceId, NAME);
  }
  /// <inheritdoc/>
  public string GetIId()
  {
    return DeviceId;
  }

  /// <inheritdoc/>
  public async Task<bool> Connect()
  {
    return Handler.Start();
  }

  /// <inheritdoc/>
  public bool IsConnected()
  {
    return Handler.IsConnected();
  }

  public bool IsDisconnecting()
  {
    return Handler.IsDisconnecting();
  }

  /// <inheritdoc/>
  public async Task<bool> Disconnect()
  {
    try
    {
      await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);
      return true;
    }
    catch (Exception)
    {
      // The log text says "connect", but this path is reached when the disconnect fails, and it
      // reports failure by returning false rather than by throwing.
      Logger.Error("Failed to connect mqtt client for device : {S}", DeviceId);
      return false;
    }
  }

  /// <inheritdoc/>
  public async Task SaveAsync()
  {
    await persister.SaveToFileAsync(this, false).ConfigureAwait(false);
  }

  /// <summary>
  /// Send alert
  /// </summary>
  public void SendAlert()
  {
    var message = AlertBuilder("LowBattery", "Low battery", "Warning");
    ProcessAlert(message!);
  }


  /// <summary>
  /// Get the device ip address from the state
  /// </summary>
  /// <returns></returns>
  public string GetIpAddress()
  {
    return PrinterState.Settings.Network.IP_Address;
  }

  /// <summary>
  /// Start connection with MQTT Server
  /// </summary>
  /// <returns></returns>
  public async Task<bool> StartAsync()
  {
    // The handler is started before the connect is awaited. Only the result of ConnectAsync is
    // returned.
    Handler.Start();
    return await Handler.ConnectAsync().ConfigureAwait(false);
  }

  /// <summary>
  /// Initialize the device
  /// </summary>
  /// <param name="configuration"></param>
  /// <param name="handler"></param>
  public void Initialize(MQTTConfiguration configuration, MQTTHandler handler)
  {
    // The handler and configuration must be set before CreateDeviceState, which reads
    // Configuration.Address and Port. The settings helper must also come before both token and
    // state creation.
    Handler = handler;
    Configuration = configuration;
    SettingsHelper = SimulatorSettingsHelper.GetInstance();
    CreateDeviceToken();
    CreateDeviceState();
  }

  /// <summary>
  /// Sends the alert payload over MQTT topic.
  /// </summary>
  /// <param name="alert">The alert instance</param>
  /// <returns></returns>
  public async Task ProcessAlert(Alert alert)
  {
    // The direct cast throws InvalidCastException if the alert is not a ConnectAlert.
    var payload = (ConnectAlert)alert!;
    Logger.Information("Publish alert message {ConnectAlertId}", payload.Id);
    var message = new ConnectMessage
    {
      Id = "SimAlert",
      From = DeviceId,
      Resource = JsonSerializer.SerializeToNode(payload),
      TransactionId = GetTransactionId()
    };

    var topic = GetTopic(TopicEnum.Alert);

    await Handler.PublishMessageAsync(message, topic!, false).ConfigureAwait(false);
  }

  /// <summary>
  /// Cleanup the resources when the device is being removed from the app
  /// </summary>
  public void Close()
  {
    alertsTimer.Dispose();
    cycleTimer.Dispose();
  }

  /// <summary>
  /// Get mqtt topic depending on the topic enum.
  /// </summary>
  /// <param name="topic">Topicenum</param>
  /// <param name="topicParameter">This is a segment of topic that is unknown</param>
  /// <returns></returns>
  public string? GetTopic(TopicEnum topic, string topicParameter = "")
  {

    // Every value in TopicEnum that is shown is handled, so null is returned only for values
    // outside these five.
    switch (topic)
    {
      //clients/status/deviceId
      case TopicEnum.Connected:
        return GetTopicWithTenantIdCheck(Topics[topic] + "/" + DeviceId);

      //clients/response/clientId/deviceId - the topicParameter should be the client id
      case TopicEnum.Response:
        return GetTopicWithTenantIdCheck($"{Topics[topic]}/{topicParameter}/{DeviceId}");

      //clients/alerts/deviceId
      case TopicEnum.Alert:
        return GetTopicWithTenantIdCheck(Topics[topic] + "/" + DeviceId);

      //clients/notify/clientId/deviceId - the topicParameter should be the client id
      case TopicEnum.Notification:
        return GetTopicWithTenantIdCheck($"{Topics[topic]}/{topicParameter}/{DeviceId}");

      //clients/request/deviceId
      case TopicEnum.Request:
        return GetTopicWithTenantIdCheck(Topics[TopicEnum.Request] + "/" + DeviceId);
    }

    return null;
  }

  private string GetTopicWithTenantIdCheck(string topic)
  {
    // A whitespace-only TenantId counts as no tenant, so the topic is left unprefixed.
    if (!string.IsNullOrWhiteSpace(TenantId))
    {
      return TenantId + "/" + topic;
    }

    return topic;
  }

  /// <summary>
  /// Handles inbound request messages for the device and publishes the response back to the sender.
  /// </summary>
  /// <param name="payload"></param>
  [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
  [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
  public async Task HandleRequestMessage(byte[] payload)
  {
    Logger.Information("Start processing request message.");

    try
    {
      var jsonString = Encoding.UTF8.GetString(payload);
      Logger.Debug("Processing message {MsgTxt}.", jsonString);

      var msg = JsonSerializer.Deserialize<ConnectMessage>(jsonString)!;
      Message response = new ConnectMessage();

      //Simulate Possible Errors by Action declared in simulator ui
      if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.Id))
      {
        Logger.Information("Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
        //just return after set action to timeout mode
        return;
      }

      // A simulated error short-circuits every command, including observer management, and is
      // answered before the switch runs.
      if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.Id))
      {
        response = (ConnectMessage)Error(msg.Id + " action fail Simulated");
        await BuildAndSendResponse(msg.From, msg.TransactionId, response).ConfigureAwait(false);
        return;
      }
      
      var requestCommand = msg.Id;
      switch (requestCommand)
      {
        case "ObserveBatteryCharge":
          // The observer lists are plain List<string> values inside a ConcurrentDictionary. The
          // dictionary is thread-safe, but adding to or removing from a list is not guarded
          // against concurrent enumeration in SendObservationMessageAsync. The Contains check
          // keeps a sender from being registered twice.
          if (Observers.TryGetValue(BatteryCharge, out var observersB))
          {
            if (!observersB.Contains(msg.From))
            {
              observersB.Add(msg.From);
            }
          }
          else
          {
            observersB = [msg.From];
            Observers[BatteryCharge] = observersB;
          }

          response = (ConnectMessage)Success("Observer Added");
          break;

        case "CancelObserveBatteryCharge":
          if (Observers.TryGetValue(BatteryCharge, out var observers1))
          {
            // Cancelling returns Success even when the sender was not in the list. Error is
            // returned only when nobody has ever observed this notification.
            observers1.Remove(msg.From);
            response = (ConnectMessage)Success("Observer Removed");
          }
          else
          {
            response = (ConnectMessage)Error("Observer not found");
          }

          break;

        case "ObserveLocation":
          if (Observers.TryGetValue(LocationNotif, out var observersL))
          {
            if (!observersL.Contains(msg.From))
            {
              observersL.Add(msg.From);
            }
          }
          else
          {
            observersL = [msg.From];
            Observers[LocationNotif] = observersL;
          }

          response = (ConnectMessage)Success("Observer Added");
          break;

        case "CancelObserveLocation":
          if (Observers.TryGetValue(LocationNotif, out var observers2))
          {
            observers2.Remove(msg.From);
            response = (ConnectMessage)Success("Observer Removed");
          }
          else
          {
            response = (ConnectMessage)Error("Observer not found");
          }

          break;

        case "InstallPackage":
          var package = msg.Resource?.Deserialize<Package>();
          // The configured failure-with-alert check runs before the payload null check, so it
          // forces failure even for an empty payload.
          if (SettingsHelper.ErrorSimulationOptions.IsFailureWithtAlert(msg.Id))
          {
            var alert = AlertBuilder("InstallPackageFailure", "Install package failed", "Alert");
            await ProcessAlert(alert!);
            response = (ConnectMessage)Error("Install package failed");
            break;
          }

          if (package == null)
          {
            Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
            response = (ConnectMessage)Error("No package data is found.");
            var alert = AlertBuilder("InstallPackageFailure", "Install package failed", "Alert");
            await ProcessAlert(alert!);
            break;
          }

          // Install can start the install timer, and for a "Firmware Update" package it bumps
          // FirmwareVersion immediately, before the success alert is sent.
          var success = Install(package, out var resultMessage);
          response = (ConnectMessage)(success ? Success(resultMessage) : Error(resultMessage));
          if (success)
          {
            var alert = AlertBuilder("InstallPackageSuccess", "sucessfully installed package", "Alert"); ;
            await ProcessAlert(alert!).ConfigureAwait(false);
          }

          break;

        case "InstallPackageFromFileStore":

          response = await DownloadFirmwareAsync(msg).ConfigureAwait(false);
          break;

        case "PrintTestPage":
          response = (ConnectMessage)Success("Printing...");
          break;

        case "Reboot":
          response = (ConnectMessage)Success("Rebooting...");
          break;

        case "FactoryReset":
          response = (ConnectMessage)Success("Rebooting.");
          break;

        case "DRATAVOGetLogFile":
          var separator = " ";
          var lines = new[]
          {
            DateTimeOffset.UtcNow.ToStringISO(),
            "Some Test Log Data:",
            FakeDataHelper.GenerateStringOfLength(32 * 1024, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"),
            "---END-OF-LOG---",
          };
          var fileContent = string.Join(separator, lines);
          response = new ConnectMessage
          {
            Id = "DRATAVOLogFile",
            From = DeviceId,
            Resource = JsonSerializer.SerializeToNode(new DataFileType
            {
              Content = fileContent,
              ContentLength = fileContent.Length,
              ContentName = "most_recent_log.txt",
              ContentType = "text/plain",
            })
          };
          break;

        case "GetPrinterState":
          // The location is refreshed from the location manager before the state is serialized, so
          // every GetPrinterState call may return a new position.
          UpdateLocation();
          response = new ConnectMessage
          {
            Id = "SimPrinterState",
            From = DeviceId,
            Resource = JsonNode.Parse(MessageSerializer<PrinterState>.SerializeToJson(PrinterState))
          };

          break;

        case "SimChangePrinterSettings":
          response = ChangePrinterSettings(msg);
          break;

        case "SimChangeLocation":
          var location = msg.Resource?.Deserialize<Location>(new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
          if (location == null)
          {
            Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
            response = (ConnectMessage)Error("No new state data is found.");
            break;
          }

          var locationChanged = ChangeDeviceLocation(location, out var message);

          // On success the reply is the Settings subtree, found by recursive JSONPath, and not the
          // location that was changed.
          response = !locationChanged ? (ConnectMessage)Error(message) : new ConnectMessage
          {
            Id = "SimPrinterSettings",
            From = DeviceId,
            Resource = JsonSerializer.SerializeToNode(PrinterState)?.SelectToken("$..Settings"),
          };
          break;
        case "MqttPrinterWLANCertFromUrl":
          response = await DownloadWifiCertificatesAsync(msg).ConfigureAwait(false);
          break;
        default:
          var resultMsg = "Unknown message " + msg.Id;
          Logger.Debug(resultMsg);
          response = (ConnectMessage)Error(resultMsg);
          break;
      }

      //Send response
      await BuildAndSendResponse(msg.From, msg.TransactionId, response).ConfigureAwait(false);
    }
    catch (Exception e)
    {
      // On any processing failure no response is published to the requester, and only a
      // SoftwareFault alert goes out on the alert topic.
      Logger.Error("Can't process message; Internal error {ExMessage}", e.Message);
      var errorAlert = AlertBuilder("SoftwareFault", "Internal error " + e.Message + " processing the command", "Error");
      await ProcessAlert(errorAlert);
    }
  }

  private async Task BuildAndSendResponse(string from, string tid, Message responseMessage)
  {
    //prepare the topic
    var topic = GetTopicWithTenantIdCheck($"{Topics[TopicEnum.Response]}/{from}/{DeviceId}");

    //Set the to to identify who this message is to.
    ((ConnectMessage)responseMessage).To = from;
    ((ConnectMessage)responseMessage).TransactionId = tid;

    //Send message
    await Handler.PublishMessageAsync(responseMessage, topic, false).ConfigureAwait(false);
  }

  /// <summary>
  /// Alert system that creates error conditions and attempts to notice low battery window from 20-100%. Also indicates ribbon running low.
  /// </summary>
  [SuppressMessage("ReSharper", "ComplexConditionExpression")]
  public void SendDeviceErrorConditionAlert()
  {
    //Flip-flop between the two values
    PrinterState.Battery.StateOfCharge = PrinterState.Battery.StateOfCharge is 100 ? 20 : 100;

    //Battery algorithm
    PrinterState.Battery.Status = PrinterState.Battery.StateOfCharge == 100 ? "Charging" : "Discharging";

    //Ribbon algorithm
    PrinterState.GeneralInfo.LabelCounter += 100;

    //Reset as printer has temporally run out
    if (PrinterState.GeneralInfo.LabelCounter == 100000)
    {
      // If the printer accidentally cuts the label (please reset the count)
      PrinterState.GeneralInfo.LabelCounter = 1000;
    }

    //Alert send off
    CycleAlertSender(DateTime.Now);
  }

  /// <summary>
  /// Sends Alerts based on certain conditions.
  /// </summary>
  /// <param name="alertTime">Timestamp defined by alert expected timeframe</param>
  public void CycleAlertSender(DateTime alertTime)
  {
    // Low Battery - Based on current state of charge an alert will be sent off if the battery is low or cleared.
    var connectAlert = new ConnectAlert();

    // A charge of exactly 100 reports BatteryFull, 20 or below reports LowBattery, and anything in
    // between reports LowBatteryClear. One battery alert is always sent per call.
    if (PrinterState.Battery.StateOfCharge is 100)
    {
      connectAlert = new ConnectAlert { Id = "BatteryFull", 
        Description = "Low battery cleared", 
        Type = "Warning", 
        Priority = 2, 
        Timestamp = alertTime };
      
      ProcessAlert(connectAlert);
    }
    else if (PrinterState.Battery.StateOfCharge <= 20)
    {
      connectAlert = new ConnectAlert { Id = "LowBattery", 
        Description = "Low battery", 
        Type = "Warning", 
        Priority = 2, 
        Timestamp = alertTime };

      ProcessAlert(connectAlert);
    }
    else
    {
      connectAlert = new ConnectAlert { Id = "LowBatteryClear", 
        Description = "Low battery cleared", 
        Type = "Warning", 
        Priority = 2, 
        Timestamp = alertTime };

      ProcessAlert(connectAlert);
    }

    // Ribbon Status - Based on code below, an alert will be sent off if the ribbon is close to running out based on fake ratio.
    if (PrinterState.GeneralInfo.LabelCounter > 99000)
    {
      connectAlert = new ConnectAlert { Id = "RibbonNearEnd", 
        Description = "Ribbon Near End", 
        Type = "Warning", 
        Priority = 2, 
        Timestamp = DateTime.Now };

      ProcessAlert(connectAlert);
    }
  }

  /// <summary>
  /// An Alert Builder that allows to construct various layouts of alert data and return for transfer.
  /// </summary>
  /// <param name="alertId">Alert identifier name</param>
  /// <param name="alertDesctiption">Alert name</param>
  /// <param name="type">Alert Type(e.g. error,warning,info)</param>
  /// <returns></returns>
  protected ConnectAlert? AlertBuilder(string alertId, string alertDesctiption, string type)
  {
    var alert = new ConnectAlert
    {
      Id = alertId,
      Description = alertDesctiption,
      Type = type,
      Priority = 5,
      Timestamp = DateTime.Now
    };

    return alert;
  }

  /// <summary>
  /// Message Error packaging for sending error messages and parameters.
  /// </summary>
  /// <param name="description">Errpr description</param>
  /// <returns></returns>
  protected Message Error(string description)
  {
    return new ConnectMessage
    {
      Id = "Error",
      From = DeviceId,
      Resource = description
    };
  }

  /// <summary>
  /// Message Success packaging for sending error messages and parameters.
  /// </summary>
  /// <param name="description">Success description</param>
  /// <returns></returns>
  protected Message Success(string description)
  {
    return new ConnectMessage
    {
      Id = "Success",
      From = DeviceId,
      Resource = description
    };
  }

  /// <summary>
  /// Builds the serialized connection state message of the device
  /// </summary>
  /// <param name="isLwt">True for the last will (disconnected) message, false for the connected message.</param>
  public string GetConnectionStateMessage(bool isLwt)
  {
    //has to be same for all the child classes
    return JsonSerializer.Serialize(new ConnectMessage
    {
      Id = isLwt ? DisconnectedMessageId : ConnectedMessageId,
      From = DeviceId,
      TransactionId = GetTransactionId(),
      Resource = isLwt ? null : deviceToken
    }, new JsonSerializerOptions
    {
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    });
  }

  /// <summary>
  /// Creates a transaction id.
  /// </summary>
  /// <returns>Transaction ID</returns>
  private string GetTransactionId()
  {
    lock (LockingObject)
    {
      // The check runs before the increment, so 16777216 is still handed out once before the wrap.
      // The range used is therefore 0 to 16777216.
      if (transactionBase > 16777215)
        transactionBase = 0;
      // The counter wraps to 0 once it passes 16777215 (0xFFFFFF), and the result always has the
      // top bit set. Example: a base of 5 gives 0x80000005, which is "2147483653". The lock keeps
      // the read, the increment and the reset atomic across timer threads and request handlers.
      return (transactionBase++ | 0x80000000).ToString();
    }
  }

  /// <summary>
  /// Creates a new device tocken for initialisation
  /// </summary>
  private void CreateDeviceToken()
  {
    deviceToken = JsonSerializer.SerializeToNode(new DeviceInfo
    {
      Id = DeviceId,
      Type = DeviceType
    })!;
  }

  /// <summary>
  /// Creates and returns device state for printers to be used in various calls.
  /// </summary>
  private void CreateDeviceState()
  {
    PrinterState = new PrinterState();

    PrinterState.GeneralInfo = new Info(DeviceId, DeviceType, FirmwareVersion);

    PrinterState.Battery = new Battery();

    PrinterState.Settings = new Settings()
    {
      Bluetooth = new Bluetooth() { Name = "Printer " + DeviceId },
      Network = new Network(),
      MediaHandling = new MediaHandling(),
      PrintControl = new PrintControl(),
      Wifi = new Wifi(),
      SystemSettings = new SystemSettings
      {
        MqttServerAddr = Configuration.Address,
        MqttServerPort = Configuration.Port
      }
    };

    PrinterState.Settings.Network.Fqdn = SettingsHelper.NetworkManager.GetFQDN();
    PrinterState.Settings.Network.IP_Address = SettingsHelper.NetworkManager.GetIpAddress();
    // A null port from the network manager is stored as 0.
    PrinterState.Settings.Network.Port = SettingsHelper.NetworkManager.Port ?? 0;

    Logger.Debug("Device {S} has ip: {NetworkIpAddress} and fqdn: {NetworkFqdn}", DeviceId, PrinterState.Settings.Network.IP_Address, PrinterState.Settings.Network.Fqdn);

    UpdateLocation();

    PrinterState.folder = new List<FolderFile>();
  }

  /// <summary>
  /// Update the device location based on getting the location from simulator manager
  /// </summary>
  public void UpdateLocation()
  {
    PrinterState.Location = SettingsHelper.LocationManager.UpdateLocation();
  }

  private Message ChangePrinterSettings(ConnectMessage msg)
  {
    if (msg.Resource == null)
    {
      Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
      return Error("No new state data is found.");
    }

    // The whole Settings object is replaced rather than edited in place, so any earlier references
    // to the old Settings become stale.
    PrinterState.Settings = PatchSettingsWithJsonNode(msg.Resource);
    return new ConnectMessage
    {
      Id = "SimPrinterSettings",
      From = DeviceId,
      Resource = JsonSerializer.SerializeToNode(PrinterState)?.SelectToken("$..Settings")
    };
  }

  private Settings PatchSettingsWithJsonNode(JsonNode newObjectJsonNode)
  {
    // The current settings are serialized first so the patch only overwrites the keys it names.
    // The merged tree is then deserialized back into a fresh Settings instance.
    var JSONPatchedSettingsJsonNode = JsonSerializer.SerializeToNode(PrinterState.Settings);
    MergeJsonNode(JSONPatchedSettingsJsonNode, newObjectJsonNode);
    return JsonSerializer.Deserialize<Settings>(JSONPatchedSettingsJsonNode, new JsonSerializerOptions
    {
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    })!;
  }

  private void MergeJsonNode(JsonNode? originalSetting, JsonNode? newSetting)
  {
    if (originalSetting is null || newSetting is null)
    {
      return;
    }

    // AsObject throws if the patch root is not a JSON object. HandleRequestMessage catches that
    // and reports it as a SoftwareFault alert, with no response sent.
    var newObj = newSetting.AsObject();
    foreach (var property in newObj)
    {
      var propertyValue = property.Value;
      var propertyKey = property.Key;
      if (propertyValue is JsonObject)
      {
        // Nested objects are merged key by key, so sibling settings that the patch leaves out are
        // kept. If the original has no such key, the indexer returns null and the whole subtree is
        // silently dropped rather than added.
        MergeJsonNode(originalSetting[propertyKey], propertyValue);
      }
      else
      {
        // Arrays and scalar values replace the original value wholesale, and a JSON null in the
        // patch overwrites the field with null. DeepClone is required because a JsonNode can
        // belong to only one parent, so reusing the node from the patch would throw.
        originalSetting[propertyKey] = propertyValue?.DeepClone();
      }
    }
  }

  private bool ChangeDeviceLocation(Location location, out string resultMessage)
  {
    return PrinterState.UpdateLocation(location, out resultMessage);
  }

  private async Task SendObservationMessageAsync<T>(Observation<T> observation)
  {
    Logger.Information("Publish observation message {ObservationId} to observers", observation.Id);
    if (!Observers.TryGetValue(observation.Id, out var observers))
    {
      Logger.Debug("No observers for observation {ObservationId}", observation.Id);
      return;
    }

    var msg = new ConnectMessage
    {
      Id = observation.Id,
      From = DeviceId,
      Resource = JsonSerializer.SerializeToNode(observation.Value),
      TransactionId = GetTransactionId()
    };

    // A single message instance is reused, and To is mutated for each observer. The await makes
    // sure each publish completes before To changes.
    foreach (var observer in observers)
    {
      // Notifications go to a per-observer topic keyed by the client id that asked to observe.
      var topic = GetTopicWithTenantIdCheck($"{Topics[TopicEnum.Notification]}/{observer}/{DeviceId}");
      msg.To = observer;
      await Handler.PublishMessageAsync(msg, topic, false).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Initialize the alert system which generates events on set intervals; chargeing, error and installation to trigger fake alerts.
  /// </summary>
  /// <param name="alertsEnabled">Boolean indicator for swith status of system</param>
  /// <param name="alertsPeriod">Int that indicates periods</param>
  public void InitializeAlerts(bool alertsEnabled, int alertsPeriod)
  {
    // All periods are in seconds and converted to milliseconds. The cycle runs at 3x the period
    // and install at 2x, with 200 ms added to each so they do not fire on the same tick as the
    // alerts timer. Example: a period of 10 gives 30200, 10000 and 20200 ms.
    cycleTimer = new System.Timers.Timer(alertsPeriod * 3 * 1000 + 200);
    cycleTimer.Elapsed += CycleTimerElapsed;

    alertsTimer = new System.Timers.Timer(alertsPeriod * 1000);
    alertsTimer.Elapsed += AlertsTimerElapsed;

    installTimer = new System.Timers.Timer(alertsPeriod * 2 * 1000 + 200);
    installTimer.Elapsed += InstallTimerElapsed;
    // The install timer is only ever enabled by Install. When alerts are disabled, the timers are
    // still created, which lets Close dispose them without null checks.
    if (alertsEnabled)
    {
      cycleTimer.Enabled = true;
      alertsTimer.Enabled = true;
    }
  }

  internal void CycleTimerElapsed(object? sender, ElapsedEventArgs e)
  {
    // A cycle runs CycleUpdate while the counter is 0 through MaxCycles, which is five updates
    // dropping 20 points each, and then recharges on the sixth tick. Starting at 100, the charge
    // goes 80, 60, 40, 20, 0, and then returns to 100.
    if (cycleCounter > MaxCycles)
    {
      StartNewCycle();
      cycleCounter = 0;
    }
    else
    {
      CycleUpdate();
      cycleCounter += 1;
    }

    Logger.Information("State updated on cycle");
    // These sends are not awaited, so the timer callback returns before publishing finishes. Any
    // exception they raise is not observed here.
    SendObservationMessageAsync(new Observation<int> { Id = BatteryCharge, Value = PrinterState.Battery.StateOfCharge });
    UpdateLocation();
    SendObservationMessageAsync(new Observation<Location> { Id = LocationNotif, Value = PrinterState.Location });
  }

  /// <summary>
  /// Basic function that takes away from battery in state. A check also can process an alert based on 
  /// </summary>
  public void CycleUpdate()
  {
    // This can drive the charge below zero if CycleUpdate is called more than five times without
    // StartNewCycle in between.
    PrinterState.Battery.StateOfCharge -= 20;
    PrinterState.Battery.Status = "Discharging";

    //Ribbon algorithm
    PrinterState.GeneralInfo.LabelCounter += 100;

    //Reset as printer has temporally run out
    if (PrinterState.GeneralInfo.LabelCounter == 100000)
    {
      // If the printer accidentally cuts the label (please reset the count)
      PrinterState.GeneralInfo.LabelCounter = 1000;
    }

    //Send Alert for low battery
    if (PrinterState.Battery.StateOfCharge <= 20)
    {
      var alert = AlertBuilder("LowBattery", "Low battery", "Warning");
      ProcessAlert(alert!);
    }

    //Send Alert for ribbon low
    if (PrinterState.GeneralInfo.LabelCounter > 99000)
    {
      var alert = AlertBuilder("RibbonNearEnd", "Ribbon Near End", "Warning");
      ProcessAlert(alert!);
    }
  }

  /// <summary>
  /// Simple charging function to reset the state to 100% and allow cycling to occur again. 
  /// </summary>
  public void StartNewCycle()
  {
    PrinterState.Battery.StateOfCharge = 100;
    PrinterState.Battery.Status = "Charging";
  }

  /// <summary>
  /// Internal timer for triggering internal errors and sending to central system while resetting alerts timer
  /// </summary>
  /// <param name="sender">Inherited</param>
  /// <param name="e">Inherited</param>
  [SuppressMessage("ReSharper", "UnusedParameter.Local")]
  internal protected void AlertsTimerElapsed(object? sender, ElapsedEventArgs e)
  {
    ProcessAlert(new ConnectAlert
    {
      Id = "Internal Error",
      Description = "Internal Error",
      Type = "Error",
      Priority = 2,
      Timestamp = DateTime.Now
    });
  }

  /// <summary>
  /// Internal timer for installation of new packages on the current device instance
  /// </summary>
  /// <param name="sender">Inherited</param>
  /// <param name="e">Inherited</param>
  [SuppressMessage("ReSharper", "UnusedParameter.Local")]
  internal void InstallTimerElapsed(object? sender, ElapsedEventArgs e)
  {
    // When the install alert fires, the periodic internal-error alerts stop for good. Nothing
    // shown here turns alertsTimer back on.
    alertsTimer.Enabled = false;
    //Send installation alert upon firing time
    var alert = AlertBuilder("Installation", "Installation success", "Info");
    ProcessAlert(alert!);
  }

  /// <summary>
  /// Dummy Install function to simulate the installation of a package over a period of time
  /// </summary>
  /// <param name="package">Package to install</param>
  /// <param name="msg">resulting message to print</param>
  /// <returns></returns>
  private bool Install(Package package, out string msg)
  {
    //limit set to 100mb
    if (package.File.Size > 100000000)
    {
      msg = $"Package {package.File.Name} is too large; {package.File.Size} byte";
      Logger.Error(msg);
      return false;
    }

    if (package.Type == "Firmware Update")
    {
      UpdateFirmwareVersion();
    }

    msg = package.Type + " Installation started";

    //begin install for 2 cycles
    installTimer.AutoReset = false;
    installTimer.Enabled = true;
    return true;
  }

  /// <summary>
  /// Similation of updating firmware (or could be through install, depends on known driver expectations). Allow to be overrun by inherited child class.
  /// </summary>
  public virtual void UpdateFirmwareVersion()
  {
    // Parsing uses the current culture. A version like "1.0" can fail or misparse under cultures
    // that use a comma as the decimal separator, and in that case the version stays unchanged.
    if (!float.TryParse(FirmwareVersion, out var version))
    {
      Logger.Error("Could not parse firmware version");
      return;
    }
    
    //rudimentary count; can increase to whatever otherwise can override function to make more sense - dependent in client
    FirmwareVersion = (version + 1.0).ToString();
    PrinterState.GeneralInfo.Version = FirmwareVersion;
  }

  private async Task<Message> DownloadFirmwareAsync(ConnectMessage msg)
  {
    var urlData = msg.Resource?.Deserialize<UrlData>();
    var url = urlData?.Url;
    // A missing resource, a missing Url field and an empty string are all treated the same way,
    // with an Error response plus a failure alert.
    if (string.IsNullOrEmpty(url))
    {
      Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
      var response = Error("Empty url found.");
      var alertIsEmpty = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
      await ProcessAlert(alertIsEmpty!);
      return response;
    }

    else if (FileDownloadHelper.IsValidUrl(url))
    {
      var urls = new List<string> { url };
      //fire and forget
      _ = Task.Run(async () =>
      {
        var sw = Stopwatch.StartNew();
        Logger.Information("Starting File download for {S}", DeviceId);
        var success = await FileDownloadHelper.InstallFromUrl(urls, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id).ConfigureAwait(false);
        sw.Stop();
        Logger.Information("File download completed for {S}. Result: {Failure}, Took: {Round}ms", DeviceId, success ? "Success" : "Failure", sw.TotalMilliseconds().Round(3));

        if (success)
        {
          var alertIsSuccess = AlertBuilder("InstallPackagefromFilestoreSuccess", "Succesfully installed package from filestore", "Alert");
          await ProcessAlert(alertIsSuccess!);
        }
        else
        {
          var alertIsFailure = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
          await ProcessAlert(alertIsFailure!);
        }
      });

      return Success("Downloading...");
    }
    else
    {
      Logger.Error("string {Url} is not a valid url", url);
      var response = Error(url + " is not valid url.");
      var alert = AlertBuilder("InstallPackagefromFilestoreFailure", "Install package from filestore failed", "Alert");
      await ProcessAlert(alert!);
      return response;
    }
  }

  private async Task<Message> DownloadWifiCertificatesAsync(ConnectMessage msg)
  {
    var wifiData = msg.Resource;
    if (wifiData is null)
    {
      Logger.Error("Empty payload for message {MsgId}, from {MsgFrom} transaction {MsgTransactionId}", msg.Id, msg.From, msg.TransactionId);
      return (ConnectMessage)Error("Empty url found.");
    }

    var started = false;
    try
    {
      // The root and client certificates are started independently in this order. If starting the
      // client download fails, the root download may already be running even though an Error is
      // returned.
      if (wifiData["CaCrt"] is not null)
      {
        started = true;
        FileDownloadHelper.DownloadRootCertificate(wifiData["CaCrt"]?.ToString(), SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id, HandleWifiRootCertificateUpdateResultAsync, DeviceId);
      }
    }
    catch (ArgumentException ex)
    {
      Logger.Error("Failed to start downloads: {ExMessage}", ex.Message);
      return (ConnectMessage)Error(ex.Message);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Failed to start downloads");
      return (ConnectMessage)Error(ex.Message);
    }

    try
    {
      // Either a certificate or a key alone is enough to start the client download. The helper
      // receives null for whichever one is missing.
      if (wifiData["ClientCrt"] is not null || wifiData["ClientKey"] is not null)
      {
        started = true;
        FileDownloadHelper.DownloadClientCertificate(wifiData["ClientCrt"]?.ToString(), wifiData["ClientKey"]?.ToString(), SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msg.Id, HandleWifiClientCertificateUpdateResultAsync, DeviceId);
      }
    }
    catch (ArgumentException ex)
    {
      Logger.Error("Failed to start downloads: {ExMessage}", ex.Message);
      return (ConnectMessage)Error(ex.Message);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Failed to start downloads");
      return (ConnectMessage)Error(ex.Message);
    }

    // An Error is returned only when the payload contained none of CaCrt, ClientCrt or ClientKey.
    // Download outcomes arrive later as alerts through the callbacks.
    if (!started)
    {
      return (ConnectMessage)Error("No certificates provided");
    }

    return Success("Starting downloads...");
  }
  private async Task HandleWifiRootCertificateUpdateResultAsync(bool result)
  {
    ConnectAlert? alert = null;
    if (result)
    {
      alert = AlertBuilder("WifiRootCertificateDownloadSuccess", "Successfully downloaded wifi root certificate", "Alert");
      await ProcessAlert(alert!);
      return;
    }

    alert = AlertBuilder("WifiRootCertificateDownloadFailure", "Failed to downloaded wifi root certificate", "Alert");
    await ProcessAlert(alert!);
  }

  private async Task HandleWifiClientCertificateUpdateResultAsync(bool result)
  {
    ConnectAlert? alert = null;
    if (result)
    {
      alert = AlertBuilder("WifiClientCertificateDownloadSuccess", "Successfully downloaded wifi client certificate", "Alert");
      await ProcessAlert(alert!);
      return;
    }

    alert = AlertBuilder("WifiClientCertificateDownloadFailure", "Failed to downloaded wifi client certificate", "Alert");
    await ProcessAlert(alert!);
  }

  /// <summary>
  /// Sets ip address for printer network
  /// </summary>
  /// <param name="ipAddress">String for IP address.</param>
  /// <returns></returns>
  public bool SetIpAddress(string ipAddress)
  {
    PrinterState.Settings.Network.IP_Address = ipAddress;
    return true;
  }

  /// <summary>
  /// Sets Delay of printer (im seconds)
  /// </summary>
  /// <param name="delay">Number in seconds of reset delay.</param>
  public void SetDelay(int delay)
  {
    SettingsHelper.ErrorSimulationOptions.DelayMs = delay;
  }

  /// <summary>
  /// Toggles the fail state from on to off.
  /// </summary>
  public void ToggleFail()
  {
    SettingsHelper.ErrorSimulationOptions.Fail = !SettingsHelper.ErrorSimulationOptions.Fail;
  }
}

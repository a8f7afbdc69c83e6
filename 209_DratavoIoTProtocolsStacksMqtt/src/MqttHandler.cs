/*
 * Connects to an MQTT broker and passes data both ways between the broker and the connection
 * handler inherited from MessageHandler. Control messages go through ProcessConnectMessages to
 * registration, health checks, certificate handling or device commands. Publishes received on
 * subscribed topics are matched to subscription definitions, turned into Input messages and
 * forwarded through ConnectionHandler.ProcessMessage. Registration stores the settings, connects a
 * root client plus optional shared-subscription clients, subscribes to auto topics and publishes a
 * presence message. Init should run before Start, because it creates the one-minute reconnect
 * timer that retries dropped clients from waitingToReconnectClients until the attempt counter
 * passes 60.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.DataTypes;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions;
using Dratavo.IoT.Protocols.Stacks.Mqtt.PayloadParser;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

#nullable enable annotations
#nullable disable warnings

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

public class MqttHandler : MessageHandler
{
    private const int ReconnectWindow = 60;
    private const int MaxRetryCount = 60;
    /// <summary>
    /// Connected clients in the order they were created. Index 0 is the root client, which every
    /// publish, retained subscription and async wrapper uses, so those paths need at least one
    /// successful connection. Close disconnects the clients but leaves them in the list.
    /// </summary>
    private readonly List<MqttClient> mqttClients = new List<MqttClient>();
    /// <summary>
    /// Clients waiting for the reconnect timer, keyed by client id. A second disconnect of the same
    /// id overwrites the entry, so each client is queued at most once.
    /// </summary>
    private readonly ConcurrentDictionary<string, MqttClient> waitingToReconnectClients = new ConcurrentDictionary<string, MqttClient>();
    /// <summary>
    /// Persists StateObject.Storage. LoadStoredData reads it and StoreSettings writes it.
    /// </summary>
    private MqttStore? mqttStore;
    /// <summary>
    /// Counts reconnect requests since the last successful connect. It is shared by all clients:
    /// ClientConnClosed increments it and any successful Connect resets it to 0.
    /// </summary>
    private int attempts;
    /// <summary>
    /// Joined to a topic with a slash to form an MQTT shared subscription, so the broker hands each
    /// message to one member of the group instead of to every client.
    /// </summary>
    private const string SharedSubTopicPrefix = "$share/DRATAVOConnectMQTTPAGroup";
    /// <summary>
    /// Equals the number of extra shared-subscription clients that CreateAndConnectMqttClients
    /// creates.
    /// </summary>
    private const int SharedSubGroupSize = 6;
    /// <summary>
    /// Set by Close and cleared after a successful RegisterAPI. While it is true, ClientConnClosed
    /// queues no reconnects.
    /// </summary>
    private bool stop;
    /// <summary>
    /// Created in Init with a 60 000 ms interval. A successful Connect stops it, and
    /// ClientConnClosed or ReconnectOnTimedEvent restarts it while clients remain queued.
    /// </summary>
    private Timer? reconnectTimer;
    /// <summary>
    /// Message ids that ProcessConnectMessages compares before looking up any API definitions.
    /// HealthState is the message id of the health reply.
    /// </summary>
    protected const string GetHealthState = "GetHealthState";
    protected const string HealthState = "HealthState";
    protected const string DeployCert = "DeployCertificate";
    protected const string ActivateCert = "ActivateCertificate";
    protected const string CancelActivateCert = "CancelCertificateActivation";

    /// <summary>
    /// Known device ids mapped to their device type. PrepareNewDevicesMessage adds entries, a
    /// Disconnect notification removes one, and GetMessageFromNotification drops notifications for
    /// devices that are not in it.
    /// </summary>
    private ConcurrentDictionary<string, string?> Devices { get; } = new ConcurrentDictionary<string, string?>();
    /// <summary>
    /// Subscribed topic filters, stored without the shared prefix, mapped to the API id and
    /// subscribe definition used to interpret messages from them. GetMessageHandlingInfo tries an
    /// exact key first and then the wildcard keys.
    /// </summary>
    private ConcurrentDictionary<string, IncomingMessageHandlingInfo> ResponseInterData { get; } = new ConcurrentDictionary<string, IncomingMessageHandlingInfo>();

    /// <summary>
    /// Only stores the state object and creates the store. No client exists until Start or
    /// RegisterAPI connects one.
    /// </summary>
    public MqttHandler(PAObject pObject)
    {
        this.StateObject = pObject;
        this.mqttStore = new MqttStore();
    }

    /// <summary>
    /// Sets stop and clears the initialized flag first, so ClientConnClosed ignores any
    /// connection-closed event raised during shutdown. It then publishes each API's
    /// Disconnect-flagged message through the root client and disconnects every client. The caller
    /// must clear mqttClients, as RegisterAPI does. An exception at any step is logged and ends the
    /// method, so later steps are skipped.
    /// </summary>
    public override void Close()
    {
        Log.Debug("Dispose MQTT PA");
        this.stop = true;
        this.StateObject.Initialized(false);

        try
        {
            IEnumerable<MqttApi> apiDefinitions = this.StateObject.GetApiDefinitions();
            JsonDataParser parser = new JsonDataParser();
            MqttSettings settings = this.StateObject.GetSettings();
            // Settings are the only data object, so Disconnect topic and payload templates can
            // draw only on settings values.
            List<IParserDataObject> objList = new List<IParserDataObject> { settings };
            if (apiDefinitions != null)
            {
                foreach (MqttApi api in apiDefinitions)
                {
                    // Only APIs that define a publish message flagged Disconnect send anything.
                    // Others are skipped without a log entry.
                    PublishDefinition? publishDef = api.GetPublishMessageDef(RequestProcessingFlag.Disconnect) as PublishDefinition;
                    if (publishDef != null)
                    {
                        string topic = parser.GetTopic(objList, publishDef.TopicTemplate, publishDef.TopicParams);
                        if (string.IsNullOrEmpty(topic))
                        {
                            Log.Error("Topic is empty in for message definition " + publishDef.Name);
                        }
                        else if (!string.IsNullOrEmpty(publishDef.PayloadTemplate))
                        {
                            // Reached only when a payload template exists. A definition with a
                            // topic but an empty template publishes nothing and logs nothing.
                            string payloadText = parser.GetPayload(objList, publishDef);
                            if (!string.IsNullOrEmpty(payloadText))
                            {
                                // Publishes synchronously through mqttClients[0], so this runs
                                // before any client is disconnected below.
                                ushort msgId = Publish(topic, payloadText, (byte)publishDef.QOS, publishDef.RetainFlag);
                                Log.Debug(string.Format("Published disconnect message to a {0} with msg id {1}", topic, msgId));
                            }
                            else
                            {
                                Log.Error("Payload is empty for message definition " + publishDef.Name);
                            }
                        }
                    }
                }
            }

            foreach (MqttClient client in this.mqttClients)
            {
                client.Disconnect();
            }

            // Cancels any pending certificate activation armed by ProcessCertActivate.
            this.certActivationTimer.Stop();
        }
        catch (Exception ex)
        {
            Log.Error("Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Handles each publish received from the broker, on a thread-pool task started by
    /// ClientMqttMsgPublishReceived. The bytes are decoded as UTF-8 and the topic selects the
    /// handling info. The payload selects a notification definition, the parser turns it into a
    /// ResponseState, and PrepareMessage builds the Input that is forwarded with the API id. A
    /// parse error or exception becomes an Error Input and is forwarded as well. A null Input means
    /// the message is only logged as ignored.
    /// </summary>
    public async Task HandleMessage(byte[] msg, string topic)
    {
        Input? input = null;
        // Stays empty if an exception occurs before the handling info is found, so such Error
        // inputs carry an empty ApiId.
        string apiId = string.Empty;

        try
        {
            // An empty byte array decodes to an empty string and is rejected by the check below.
            string str = Encoding.UTF8.GetString(msg);

            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(topic))
            {
                Log.Error("Empty payload or topic in a received message");
                return;
            }

            Log.Debug("Received = " + str + " on topic " + topic);

            IncomingMessageHandlingInfo handlingInfo;
            if (!GetMessageHandlingInfo(topic, out handlingInfo))
            {
                Log.Error("Message definition for messages from topic " + topic + " not found.");
                return;
            }

            apiId = handlingInfo.ApiId;

            // GetNotificationDefinition parses the text with JToken.Parse. A payload that is not
            // JSON therefore throws here and reaches the catch as an Error input.
            NotifyDefinition? notDefs = GetNotificationDefinition(handlingInfo, str);
            if (notDefs != null)
            {
                JToken? node;
                List<IParserDataObject>? exData;

                // Settings are passed as the only extra data object. Parse returns exData, whose
                // Input carries the transaction and device ids, and node, the token that device
                // discovery reads. PrepareMessage uses both.
                ResponseState state = new JsonDataParser().Parse(str, notDefs, new List<IParserDataObject>() { this.StateObject.GetSettings() }, out exData, out node);

                // A parser error is forwarded as an Error input instead of being dropped.
                input = state.IsError ? this.Error(state.ErrorMsg ?? "")! : this.PrepareMessage(topic, apiId, notDefs, state, node, exData);
            }
            else
            {
                Log.Debug("No interpretation is found for the message " + str);
            }
        }
        catch (Exception ex)
        {
            Log.Error(string.Format("{0}", ex));
            input = this.Error(ex.Message ?? "")!;
        }

        // Input is null when no notification definition matched, the device was unknown, or a
        // discovery or Disconnect notification produced no outgoing message.
        if (input != null)
        {
            input!.ApiId = apiId;
            // ApiId is stamped on every forwarded input, including Error inputs built in the catch
            // block.
            await base.ConnectionHandler.ProcessMessage(input.Serialize()).ConfigureAwait(false);
        }
        else
        {
            Log.Debug("Message from the " + topic + " ignored.");
        }
    }

    /// <summary>
    /// Fills the identity fields reported to the connection handler, creates the reconnect timer
    /// and loads persisted data. If Init is skipped, reconnectTimer stays null and its
    /// null-conditional calls do nothing, so dropped clients are never retried.
    /// </summary>
    public override void Init()
    {
        this.StateObject.IpAddress = MqttHelper.GetLocalIpAddresses();
        this.StateObject.StartupTime = DateTimeOffset.UtcNow;
        this.StateObject.Manufacturer = "DRATAVO RIL";
        this.StateObject.Type = "Generic MQTT API";
        this.StateObject.Version = "0.8";
        this.reconnectTimer = new Timer();
        this.reconnectTimer.Elapsed += new ElapsedEventHandler(this.ReconnectOnTimedEvent);
        // 60 000 ms is one minute between reconnect rounds.
        this.reconnectTimer.Interval = 60000.0;
        this.LoadStoredData();
    }

    public override void Start()
    {
        Log.Info("MQTT PA starting...");
        Log.Info("Connect instance id " + PAObject.Instance.ConnectInstanceId);
        MqttSettings settings = this.StateObject.GetSettings();
        // Initialized(true) depends only on the root client connecting. Failed shared-subscription
        // clients are logged and do not block initialization.
        if (this.CreateAndConnectMqttClients(settings))
        {
            this.StateObject.Initialized(true);
            Log.Debug("Generic MQTT PA initialization success");
        }
        else
        {
            Log.Error("Initialization failed.");
        }
    }

    /// <summary>
    /// With ApiIds null, every supplied definition is applied. Otherwise the supplied values are
    /// ignored and each listed id is looked up in StateObject. The return value is the result for
    /// the last API processed, and false when there is none. For example, ApiIds of a and b returns
    /// b's result.
    /// </summary>
    public bool ApplyRegistrationDefs(MqttSettings settings, IEnumerable<MqttApi> values)
    {
        bool success = false;
        if (settings == null)
        {
            Log.Error("Settings object is not found.");
            return false;
        }
        if (settings.ApiIds == null)
        {
            foreach (MqttApi defs1 in values)
                success = this.ApplyRegistrationDefs(settings, defs1);
        }
        else
        {
            foreach (string apiId in settings.ApiIds)
            {
                MqttApi defs2 = this.StateObject.GetApiDefinitions(apiId);
                success = this.ApplyRegistrationDefs(settings, defs2);
            }
        }
        return success;
    }

    /// <summary>
    /// Public entry to the same validation callback that CreateClient passes to TLS clients.
    /// </summary>
    public bool RemoteCertificateValidate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return this.ClientRemoteCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);
    }

    /// <summary>
    /// Creates and connects the root client and then, only if it connected and EnableSharedSub is
    /// set, six more clients with ids built from ClientId plus "--" and the index. For example,
    /// ClientId pa gives pa--0 through pa--5. The result reflects the root client only. The
    /// reconnect flag applies to the root client alone, while shared clients use Connect's default
    /// of true.
    /// </summary>
    public bool CreateAndConnectMqttClients(MqttSettings? settings, bool reconnect = true)
    {
        if (settings == null)
        {
            return false;
        }

        string? msg = null;
        bool success = false;
        MqttClient? client = this.CreateClient(settings);
        if (client != null)
        {
            // Settings are added once the client object exists and before connecting, so a refused
            // or failed connection still leaves them in StateObject.
            this.StateObject.AddSettings(settings);
            success = this.Connect(client, settings.ClientId!, settings, out msg, reconnect);
            if (success)
            {
                this.mqttClients.Add(client);
            }
            else
            {
                Log.Error("Root client connection to MQTT server failed. " + msg);
            }
        }
        else
        {
            Log.Error("Root client creation failed.");
        }

        if (success && settings.EnableSharedSub)
        {
            Log.Debug(string.Format("Creating {0} shared sub clients.", 6));
            // Each shared client is independent: a failure is logged and the loop continues with
            // the next index.
            for (int sharedSubIdx = 0; sharedSubIdx < 6; ++sharedSubIdx)
            {
                var sharedSubClient = this.CreateClient(settings);
                if (sharedSubClient != null)
                {
                    string sharedClientId = string.Format("{0}--{1}", settings.ClientId, sharedSubIdx);
                    bool sharedConnected = this.Connect(sharedSubClient, sharedClientId, settings, out msg);
                    if (sharedConnected)
                    {
                        this.mqttClients.Add(sharedSubClient);
                    }
                    else
                    {
                        Log.Error(string.Format("Shared sub client {0} connection to mqtt server failed. {1}", sharedSubIdx, msg));
                    }
                }
                else
                {
                    Log.Error(string.Format("Can't create shared sub client {0}", sharedSubIdx));
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Connects one client with the settings' credentials, will message, clean-session flag and
    /// keep-alive. It returns false with a message on a refused connection or an exception, and
    /// true on success. A success resets the shared attempt counter and stops the reconnect timer.
    /// ReconnectOnTimedEvent restarts the timer if other clients are still queued.
    /// </summary>
    public bool Connect(MqttClient client, string clientId, MqttSettings settings, out string msg, bool reconnect = true)
    {
        msg = string.Empty;
        if (client == null)
        {
            return false;
        }
        Log.Info("Connecting client " + clientId + " ...");
        try
        {
            // The will flag is derived from LWTTopic: a non-empty topic enables the will message.
            // KeepAlive is cast to ushort without a range check, so for example 65536 wraps to 0.
            var connectResult = client.Connect(
                clientId,
                settings.ApiKey,
                settings.ApiSecret,
                settings.LWTRetainFlag,
                (byte)settings.LWTQOS,
                !string.IsNullOrEmpty(settings.LWTTopic),
                settings.LWTTopic,
                settings.LWT,
                settings.CleanSession,
                (ushort)settings.KeepAlive);

            // A non-zero result is the broker's MQTT connect return code, where 0 means accepted.
            // MqttHelper turns the code into text.
            if (connectResult != 0)
            {
                msg = "Can't connect " + MqttHelper.GetConnectErrorMsg(connectResult);
                Log.Error(msg);
                return false;
            }

            this.attempts = 0;
            reconnectTimer?.Stop();
        }
        catch (Exception ex)
        {
            Log.Error(string.Format("connect exception {0}", ex));
            msg = ex.Message;
            // Reconnect is false only during RegisterAPI, so registration reports a connection
            // exception directly instead of passing it to reconnect handling.
            if (reconnect)
            {
                this.ClientConnClosed(null, null);
            }
            return false;
        }

        Log.Info("Client " + settings.ClientId + " Connected to server " + settings.ApiIpAddress);
        return true;
    }

    /// <summary>
    /// Ignores stored data without ClientSettings. It never overwrites Storage that is already set,
    /// so data already in memory wins over the store.
    /// </summary>
    protected override void LoadStoredData()
    {
        var persistentData = mqttStore!.Load();
        if (persistentData?.ClientSettings == null)
        {
            Log.Debug("No data loaded from PersistentData");
            return;
        }

        if (this.StateObject.Storage == null) this.StateObject.Storage = persistentData;
    }

    /// <summary>
    /// Decodes the resource as a FileType whose Content is Base64 of a serialized MqttApi and
    /// registers it under the API's own Id. When clients are already connected, its subscriptions
    /// and presence message are applied at once; otherwise they are applied later by RegisterAPI. A
    /// missing resource, a non-MqttApi object or a refused AddApiDefs all return Error with an
    /// empty reason, while exceptions add their message.
    /// </summary>
    protected Input ProcessInitializeMsg(Input msg)
    {
        var err = string.Empty;
        try
        {
            FileType? fileType = msg.GetResource()?.ToObject<FileType>();
            if (fileType != null)
            {
                if (SerializationHelper.Deserialize(Convert.FromBase64String(fileType.Content), typeof(MqttApi)) is MqttApi apiDefinition && this.StateObject.AddApiDefs(apiDefinition.Id, apiDefinition))
                {
                    if (this.mqttClients.Any())
                    {
                        this.ApplyRegistrationDefs(this.StateObject.GetSettings(), apiDefinition);
                    }

                    return this.Success(fileType.Name + " defs for API " + msg.ApiId + " loaded successfully.");
                }
            }
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        return this.Error("Defs for for API " + msg.ApiId + " failed to load. " + err);
    }

    /// <summary>
    /// Handles the control messages with fixed ids before any API lookup. Every other message,
    /// RegisterAPI and UnregisterAPI included, needs definitions already loaded for msg.ApiId, so
    /// InitializeProtocol has to come first. msgDefs may be null here; only the default branch
    /// requires it.
    /// </summary>
    protected override async Task<Input> ProcessConnectMessages(Input msg)
    {
        if (msg.MessageId.Equals("InitializeProtocol"))
        {
            return this.ProcessInitializeMsg(msg);
        }
        else if (msg.MessageId.Equals(GetHealthState))
        {
            return this.ProcessHealthCheck(msg);
        }
        else if (msg.MessageId.Equals(DeployCert))
        {
            return await this.ProcessCertDeploy(msg).ConfigureAwait(false);
        }
        else if (msg.MessageId.Equals(ActivateCert))
        {
            return await this.ProcessCertActivate(msg).ConfigureAwait(false);
        }
        else if (msg.MessageId.Equals(CancelActivateCert))
        {
            return await this.ProcessCancelCertActivation(msg).ConfigureAwait(false);
        }

        MqttApi? apiDefList = this.StateObject.GetApiDefinitions(msg.ApiId);
        if (apiDefList == null)
        {
            return this.Error("API definitions for protocol id " + msg.ApiId + " not found.");
        }
        MessageDefinition? msgDefs = apiDefList.GetMessageDef(msg.MessageId);

        Input input;
        switch (msg.MessageId)
        {
            case "RegisterAPI":
                JToken? settingsValue = msg.GetToken("Settings");
                if (settingsValue == null)
                {
                    return this.Error(string.Format("Registration failed. Settings object not found or corrupted in msg {0} ", msg));
                }

                // The custom converter reads the settings. Ignoring nulls keeps property defaults
                // for fields that are null or absent in the JSON.
                var settingsSerializer = new JsonSerializer();
                settingsSerializer.Converters.Add(new MqttSettingsConverter());
                settingsSerializer.NullValueHandling = NullValueHandling.Ignore;
                MqttSettings? settings = settingsValue.ToObject<MqttSettings>(settingsSerializer);
                if (settings == null)
                {
                    return this.Error(string.Format("Registration failed. Settings object not found or corrupted in msg {0} ", msg));
                }

                // A missing client id falls back to the component id, which also becomes the base
                // of the shared client ids.
                if (string.IsNullOrEmpty(settings.ClientId))
                {
                    settings.ClientId = PAObject.Instance.ComponentId;
                }

                // The registering API id is appended even if already present, so repeated
                // registrations list it twice and the public ApplyRegistrationDefs applies it
                // twice.
                if (settings.ApiIds is null)
                {
                    settings.ApiIds = new List<string>() { msg.ApiId };
                }
                else
                {
                    settings.ApiIds.Add(msg.ApiId);
                }

                string errMsg = string.Empty;
                // Re-registration disconnects the existing clients and empties the list itself,
                // because Close leaves the list intact. Close also sets stop and clears the
                // initialized flag, which are restored below.
                if (mqttClients.Any())
                {
                    this.Close();
                    this.mqttClients.Clear();
                }

                // Reconnect is false so a connection exception fails the registration instead of
                // being queued for retry.
                if (!this.CreateAndConnectMqttClients(settings, false))
                {
                    return this.Error("Registration failed. " + errMsg);
                }

                // Subscribes and announces presence for every API id listed in the new settings,
                // then persists Storage.
                this.ApplyRegistrationDefs(settings, this.StateObject.GetApiDefinitions());
                this.StoreSettings();
                this.stop = false;
                this.StateObject.Initialized(true);
                input = this.Success("Register data stored.");
                // The reply's ApiInstanceId is the broker address from the settings.
                input.ApiInstanceId = settings.ApiIpAddress;
                break;

            // Clients are closed only if the stack was initialized, but devices, topic mappings
            // and settings are cleared and the store is rewritten in both cases.
            case "UnregisterAPI":
                if (this.StateObject.IsInitialized())
                {
                    this.Close();
                    input = this.Success("API instance " + msg.ApiId + ":" + msg.ApiInstanceId + " removed.");
                }
                else
                {
                    input = this.Success("API instance " + msg.ApiId + ":" + msg.ApiInstanceId + " doesn't exist.");
                }

                input.ApiInstanceId = msg.ApiInstanceId;
                this.Devices.Clear();
                this.ResponseInterData.Clear();
                this.StateObject.RemoveSettings();
                this.StoreSettings();
                break;

            case "SearchNewDevices":
                input = this.Success("All new devices have already been found.");
                break;

            default:
                // Device commands need a device id, a known message definition and an initialized
                // stack, checked in that order.
                if (string.IsNullOrEmpty(msg.DeviceId) || msgDefs == null)
                {
                    return this.Error("Unknown message " + msg.MessageId);
                }

                if (!this.StateObject.IsInitialized())
                {
                    return this.Error("Protocol stack is not initialized");
                }

                input = await this.ProcessDeviceCommands(msg, apiDefList, msgDefs).ConfigureAwait(false);
                break;
        }
        return input;
    }

    /// <summary>
    /// One-shot timer (AutoReset false) that performs a pending certificate switch. Enabled means
    /// an activation is pending, which ProcessCancelCertActivation checks and Close stops.
    /// </summary>
    Timer certActivationTimer = new Timer { AutoReset = false };
    /// <summary>
    /// Remembers the attached Elapsed handler so the next activation can detach it before adding
    /// its own.
    /// </summary>
    ElapsedEventHandler? certActivationHandler;

    /// <summary>
    /// Stops a pending certificate switch addressed to MQTTPA. It fails when none is pending or the
    /// component differs, and a missing or malformed resource becomes an error with the exception
    /// text. It contains no await, so it completes synchronously.
    /// </summary>
    async Task<Input> ProcessCancelCertActivation(Input msg)
    {
        string err = string.Empty;
        try
        {
            var cancelCertActivation = msg.GetResource().ToObject<CertificateActivationCancellationInfo>();
            if (cancelCertActivation.Component == ComponentType.MQTTPA)
            {
                if (!certActivationTimer.Enabled)
                {
                    return Error("Cancel activate failed, no switchover detected.");
                }
                else
                {
                    certActivationTimer.Stop();
                    string successMsg = $"Certificate {cancelCertActivation.Thumbprint} activation canceled.";
                    Log.Info(successMsg);
                    return Success(successMsg);
                }
            }
            else
            {
                return Error($"Invalid destination component {cancelCertActivation.Component}, ignored");
            }
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        return Error("Cert activation cancellation failed " + err);
    }

    /// <summary>
    /// Arms a delayed switch of the client certificate on the connection handler. It checks the
    /// timeout and target component, loads the certificate and root certificate saved by
    /// ProcessCertDeploy, and checks the loaded thumbprint against the request. The one-shot timer
    /// then fires CertActivationElapsedMethod. Success is returned as soon as the timer is armed;
    /// the switch itself happens later.
    /// </summary>
    async Task<Input> ProcessCertActivate(Input msg)
    {
        string err = string.Empty;
        try
        {
            var activateCert = msg.GetResource().ToObject<CertificateActivationCancellationInfo>();

            if (activateCert.TimeoutInMs <= 0)
            {
                return Error("Invalid wait time for cert " + activateCert.Thumbprint + ", ignored");
            }

            if (activateCert.Component != ComponentType.MQTTPA)
            {
                return Error($"Invalid destination component {activateCert.Component}, ignored");
            }

            // Stores are keyed by component name and thumbprint, the same key ProcessCertDeploy
            // saves under.
            var certStore = new CertificateStore(ComponentType.MQTTPA.ToString(), activateCert.Thumbprint!);
            var rootCertStore = new CertificateStore(ComponentType.MQTTPA.ToString(), activateCert.RootCertificateThumbprint!);

            var certData = certStore.Load();
            var rootCertData = rootCertStore.Load();
            // Loaded as exportable so CertActivationElapsedMethod can later write it back out as a
            // PFX file.
            X509Certificate2 cert = new X509Certificate2(certData.Certificate.ContentFromBase64ToBytes(), certData.Password, X509KeyStorageFlags.Exportable);
            if (cert.Thumbprint != activateCert.Thumbprint)
            {
                return Error("Cert " + activateCert.Thumbprint + " is not found.");
            }
            X509Certificate2 rootCert = new X509Certificate2(rootCertData.Certificate.ContentFromBase64ToBytes(), rootCertData.Password, X509KeyStorageFlags.Exportable);
            if (rootCertData.Thumbprint != activateCert.RootCertificateThumbprint)
            {
                return Error("Root cert " + activateCert.RootCertificateThumbprint + " is not found.");
            }

            // Fires 3 ms after the requested delay. For example, TimeoutInMs 5000 gives an
            // interval of 5003 ms.
            certActivationTimer.Interval = activateCert.TimeoutInMs + 3;
            if (certActivationHandler != null)
            {
                certActivationTimer.Elapsed -= certActivationHandler;
            }
            // Replacing the previous handler means only the most recently activated certificate is
            // applied when the timer fires. The closure captures the loaded certificates and their
            // passwords.
            certActivationHandler = (sender, e) => CertActivationElapsedMethod(sender, e, cert, certData.Password, rootCert, rootCertData.Password);
            certActivationTimer.Elapsed += certActivationHandler;
            certActivationTimer.Start();
            string msgBack = $"Certificate {activateCert.Thumbprint} ready to activate in {activateCert.TimeoutInMs} ms.";
            Log.Info(msgBack);
            return Success(msgBack);
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        return Error("Cert activation failed " + err);
    }

    /// <summary>
    /// Timer callback that performs the switch. It needs a WSConnection as the connection handler.
    /// If that connection already uses the certificate, it is kept; otherwise it is closed and
    /// replaced by a new WSConnection to the same server with the new certificates, with this
    /// handler attached. In both cases the two certificates are written as PFX files named by
    /// thumbprint, and the app config gets their paths and encrypted passwords. Failures are only
    /// logged and no reply is sent.
    /// </summary>
    public void CertActivationElapsedMethod(Object sender, Object o, X509Certificate2 cert, string certPassw, X509Certificate2 rootCert, string rootCertPassw)
    {
        try
        {
            (sender as Timer)?.Stop();

            WSConnection? conn = this.ConnectionHandler as WSConnection;
            if (conn is null)
            {
                Log.Error("MS wss connection is not available");
                return;
            }

            var wsConn = conn;

            // Matching thumbprints skip the reconnect, but the files and config below are still
            // written.
            if (conn.clientCert.Thumbprint == cert.Thumbprint)
            {
                Log.Debug($"MS client certificate {cert.Thumbprint} already in use, will not reload");
            }
            else
            {
                Log.Info($"Try Open new connection to MS {conn?.serverAddr}:{conn.serverPort}");
                // The old connection is closed before its address, port, type and component id are
                // reused for the replacement.
                conn!.Close();
                wsConn = new WSConnection(conn.serverAddr, conn.serverPort, conn.paType, rootCert, cert, conn.componentId, ComponentType.CONNECTSERVER, ComponentType.MQTTPA, this.StateObject);
                wsConn.SetMsgHandler(this);
                wsConn.Init();
                wsConn.Start();
                // The new connection becomes the target of later ProcessMessage calls, including
                // those from HandleMessage.
                this.ConnectionHandler = wsConn;
            }

            File.WriteAllBytes(LocalSettings.Paths.GetCertificateFilePath(ComponentType.MQTTPA.ToString(), cert.Thumbprint + ".pfx"), cert.Export(X509ContentType.Pfx, certPassw));
            File.WriteAllBytes(LocalSettings.Paths.GetCertificateFilePath(ComponentType.MQTTPA.ToString(), rootCert.Thumbprint + ".pfx"), rootCert.Export(X509ContentType.Pfx, rootCertPassw));

            Log.Debug($"Success storing certs {cert.Thumbprint} and {rootCert.Thumbprint}");

            Dictionary<string, string> certProps = new Dictionary<string, string>()
            {
                { "cert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.MQTTPA.ToString(), cert.Thumbprint) + ".pfx" } ,
                { "cacert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.MQTTPA.ToString(), rootCert.Thumbprint) + ".pfx" } ,
                { "certPasswordSecured", Encryption.Encrypt(certPassw) },
                { "caCertPasswordSecured", Encryption.Encrypt(rootCertPassw) }
            };
            // The certificate paths and encrypted passwords are merged into the MQTTPA section of
            // the custom app config.
            AppSettingsUtilities.TryUpdateCustomAppConfigData(ComponentType.MQTTPA.ToString(), certProps);
        }
        catch (Exception ex)
        {
            Log.Error($"Certificate activation failed {ex}");
        }
    }

    /// <summary>
    /// Checks the Base64 certificate against its password and thumbprint before the component
    /// check, so invalid data is rejected for any component. Only certificates for MQTTPA are
    /// saved, keyed by thumbprint for ProcessCertActivate to load.
    /// </summary>
    async Task<Input> ProcessCertDeploy(Input msg)
    {
        string err = string.Empty;

        try
        {
            var cert = msg.GetResource().ToObject<CertificateInfo>();
            if (!CertificateUtilities.IsValidCertificateData(cert.Certificate.ContentFromBase64ToBytes(), cert.Password, cert.Thumbprint))
            {
                return Error("Invalid certificate " + cert.Thumbprint + ", ignored");
            }

            if (cert.Component == ComponentType.MQTTPA)
            {
                new CertificateStore(ComponentType.MQTTPA.ToString(), cert.Thumbprint!).Save(cert);

                var msgBack = "Certificate " + cert.Thumbprint + " deployed.";
                Log.Info(msgBack);
                return Success(msgBack);
            }
            else
            {
                return Error($"Invalid destination component {cert.Component}, ignored");
            }
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        return Error("Cert deployment failed " + err);
    }

    /// <summary>
    /// Reports two entries, keyed by component id. The first is this component, healthy only when
    /// definitions are loaded. The second is the broker, healthy only when ApiIpAddress is set and
    /// every client is connected. Without an address, the broker entry keeps the key Server and
    /// reads "Disabled configuration". With one, its key becomes Server-&lt;address&gt;.
    /// </summary>
    private Input ProcessHealthCheck(Input msg)
    {
        IDictionary<string, HealthCheckState> healthStates = new ConcurrentDictionary<string, HealthCheckState>();
        var certList = this.StateObject.GetCertificateList();
        var settings = this.StateObject.GetSettings();

        var healthState = new HealthCheckState
        {
            Status = false,
            ComponentType = ComponentType.MQTTPA,
            ComponentId = this.StateObject.ComponentId,
            Name = null,
            ErrorMessage = "No definitions found",
            Address = this.StateObject.IpAddress,
            CertificateList = certList
        };

        if (this.StateObject.Definitions?.Count > 0)
        {
            healthState.Status = true;
            healthState.ErrorMessage = null;
            healthState.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
        }

        healthStates[this.StateObject.ComponentId] = healthState;

        var server = new HealthCheckState
        {
            Status = false,
            ComponentId = ComponentType.Server.ToString(),
            ComponentType = ComponentType.Server,
            Name = ComponentType.Server.ToString(),
            ErrorMessage = "Disabled configuration"
        };

        if (!String.IsNullOrEmpty(settings?.ApiIpAddress))
        {
            // With an empty client list the loop never runs, connected stays false and the broker
            // is reported unreachable.
            bool connected = false;
            foreach (MqttClient client in this.mqttClients)
            {
                if (client.IsConnected)
                {
                    connected = true;
                }
                else
                {
                    // One disconnected client, root or shared, marks the whole broker entry
                    // unhealthy.
                    connected = false;
                    break;
                }
            }

            if (connected)
            {
                server.Status = true;
                server.ErrorMessage = null;
            }
            else
            {
                server.ErrorMessage = "Can't be reached";
            }

            server.Address = settings.ApiIpAddress;
            server.ComponentId = $"{ComponentType.Server}-{settings.ApiIpAddress}";
        }

        healthStates[server.ComponentId] = server;

        var token = JObject.FromObject(healthStates);

        // The reply reuses the request's transaction id so the caller can match it.
        var msgBack = new Input(HealthState) { TransactionId = msg.TransactionId };
        msgBack.SetResource(token);

        return msgBack;
    }

    /// <summary>
    /// Error and Success carry their text as the resource, under the message ids Error and Success.
    /// ProcessDeviceCommands tests the MessageId Error to decide whether to publish.
    /// </summary>
    protected override Input Error(string msg)
    {
        Log.Debug("Error msg " + msg);
        Input input = new Input("Error");
        input.SetResource(msg);
        return input;
    }

    protected override Input Success(string msg)
    {
        Input input = new Input("Success");
        input.SetResource(msg);
        return input;
    }

    /// <summary>
    /// Subscription to auto topics decides the result. A failed presence publish only logs a
    /// warning and still returns true.
    /// </summary>
    private bool ApplyRegistrationDefs(MqttSettings settings, MqttApi defs)
    {
        if (!this.SubscribeToAutoTopics(settings, defs))
        {
            Log.Error("PA can't subscribe to default topics.");
            return false;
        }

        if (!this.PublishClientConnected(settings, defs))
        {
            Log.Warn("PA can't publish its presence.");
        }

        return true;
    }

    /// <summary>
    /// ConnectionClosed handler, also called directly by Connect. Senders that are not MqttClient
    /// are ignored, and nothing is queued while stop is set. Each call adds one attempt. On the
    /// 61st call without a successful Connect in between, the timer is stopped and closed and the
    /// client is not queued. Otherwise the client is queued and the timer started, so the retry
    /// comes a minute later.
    /// </summary>
    private void ClientConnClosed(object? sender, EventArgs? e)
    {
        MqttClient? client = sender as MqttClient;
        if (client == null)
        {
            Log.Error("Reconnect request from unknwn MQTT client. Ignored.");
            return;
        }

        Log.Debug(string.Format("Disconnected {0}, trying to reconnect, attempt:{1}", client.ClientId, this.attempts));
        if (this.stop)
        {
            Log.Debug("Reconnect will not be performed.");
            return;
        }

        ++this.attempts;
        if (this.attempts > 60)
        {
            this.reconnectTimer?.Stop();
            this.reconnectTimer?.Close();
            return;
        }

        this.waitingToReconnectClients[client.ClientId!] = client;
        this.reconnectTimer?.Start();
    }

    private void ClientMqttMsgPublished(object? sender, MqttMsgPublishedEventArgs e)
    {
        Log.Debug(string.Format("MessageId = {0} Published = {1}", e.MessageId, e.IsPublished));
    }

    /// <summary>
    /// Runs HandleMessage on the thread pool without awaiting it, so the library's receive callback
    /// returns at once. Messages may then be handled concurrently and out of order.
    /// </summary>
    private void ClientMqttMsgPublishReceived(object? sender, MqttMsgPublishEventArgs e)
    {
#pragma warning disable CS4014
        Task.Run(() => this.HandleMessage(e.Message, e.Topic).ConfigureAwait(false));
    }

    private void ClientMqttMsgSubscribed(object? sender, MqttMsgSubscribedEventArgs e)
    {
        Log.Debug(string.Format("Subscribed for msg id = {0}", e.MessageId));
    }

    private void ClientMqttMsgUnsubscribed(object? sender, MqttMsgUnsubscribedEventArgs e)
    {
        Log.Debug(string.Format("Unsubscribed for msg id = {0}", e.MessageId));
    }
    /// <summary>
    /// Accepts a server certificate with no policy errors. Otherwise it builds a chain using the
    /// configured CA certificate, with revocation checks off, and accepts only when the chain
    /// builds, the host name matched and the chain's last element has the CA's thumbprint. A
    /// missing CA or any exception rejects the certificate.
    /// </summary>
    private bool ClientRemoteCertificateValidationCallback(object? sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        try
        {
            MqttSettings? settings = this.StateObject.GetSettings();
            if (settings?.CaCertificate == null)
            {
                Log.Error("CA Certificate is not found");
                return false;
            }

            X509Certificate2? foundCert = new X509Certificate2(Convert.FromBase64String(settings.CaCertificate.Content), settings.CaCertificatePassword);

            X509Chain? cfgChain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.NoCheck,
                    RevocationFlag = X509RevocationFlag.ExcludeRoot
                }
            };

            cfgChain.ChainPolicy.ExtraStore.Add(foundCert);
            // Allowing an unknown authority lets Build succeed with a root outside the machine's
            // trust store. The thumbprint comparison below then requires that root to be the
            // configured CA.
            cfgChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

            if (cfgChain.Build(new X509Certificate2(certificate!)))
            {
                // The last chain element is the root, so a chain ending in any other root is
                // rejected even if it built.
                return (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 && cfgChain.ChainElements[cfgChain.ChainElements.Count - 1].Certificate.Thumbprint == foundCert.Thumbprint;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Server validation failed.", ex);
        }

        return false;
    }

    /// <summary>
    /// Returns an unconnected client with all event handlers attached. TLS is used when either a
    /// client or a CA certificate is configured; each certificate is loaded with its password only
    /// if one is set. Bad Base64 or a wrong password is logged and returns null.
    /// </summary>
    public MqttClient? CreateClient(MqttSettings settings)
    {
        MqttClient? client = null;
        try
        {
            if (settings.Certificate != null || settings.CaCertificate != null)
            {
                X509Certificate2? clientCert = null;
                X509Certificate2? caX509Cert = null;
                if (settings.Certificate != null)
                {
                    var clientCertBytes = Convert.FromBase64String(settings.Certificate.Content);
                    clientCert = string.IsNullOrEmpty(settings.CertificatePassword) ?
                        new X509Certificate2(clientCertBytes) :
                        new X509Certificate2(clientCertBytes, settings.CertificatePassword);
                }
                if (settings.CaCertificate != null)
                {
                    var caCertBytes = Convert.FromBase64String(settings.CaCertificate.Content);
                    caX509Cert = string.IsNullOrEmpty(settings.CaCertificatePassword) ?
                        new X509Certificate2(caCertBytes) :
                        new X509Certificate2(caCertBytes, settings.CaCertificatePassword);
                }


                // The version is picked by substring, checking 1.1 before 1.2 and 1.0. For
                // example, "TLSv1.1" gives TLS 1.1, and an empty or unmatched value stays TLS 1.2.
                MqttSslProtocols tlsVersion = MqttSslProtocols.TLSv1_2;
                if (!String.IsNullOrEmpty(settings.TLSVersion))
                {
                    if (settings.TLSVersion!.Contains("1.1"))
                    {
                        tlsVersion = MqttSslProtocols.TLSv1_1;
                    }
                    else if (settings.TLSVersion.Contains("1.2"))
                    {
                        tlsVersion = MqttSslProtocols.TLSv1_2;
                    }
                    else if (settings.TLSVersion.Contains("1.0"))
                    {
                        tlsVersion = MqttSslProtocols.TLSv1_0;
                    }
                }

                client = new MqttClient(settings.ApiIpAddress, settings.Port, true, caX509Cert, clientCert, tlsVersion, new RemoteCertificateValidationCallback(ClientRemoteCertificateValidationCallback));
            }
            else
            {
                // Without certificates the client uses a plain connection with no TLS.
                client = new MqttClient(settings.ApiIpAddress, settings.Port, false, null, null, MqttSslProtocols.None);
            }

            client.MqttMsgPublished += new MqttClient.MqttMsgPublishedEventHandler(this.ClientMqttMsgPublished);
            client.MqttMsgSubscribed += new MqttClient.MqttMsgSubscribedEventHandler(this.ClientMqttMsgSubscribed);
            client.MqttMsgPublishReceived += new MqttClient.MqttMsgPublishEventHandler(this.ClientMqttMsgPublishReceived);
            client.MqttMsgUnsubscribed += new MqttClient.MqttMsgUnsubscribedEventHandler(this.ClientMqttMsgUnsubscribed);
            // ConnectionClosed drives the reconnect logic in ClientConnClosed.
            client.ConnectionClosed += new MqttClient.ConnectionClosedEventHandler(this.ClientConnClosed);
        }
        catch (Exception ex)
        {
            Log.Error(string.Format("{0}", ex));
        }
        return client;
    }

    /// <summary>
    /// Looks up the handling info for a received topic. An exact key wins; otherwise every key
    /// containing an MQTT wildcard (+ or #) is tested, and # alone matches any topic. Exactly one
    /// wildcard match is required. For example, keys a/+/s and a/# both match a/1/s, so the lookup
    /// fails and logs the duplicate.
    /// </summary>
    private bool GetMessageHandlingInfo(string topic, out IncomingMessageHandlingInfo? info)
    {
        if (this.ResponseInterData.TryGetValue(topic, out info))
        {
            return true;
        }

        List<IncomingMessageHandlingInfo> matched = new List<IncomingMessageHandlingInfo>();
        foreach (var pair in this.ResponseInterData)
        {
            if (pair.Key.Contains("#") || pair.Key.Contains("+"))
            {
                if (pair.Key.Equals("#"))
                {
                    matched.Add(pair.Value);
                }
                else if (MqttHelper.IsMatchingTopic(topic, pair.Key))
                {
                    matched.Add(pair.Value);
                }
            }
        }

        if (matched.Count == 1)
        {
            info = matched[0];
            return true;
        }
        else if (matched.Count > 1)
        {
            Log.Error(string.Format("{0} definitions with the same topic {1} detected.", matched.Count, topic));
        }

        info = null;
        return false;
    }

    /// <summary>
    /// With exactly one notification name, that definition is returned without any tag check. With
    /// several, the first whose MessageTag equals the value at MessageTagPath in the JSON is
    /// returned, and null if none match. The text is parsed first in both cases, so non-JSON throws
    /// to the caller.
    /// </summary>
    private NotifyDefinition? GetNotificationDefinition(IncomingMessageHandlingInfo info, string text)
    {
        JToken node = Newtonsoft.Json.Linq.JToken.Parse(text);
        if (info.MsgDef.Notifications.Count == 1)
        {
            return this.StateObject.GetMsgDefinitions(info.ApiId, info.MsgDef.Notifications[0]) as NotifyDefinition;
        }

        foreach (string defName in info.MsgDef.Notifications)
        {
            NotifyDefinition? notDef = this.StateObject.GetMsgDefinitions(info.ApiId, defName) as NotifyDefinition;
            if (notDef != null)
            {
                Log.Debug("Select " + notDef.MessageTagPath + " from message");
                string? val = node.SelectToken(notDef.MessageTagPath)?.ToString();
                if (notDef.MessageTag == val)
                {
                    return notDef;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Turns a discovery notification into a NewDevices message with a fresh transaction id. A list
    /// of exactly one device whose id equals the root client's id is this component's own presence
    /// and returns null. The check applies only to single-entry lists. Entries with blank ids are
    /// skipped; the rest are recorded in Devices and subscribed to alerts.
    /// </summary>
    private Input? PrepareNewDevicesMessage(JToken node, string apiId)
    {
        List<JsonDataParser.Device>? devicesList = node.ToObject<List<JsonDataParser.Device>>();

        if (devicesList.Count == 1)
        {
            if (devicesList[0].Id == this.mqttClients[0]?.ClientId)
            {
                Log.Debug("The device " + devicesList[0].Id + " is PA itself, skip.");
                return null;
            }
        }

        List<JsonDataParser.Device> devices = new List<JsonDataParser.Device>();
        foreach (var d in devicesList)
        {
            if (string.IsNullOrWhiteSpace(d.Id))
            {
                Log.Error("Device of type " + d.Type + " has an invalid device ID");
            }
            else
            {
                // A rediscovered device overwrites its stored type, and its alert subscriptions
                // are made again.
                this.Devices[d.Id] = d.Type;
                this.SubscribeToAlerts(d.Id, apiId);
                devices.Add(d);
            }
        }

        Input input = new Input("NewDevices");
        input.SetNewDevices(Newtonsoft.Json.Linq.JArray.FromObject(devices, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore }));
        input.TransactionId = TransactionHelper.GetTransactionId();
        return input;
    }

    /// <summary>
    /// Builds the alert topic from an Input named Alert that carries only the device id. The device
    /// id is therefore the only message value the alert templates can use. Every subscribe
    /// definition with AlertsSubsctiption set is subscribed, shared or not as the settings say.
    /// </summary>
    private void SubscribeToAlerts(string deviceId, string apiId)
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            Log.Debug("Empty device id, subscription request is ignored.");
            return;
        }
        var parser = new JsonDataParser();

        List<IParserDataObject> objects = new List<IParserDataObject>() { new Input("Alert") { DeviceId = deviceId } };
        var apiDef = this.StateObject.GetApiDefinitions(apiId);
        var settings = this.StateObject.GetSettings();
        foreach (var subs in apiDef.Definitions.Values)
        {
            if (subs.MessageType == MessageType.Subscribe)
            {
                var subsDef = subs as SubscribeDefinition;
                if (subsDef != null)
                {
                    if (subsDef.AlertsSubsctiption)
                    {
                        string topic = parser.GetTopic(objects, subsDef.TopicTemplate, subsDef.TopicParams);
                        this.Subscribe(apiDef.Id, subsDef, topic, (byte)subsDef.QOS, settings!.EnableSharedSub);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the Input for an ordinary notification. The parsed objects must contain an Input for
    /// the transaction id and default device id. When TopicClientIdRegex matches the topic, its
    /// first capture group replaces the device id. The device must be known in Devices, whose type
    /// is copied into the result. For example, regex dev/([^/]+)/s on topic dev/abc/s gives device
    /// abc.
    /// </summary>
    private Input? GetMessageFromNotification(string topic, string apiId, NotifyDefinition def, ResponseState state, List<IParserDataObject>? objs)
    {
        uint transId;
        string devId = string.Empty;

        var input = JsonDataParser.GetDataObject("Input", objs) as Input;

        if (input != null)
        {
            transId = input.TransactionId;
            devId = input.DeviceId;
        }
        else
        {
            Log.Error("Message " + def.Name + " should have a transaction id, but doesn't.");
            return null;
        }

        string? type;
        if (!string.IsNullOrEmpty(def.TopicClientIdRegex))
        {
            Regex regexTopicClientName = new Regex(def.TopicClientIdRegex!);
            Match topicMatch = regexTopicClientName.Match(topic);
            if (topicMatch.Success)
            {
                devId = topicMatch.Groups[1].Value;
            }
            else
            {
                Log.Error("Device id extraction failed; can't match " + def.TopicClientIdRegex + " against " + topic);
            }
        }

        if (string.IsNullOrEmpty(devId))
        {
            Log.Error("Message " + def.Name + " should have a originator client id, but doesn't.");
            return null;
        }

        // Notifications flagged None get a new transaction id, not the parsed one.
        if (def.ProcessingFlag == NotificationProcessingFlag.None)
        {
            transId = TransactionHelper.GetTransactionId();
        }

        if (this.Devices.TryGetValue(devId, out type))
        {
            Input input1 = new Input(def.Name!) { TransactionId = transId, DeviceId = devId, ApiId = apiId, DeviceType = type };

            if (!string.IsNullOrEmpty(state.Result))
            {
                // The result is treated as JSON when wrapped in braces or brackets. For example,
                // {"a":1} becomes a token and OK stays a string. A wrapped value that is not valid
                // JSON throws in Parse, and HandleMessage turns that into an Error input.
                bool json = (state.Result.StartsWith("{") && state.Result.EndsWith("}")) || (state.Result.StartsWith("[") && state.Result.EndsWith("]"));
                input1.SetResource(json ? JToken.Parse(state.Result) : state.Result);
            }
            return input1;
        }

        Log.Error("Message " + def.Name + " for device " + devId + " device type not found.");
        return null;
    }

    /// <summary>
    /// Chooses the handling by the definition's processing flag. Discovery yields NewDevices,
    /// Disconnect removes the device from Devices and yields null, and anything else yields a
    /// device notification. Any non-null result is stamped with the broker address as its
    /// ApiInstanceId.
    /// </summary>
    private Input? PrepareMessage(string topic, string apiId, NotifyDefinition def, ResponseState state, JToken? node, List<IParserDataObject>? objs)
    {
        Input? input = null;
        switch (def.ProcessingFlag)
        {
            case NotificationProcessingFlag.DiscoverDevices:
                input = this.PrepareNewDevicesMessage(node!, apiId);
                break;

            case NotificationProcessingFlag.Disconnect:
                Log.Debug("Disconnect message received.");

                Input? msg = (JsonDataParser.GetDataObject("Input", objs) as Input);
                if ((msg!) != null && !string.IsNullOrEmpty(msg!.DeviceId))
                {
                    string? type;
                    this.Devices.TryRemove(msg.DeviceId!, out type);
                }
                else
                {
                    Log.Error("Message " + def.Name + " should have a device id, but doesn't.");
                }

                break;

            default:
                input = this.GetMessageFromNotification(topic, apiId, def, state, objs);
                break;
        }

        if (input != null)
        {
            input.ApiInstanceId = this.StateObject.GetSettings().ApiIpAddress;
        }
        return input;
    }

    /// <summary>
    /// Runs a device command. The template objects are the command followed by the settings.
    /// Publish and Observe first subscribe any linked response topics not auto-subscribed, then
    /// publish unless the response subscription returned Error. Observe always replies Success.
    /// Publish replies with the last linked-subscription result, which is null when none was
    /// subscribed. Subscribe and CancelObserve change subscriptions.
    /// </summary>
    private async Task<Input> ProcessDeviceCommands(Input msg, MqttApi apidefs, MessageDefinition msgDefs)
    {
        JsonDataParser parser = new JsonDataParser();
        MqttSettings settings = this.StateObject.GetSettings();
        var objList = new List<IParserDataObject>() { msg, settings };
        Input? rmsg = null;
        switch (msgDefs.MessageType)
        {
            case MessageType.Publish:
            case MessageType.Observe:
                PublishDefinition? publishDef = msgDefs as PublishDefinition;

                if (publishDef == null)
                {
                    var errorMsg = $"No message processing definition for message {msg.MessageId} found.";
                    return this.Error(errorMsg)!;
                }

                // The response topic is registered before the command is published, so a reply
                // that arrives straight after publishing can already be matched.
                if (!string.IsNullOrEmpty(publishDef.LinkedSuccessSubscribeDefinition))
                {
                    rmsg = await SubscribeForCommandResponse(msg, apidefs, publishDef.LinkedSuccessSubscribeDefinition, parser, objList).ConfigureAwait(false);
                }

                if (!string.IsNullOrEmpty(publishDef.LinkedErrorSubscribeDefinition))
                {
                    rmsg = await SubscribeForCommandResponse(msg, apidefs, publishDef.LinkedErrorSubscribeDefinition, parser, objList).ConfigureAwait(false);
                }

                // rmsg holds only the later subscription's result when both links exist, because
                // the second call overwrites it.
                if (rmsg?.MessageId != "Error")
                {
                    // The message id returned by PublishMessage is not checked; 0 means no message
                    // was sent.
                    await this.PublishMessage(publishDef, objList, parser).ConfigureAwait(false);
                }

                if (msgDefs.MessageType == MessageType.Observe)
                {
                    rmsg = this.Success("Success");
                }
                break;

            case MessageType.Subscribe:
                rmsg = await this.SubscribeToMsg(msg, msgDefs as SubscribeDefinition, objList, parser).ConfigureAwait(false);
                break;

            case MessageType.CancelObserve:
                CancelObserveDefinition? unDefs = msgDefs as CancelObserveDefinition;
                if (unDefs != null)
                {
                    string topic = parser.GetTopic(objList, unDefs.TopicTemplate, unDefs.TopicParams);
                    if (string.IsNullOrEmpty(topic))
                    {
                        return this.Error("Empty topic for message " + msg.MessageId)!;
                    }

                    // Unsubscribes every client, using the shared prefix when shared subscriptions
                    // are enabled, and removes the topic mapping.
                    bool success = this.Unsubscribe(topic, settings.EnableSharedSub);
                    rmsg = success ? this.Success("Unsubscribe success") : this.Error("Unsubscribe from " + topic + " failed");
                }
                else
                {
                    return this.Error(string.Format("Empty cancel observe definition for message {0}", msg))!;
                }
                break;

            default:
                return this.Error(string.Format("Can't process {0}, unknown operation.", msg))!;
        }

        return rmsg;
    }

    /// <summary>
    /// Definitions marked AutoSubscribe were already subscribed at registration, so they return
    /// null here. A missing or non-subscribe definition returns Error.
    /// </summary>
    private async Task<Input?> SubscribeForCommandResponse(Input msg, MqttApi apidefs, string? subscribeDefName, StructuredDataParser parser, List<IParserDataObject> objList)
    {
        Input? rmsg = null;

        SubscribeDefinition? subs = apidefs.GetMessageDef(subscribeDefName!) as SubscribeDefinition;
        if (subs == null)
        {
            return this.Error("Empty subscribe definition for message " + msg.MessageId)!;
        }

        if (subs.AutoSubscribe == false)
        {
            rmsg = await SubscribeToMsg(msg, subs, objList, parser).ConfigureAwait(false);
        }

        return rmsg;
    }

    /// <summary>
    /// Synchronous publish through the root client. The returned value is the MQTT message id.
    /// </summary>
    private ushort Publish(string topic, string msg, int level, bool retain = false)
    {
        return this.mqttClients[0].Publish(topic, Encoding.UTF8.GetBytes(msg), (byte)level, retain);
    }

    /// <summary>
    /// Thread-pool wrapper around the same root-client publish, used by PublishMessage.
    /// </summary>
    private async Task<ushort> PublishAsync(string topic, string message, int qosLevel, bool retain = false)
    {
        return await Task.Run(() => this.mqttClients[0].Publish(topic, Encoding.UTF8.GetBytes(message), (byte)qosLevel, retain));
    }

    /// <summary>
    /// Returns the message id, or 0 when the topic or payload template resolves to empty so nothing
    /// was sent.
    /// </summary>
    private async Task<ushort> PublishMessage(PublishDefinition msgDefs, List<IParserDataObject> objects, StructuredDataParser parser)
    {
        string topic = parser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams);
        if (string.IsNullOrEmpty(topic))
        {
            Log.Error("Topic is empty");
            return 0;
        }

        if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
        {
            string payloadText = parser.GetPayload(objects, msgDefs);
            if (!string.IsNullOrEmpty(payloadText))
            {
                var msgId = await this.PublishAsync(topic, payloadText, (byte)msgDefs.QOS, msgDefs.RetainFlag);
                Log.Debug(string.Format("publish to topic {0}, with text {1}, retained {2}, msg id {3} ", topic, payloadText, msgDefs.RetainFlag, msgId));
                return msgId;
            }
        }

        return 0;
    }

    /// <summary>
    /// Synchronous counterpart of PublishMessage used for the presence message during registration.
    /// It also returns 0 when nothing was sent.
    /// </summary>
    private ushort PublishPresence(PublishDefinition msgDefs, List<IParserDataObject> objects, StructuredDataParser parser)
    {
        string topic = parser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams);
        if (string.IsNullOrEmpty(topic))
        {
            Log.Error("Topic is empty");
            return 0;
        }

        if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
        {
            string payloadText = parser.GetPayload(objects, msgDefs);
            if (!string.IsNullOrEmpty(payloadText))
            {
                return this.Publish(topic, payloadText, (byte)msgDefs.QOS, msgDefs.RetainFlag);
            }
        }

        return 0;
    }

    /// <summary>
    /// Tries to reconnect each queued client and dequeues the ones that succeed. Subscriptions and
    /// presence are then reapplied for the stored API definitions, even if some clients still
    /// failed. Only an empty queue restores the initialized flag; otherwise the timer is started
    /// for another round.
    /// </summary>
    private void ReconnectOnTimedEvent(object? source, ElapsedEventArgs e)
    {
        MqttSettings settings = this.StateObject.GetSettings();

        foreach (MqttClient client in this.waitingToReconnectClients.Values)
        {
            string msg;
            if (this.Connect(client, client.ClientId!, settings, out msg))
            {
                MqttClient removedClient;
                this.waitingToReconnectClients.TryRemove(client.ClientId!, out removedClient);
            }
            else
            {
                Log.Error("Client " + client.ClientId + " reconnect attempt failed. " + msg);
            }
        }

        this.ApplyRegistrationDefs(settings, this.StateObject.GetApiDefinitions());
        if (!this.waitingToReconnectClients.Any())
        {
            this.StateObject.Initialized(true);
        }
        else
        {
            this.reconnectTimer?.Start();
        }
    }

    /// <summary>
    /// Publishes the API's publish definition flagged Connect, with settings as the only template
    /// object. It returns false only when no such definition exists.
    /// </summary>
    private bool PublishClientConnected(IParserDataObject settings, MqttApi apiDefs)
    {
        JsonDataParser parser = new JsonDataParser();
        List<IParserDataObject> objects = new List<IParserDataObject>() { settings };
        MessageDefinition? msgDefs;
        msgDefs = apiDefs.GetPublishMessageDef(RequestProcessingFlag.Connect);
        if (msgDefs == null)
        {
            Log.Error("No Register definition is found.");
            return false;
        }

        PublishDefinition? publishDef = msgDefs as PublishDefinition;
        this.PublishPresence(publishDef!, objects, parser);
        return true;
    }

    /// <summary>
    /// Writes the whole StateObject.Storage through the store, after RegisterAPI and UnregisterAPI
    /// change it.
    /// </summary>
    private void StoreSettings()
    {
        this.mqttStore!.Save(this.StateObject.Storage!);
    }

    /// <summary>
    /// Thread-pool wrapper around a root-client subscribe that returns the message id.
    /// </summary>
    private async Task<ushort> SubscribeAsync(string[] topics, byte[] qosLevels)
    {
        return await Task.Run(() => this.mqttClients[0].Subscribe(topics, qosLevels));
    }

    /// <summary>
    /// Retained definitions subscribe only the root client, on the plain topic. Other definitions
    /// subscribe every client, on the shared-prefixed topic when shared is set. For example,
    /// dev/+/s becomes $share/DRATAVOConnectMQTTPAGroup/dev/+/s. The mapping is keyed by the
    /// unprefixed topic, matching the topic that received messages carry. Broker results are only
    /// logged, so a mapping is stored even if the broker rejects the subscription.
    /// </summary>
    void Subscribe(String apiId, SubscribeDefinition def, String topic, byte qos, bool shared = false)
    {
        if (!this.mqttClients.Any())
        {
            Log.Error("No mqtt clients available. Subscription failed.");
            return;
        }

        if (def.Retained)
        {
            var msgId = this.mqttClients[0].Subscribe(new string[] { topic }, new byte[] { qos });
            Log.Debug(string.Format("Client {0} subscribed to topic {1}; msg id {2} ", mqttClients[0].ClientId, topic, msgId));
            this.ResponseInterData[topic] = new IncomingMessageHandlingInfo {
                MsgDef = def,
                ApiId = apiId
            };
            return;
        }

        string fullTopic = topic;
        if (shared)
        {
            fullTopic = $"{SharedSubTopicPrefix}/{topic}";
        }

        foreach (var client in this.mqttClients)
        {
            var msgId = client.Subscribe(new string[] { fullTopic }, new byte[] { qos });
            Log.Debug(string.Format("Client {0} subscribed to topic {1}; msg id {2} ", client.ClientId, fullTopic, msgId));
        }

        this.ResponseInterData[topic] = new IncomingMessageHandlingInfo {
            MsgDef = def,
            ApiId = apiId
        };
    }

    /// <summary>
    /// Subscribes every definition marked AutoSubscribe, with the settings as the only template
    /// object. It returns true whenever it completes; there is no false path.
    /// </summary>
    private bool SubscribeToAutoTopics(MqttSettings settings, MqttApi apidefs)
    {
        JsonDataParser parser = new JsonDataParser();
        List<IParserDataObject> objects = new List<IParserDataObject>() { settings };
        foreach (var msgDefs in apidefs.Definitions.Values)
        {
            if (msgDefs.MessageType == MessageType.Subscribe)
            {
                SubscribeDefinition? subsDefs = msgDefs as SubscribeDefinition;
                if (subsDefs != null)
                {
                    if (subsDefs.AutoSubscribe == true)
                    {
                        string topic = parser.GetTopic(objects, subsDefs.TopicTemplate, subsDefs.TopicParams);
                        this.Subscribe(apidefs.Id, subsDefs, topic, (byte)subsDefs.QOS, settings.EnableSharedSub);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Resolves the topic from the command and settings and maps it before subscribing. The mapping
    /// stays even when Subscribe finds no clients and returns early. Success is returned whether or
    /// not the broker accepted the subscription.
    /// </summary>
    private async Task<Input?> SubscribeToMsg(Input msg, SubscribeDefinition? msgDefs, List<IParserDataObject> objects, StructuredDataParser parser)
    {
        string topic = parser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams);
        if (string.IsNullOrEmpty(topic))
        {
            return this.Error(string.Format("Empty response subscription topic for message {0}", msg))!;
        }

        this.ResponseInterData[topic] = new IncomingMessageHandlingInfo {
            MsgDef = msgDefs,
            ApiId = msg.ApiId
        };

        MqttSettings settings = this.StateObject.GetSettings();
        this.Subscribe(msg.ApiId, msgDefs, topic, (byte)msgDefs.QOS, settings.EnableSharedSub);
        return this.Success("Success");
    }

    /// <summary>
    /// Thread-pool wrapper around a root-client unsubscribe that returns the message id.
    /// </summary>
    private async Task<ushort> UnsubscribeAsync(string[] topics)
    {
        return await Task.Run(() => this.mqttClients[0].Unsubscribe(topics));
    }

    /// <summary>
    /// Unsubscribes every client and treats a message id of 0 as a failure. The topic mapping is
    /// removed whatever the outcome. It returns true only if no client failed, which includes an
    /// empty client list.
    /// </summary>
    private bool Unsubscribe(string topic, bool shared = false)
    {
        string fullTopic = topic;
        if (shared)
        {
            fullTopic = $"{SharedSubTopicPrefix}/{topic}";
        }

        bool failed = false;
        foreach (var client in this.mqttClients)
        {
            var msgId = client.Unsubscribe(new string[] { fullTopic });
            if (msgId != 0)
            {
                Log.Debug(string.Format("Client {0} Unsubscribed from {1} with msg {2} ", client.ClientId, topic, msgId));
            }
            else
            {
                Log.Debug(string.Format("Client {0} Failed to unsubscribe from {1} with msg {2} ", client.ClientId, topic, msgId));
                failed = true;
            }
        }

        IncomingMessageHandlingInfo? handlingInfo;
        if (this.ResponseInterData.TryRemove(topic, out handlingInfo))
        {
            Log.Debug("remove data with API id " + handlingInfo.ApiId + ", msg def " + handlingInfo.MsgDef.Name);
        }
        return !failed;
    }

    /// <summary>
    /// Pairs a subscribed topic with the API id and subscribe definition that HandleMessage uses to
    /// interpret messages arriving on it.
    /// </summary>
    private class IncomingMessageHandlingInfo
    {
        public string? ApiId { get; set; }
        public SubscribeDefinition? MsgDef { get; set; }

        public IncomingMessageHandlingInfo()
        {
        }
    }

    /// <summary>
    /// Logger named after the declaring type, MqttHandler.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
}

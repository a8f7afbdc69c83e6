/*
 * Simulates a networked printer that talks over MQTT. It keeps its settings in a serializable
 * State, reads JSON requests that arrive as raw bytes, and publishes replies on a response topic
 * and alerts or notifications on a notification topic. Initialize must run before any member that
 * touches Handler, Configuration, SettingsHelper or State. HandleRequestMessage picks a branch by
 * method name. Settings requests read logs, echo alert additions, run a named action, or merge
 * values into State. File requests reply at once and then download or notify. Changing the broker
 * address swaps the handler's configuration and falls back to the last working one if the restart
 * fails.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.RegularExpressions;
using Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.MqttRpc.Zebra.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra
{
    /// <summary>
    /// The KnownType attributes name the two concrete subclasses, so a data contract serializer can
    /// resolve them when the declared type is this abstract base.
    /// </summary>
    [KnownType(typeof(MqttRpcZD))]
    [KnownType(typeof(MqttRpcZQ))]
    public abstract class MqttRpcDevice : IMqttSimulator
    {
        /// <summary>
        /// JSON key in the file-download parameters whose value is the URL to fetch.
        /// </summary>
        private const string FileDownLoadUrl = "web_address";
        /// <summary>
        /// Name of the log file that GetLogs reads from the local log directory.
        /// </summary>
        private const string LogFileName = "MqttZebraSimulator.log";

        /// <summary>
        /// First segment of every topic built by GetTopic. It is also copied into each
        /// MQTTConfiguration this class creates.
        /// </summary>
        public string TenantId = "zebra";
        /// <summary>
        /// Second topic segment, so each device gets its own request, response and notification
        /// topics. The attributes make it required and non-null in JSON.
        /// </summary>
        [JsonPropertyName("DeviceId")]
        [Common.JsonExtensions.DisallowNull("DeviceId")]
        [JsonRequired]
        public string DeviceId { get; set; }

        /// <summary>
        /// State is replaced as a whole by Initialize, by the settings merge and by a full defaults
        /// restore. Code that keeps a reference across those calls sees the old object.
        /// </summary>
        [JsonPropertyName("State")]
        public State State { get; set; }

        /// <summary>
        /// Last topic segment for each topic kind. GetTopic indexes this map directly, so a
        /// TopicEnum value missing here throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<TopicEnum, string> Topics = new()
        {
            { TopicEnum.Connected, nameof(Messages.MessageType.connected).ToLower() },
            { TopicEnum.Request, nameof(Messages.MessageType.command).ToLower() },
            { TopicEnum.Response, nameof(Messages.MessageType.response).ToLower() },
            { TopicEnum.Notification, nameof(Messages.MessageType.notification).ToLower() },
        };

        private MQTTHandler Handler { get; set; }

        /// <summary>
        /// The last MQTT configuration known to start. It is the fallback when a new configuration
        /// fails, and it supplies certificates and default credentials for every new configuration.
        /// </summary>
        private MQTTConfiguration Configuration { get; set; }

        protected SimulatorSettingsHelper SettingsHelper { get; set; }
        
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Lets incoming requests carry numbers as quoted strings.
        /// </summary>
        private static readonly JsonSerializerOptions JsonDeserializerOptions = new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// Options for outgoing replies. With DefaultIgnoreCondition.Never, a null result is still
        /// written, so success replies carry an explicit "result": null. IncludeFields serializes
        /// public fields.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.Never,
            IncludeFields = true,
            WriteIndented = true
        };

        /// <summary>
        /// Used only by SaveAsync. Nothing in this class assigns it, so it must be set before
        /// SaveAsync is called.
        /// </summary>
        protected Common.SimulatorPersister persister;
        /// <summary>
        /// Created only by InitializeAlerts when alerts are enabled, which is why Close uses a
        /// null-conditional call.
        /// </summary>
        protected System.Timers.Timer alertsTimer;

        protected MqttRpcDevice()
        {
        }

        /// <summary>
        /// Stops periodic alerts only. The MQTT connection is left as it is.
        /// </summary>
        public void Close()
        {
            alertsTimer?.Dispose();
        }
        
        /// <summary>
        /// Returns whatever Handler.Start reports. No broker connect call is made here, unlike
        /// StartAsync.
        /// </summary>
        public async Task<bool> Connect() => Handler.Start();

        public bool IsConnected() => Handler.IsConnected();
        
        public bool IsDisconnecting() => Handler.IsDisconnecting();

        /// <summary>
        /// Always reports true once the handler's disconnect has finished.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Builds "tenant/device/kind". For example, TenantId "t1", DeviceId "D42" and
        /// TopicEnum.Response give "t1/D42/response".
        /// </summary>
        public string GetTopic(TopicEnum topic, string topicParameters = "") => $"{TenantId}/{DeviceId}/{Topics[topic]}";

        public async Task SaveAsync()
        {
            await persister.SaveToFileAsync(this, useNewtonSoft: true).ConfigureAwait(false);
        }

        /// <summary>
        /// With isLwt true the message reports Connected = false, so the same builder makes both
        /// the online message and the offline one. Its own options drop null state fields, unlike
        /// the shared serializer options.
        /// </summary>
        public string GetConnectionStateMessage(bool isLwt)
        {
            ConnectedMessageInfo parameters = new()
            {
                Connected = !isLwt,
                ApiVersion = 1,
                ApplName = State.appl_name,
                ApplLinkOsVersion = State.appl_link_os_version,
                DeviceProductName = State.GetDeviceProductName(),
                Connection1TenantId = State.mqtt_conn1_tenant_id,
                Connection2TenantId = State.mqtt_conn2_tenant_id
            };

            ZebraConnectedMessage msg = new()
            {
                method = Messages.MessageType.connected.ToString(),
                parameters = parameters
            };

            JsonSerializerOptions jsonOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

            return JsonSerializer.Serialize(msg, jsonOptions);
        }

        /// <summary>
        /// Decodes one request and answers it on the response topic. Any exception, such as
        /// malformed JSON or a parameters value that is not an object, is logged by the catch at
        /// the end and no reply is sent.
        /// </summary>
        public async Task HandleRequestMessage(byte[] payload)
        {
            Logger.Information("Start processing request message.");

            try
            {
                string msgTxt = Encoding.UTF8.GetString(payload);

                Logger.Debug("Processing message for {S}: {MsgTxt}.", DeviceId, msgTxt);

                ZebraMessage msg = JsonSerializer.Deserialize<ZebraMessage>(msgTxt, JsonDeserializerOptions);

                // Simulated timeout: the method returns without publishing anything, so the
                // requester waits in vain.
                if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.method))
                {
                    Logger.Information("Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
                    return;
                }
                
                // Simulated failure: an internal-error reply carrying the request id is sent
                // instead of running the action.
                if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.method))
                {
                    ZebraResponse response = new ZebraResponse
                    {
                        id = msg.id.ToString(),
                        error = new ZebraError
                        {
                            code = -32603,
                            message = "Internal error",
                        }
                    };

                    await BuildAndSendResponse(response).ConfigureAwait(false);
                    return;
                }

                Message? responseMessage;

                // Branches that publish their own replies set this to false, so the shared publish
                // at the end is skipped.
                bool sendResponse = true;

                switch (msg.method)
                {
                    case "settings":

                        JsonObject requestedPropsObj = msg.parameters.AsObject();
                        // A log request returns the whole simulator log file as the result and
                        // changes no state.
                        if (requestedPropsObj.ContainsKey("device-syslog-entries"))
                        {
                            responseMessage = new ZebraResponse { id = msg.id.ToString(), result = GetLogs() };
                            break;
                        }

                        // Alert registrations are acknowledged by echoing the request parameters
                        // back unchanged.
                        if (requestedPropsObj.ContainsKey("alerts-add"))
                        {
                            responseMessage = new ZebraResponse { id = msg.id.ToString(), result = msg.parameters };
                            break;
                        }

                        // The || short-circuits, so the settings merge runs only when
                        // ApplyMethodAsync finds none of its action keys. For example,
                        // {"device-reset": ...} returns true and leaves State untouched.
                        // {"device-restore_defaults": "none"} matches no action and is merged as
                        // an ordinary setting.
                        bool settingsApplied = await ApplyMethodAsync(msg.parameters.AsObject()).ConfigureAwait(false)
                            || await ChangeDeviceSettingsAsync<State>(msg.parameters).ConfigureAwait(false);

                        if (settingsApplied)
                        {
                            // On success the result holds the device state that the subclass
                            // builds for the requested keys.
                            responseMessage = new ZebraResponse { id = msg.id.ToString(), result = GetDeviceState(msg.parameters) };
                        }
                        else
                        {
                            responseMessage = new ZebraResponse
                            {
                                id = msg.id.ToString(),
                                error = new ZebraError
                                {
                                    code = -32603,
                                    message = "Internal error"
                                }
                            };
                        }

                        break;
                    case "file-download":

                        // Both the URL key and "digest" must be present: a missing key yields null
                        // and the following ToString throws, which ends in the catch without a
                        // reply.
                        JsonNode? node = JsonSerializer.Deserialize<JsonNode>(msg.parameters.ToString());

                        string? url = node?[FileDownLoadUrl].ToString();

                        string? digest = node?["digest"].ToString();                        

                        // Three outcomes: an empty URL, an absolute http or https URL (a success
                        // reply), or anything else (an invalid-URL reply).
                        if (string.IsNullOrEmpty(url))
                        {
                            Logger.Error("Empty payload for message {MsgId}", msg.id);

                            responseMessage = new ZebraResponse
                            {
                                id = msg.id.ToString(),
                                error = new ZebraError
                                {
                                    code = -32603,
                                    message = $"Empty payload in file download request",
                                }
                            };
                        }
                        else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        {
                            responseMessage = new ZebraResponse
                            {
                                id = msg.id.ToString(),
                                result = null
                            };
                        }
                        else
                        {
                            Logger.Error("string {Url} is not a valid url", url);

                            responseMessage = new ZebraResponse
                            {
                                id = msg.id.ToString(),
                                error = new ZebraError
                                {
                                    code = -32603,
                                    message = $"Invalid URL",
                                }
                            };
                        }

                        // The reply is published here, before the download begins, so the
                        // requester is answered at once. The download task below starts in every
                        // case. InstallFromUrl checks the URL again and reports failure through a
                        // notification.
                        sendResponse = false;

                        string responseFileDownloadTopic = GetTopic(TopicEnum.Response);

                        await Handler.PublishMessageAsync(responseMessage, responseFileDownloadTopic, JsonSerializerOptions, true).ConfigureAwait(false);

                        // Runs without being awaited, so HandleRequestMessage returns while the
                        // download, its notification and the firmware-name update go on in the
                        // background.
                        _ = Task.Run(async () =>
                        {
                            Stopwatch stopwatch = Stopwatch.StartNew();

                            Logger.Information("Starting File download for {S}", DeviceId);

                            bool fileDownloadResult = await InstallFromUrl(url, digest, msg.method).ConfigureAwait(false);
                            
                            stopwatch.Stop();
                            
                            Logger.Information("File download completed for {S}. Result: {Success}, Took: {Round}ms", DeviceId, fileDownloadResult ? "Success" : "Failure", stopwatch.TotalMilliseconds().Round(3));

                            if (fileDownloadResult)
                            {
                                // Only a successful download updates appl_name, taken from the
                                // downloaded URL.
                                UpdateFirmwareVersionFromFileName(url);
                            }
                        });

                        return;

                    case "file-apply_firmware":
                        // The reply is sent first, then a file-download_complete notification
                        // carrying the request id and digest, and then the connection is closed.
                        // Both publishes are awaited before the disconnect, so they go out on the
                        // current connection.
                        JsonNode? firmwareNode = JsonSerializer.Deserialize<JsonNode>(msg.parameters.ToString());
                        // digest is the variable declared in the file-download case. Cases in one
                        // switch share a scope, so it is reused here.
                        digest = firmwareNode?["digest"].ToString();

                        var notification = new ZebraMessage
                        {
                            method = "file-download_complete",
                            parameters =
                            JsonSerializer.SerializeToNode(new
                            {
                                id = msg.id.ToString(),
                                digest
                            })
                        };

                        responseMessage = new ZebraResponse
                        {
                            id = msg.id.ToString(),
                            result = null
                        };

                        sendResponse = false;

                        string responseTopicApplyFirmware = GetTopic(TopicEnum.Response);
                        string notificationTopicApplyFirmware = GetTopic(TopicEnum.Notification);

                        await Handler.PublishMessageAsync(responseMessage, responseTopicApplyFirmware, JsonSerializerOptions, true).ConfigureAwait(false);

                        await Handler.PublishMessageAsync(notification, notificationTopicApplyFirmware, JsonSerializerOptions).ConfigureAwait(false);

                        await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);

                        return;
                    // Unrecognised methods get an invalid-request error carrying the same id.
                    default:
                        string errMsg = "Unknown message " + msg.method;
                        Logger.Debug(errMsg);
                        responseMessage = new ZebraResponse
                        {
                            id = msg.id.ToString(),
                            error = new ZebraError
                            {
                                code = -32600,
                                message = "Invalid Request"
                            }
                        };

                        break;
                }

                if (sendResponse)
                {
                    string responseTopic = GetTopic(TopicEnum.Response);

                    await Handler.PublishMessageAsync(responseMessage, responseTopic, JsonSerializerOptions, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Can't process message; Internal error {ExMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when action-failure simulation and the alert flag are both on. It also
        /// needs an empty failure list, meaning every action fails, or a list that contains the
        /// name passed in. Example: list ["settings"] gives true for "settings" and false for
        /// "file-download".
        /// </summary>
        public bool ShouldActionSimulateError(string msgId)
        {
            if (SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled && SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ShouldMetaTransactionSendAlert)
            {
                if (SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.IsNullOrEmpty() || SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Contains(msgId))
                {
                    return true;
                }
            }

            return false;
        }

        private async Task BuildAndSendResponse(Message responseMessage)
        {
            string responseTopic = GetTopic(TopicEnum.Response);

            await Handler.PublishMessageAsync(responseMessage, responseTopic, JsonSerializerOptions, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Must run before anything else. It wires the handler and configuration, gets the settings
        /// helper, and then builds a fresh State through the subclass.
        /// </summary>
        public void Initialize(MQTTConfiguration configuration, MQTTHandler handler)
        {
            Handler = handler;
            Configuration = configuration;
            SettingsHelper = SimulatorSettingsHelper.GetInstance();
            State = GenerateState();
        }

        /// <summary>
        /// Subclasses return a new default State. The same call also serves a
        /// "device-restore_defaults": "all" request.
        /// </summary>
        public abstract State GenerateState();

        /// <summary>
        /// alertsPeriod is in seconds. For example, 30 gives a 30000 ms interval that repeats,
        /// since AutoReset stays at its default. A zero or negative period makes the Timer
        /// constructor throw when alerts are enabled.
        /// </summary>
        public void InitializeAlerts(bool alertsEnabled, int alertsPeriod)
        {
            if (alertsEnabled)
            {
                alertsTimer = new System.Timers.Timer(1000 * alertsPeriod);
                alertsTimer.Elapsed += AlertsTimerElapsed;
                alertsTimer.Enabled = alertsEnabled;
            }
        }

        /// <summary>
        /// Publishes a fixed paper-out alert stamped with local time in "yyyy-MM-dd HH:mm:ss"
        /// format.
        /// </summary>
        public void SendAlert()
        {
            ProcessAlert(new RpcAlert()
            {
                Condition_Id = "PAPER OUT",
                Condition_State = "SET",
                Type_Id = "ALERT",
                Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
        }

        /// <summary>
        /// Starts the handler and then returns the result of the awaited broker connect. The value
        /// returned by Start is not checked.
        /// </summary>
        public async Task<bool> StartAsync()
        {
            Handler.Start();
            return await Handler.ConnectAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the current State's active IP from the network manager and returns that State
        /// object.
        /// </summary>
        public State UpdateIp(State state)
        {
            State.interface_network_active_ip_addr = SettingsHelper.NetworkManager.GetIpAddress();
            return State;
        }

        public string GetIId() => DeviceId;

        public string GetIpAddress() => State.interface_network_active_ip_addr;
        
        public bool SetIpAddress(string ipAddress)
        {
            State.interface_network_active_ip_addr = ipAddress;
            return true;
        }

        /// <summary>
        /// Writes to the error-simulation options held by SettingsHelper, not to this device's
        /// State.
        /// </summary>
        public void SetDelay(int delay) => SettingsHelper.ErrorSimulationOptions.DelayMs = delay;

        public void ToggleFail() => SettingsHelper.ErrorSimulationOptions.Fail = !SettingsHelper.ErrorSimulationOptions.Fail;

        /// <summary>
        /// Waits three seconds before switching the download-failure flag, so a change requested
        /// now takes effect for later downloads.
        /// </summary>
        private async Task SetFileDownloadSimulationMode(bool fileDownloadFailureSimMode)
        {
            await Task.Delay(3000);
            SettingsHelper.DownloadFileOptions.SimulateFileDownloadFailure = fileDownloadFailureSimMode;
        }

        /// <summary>
        /// Opens the log with FileShare.ReadWrite so it can be read while the logger still has it
        /// open for writing. The path is joined with a backslash. A missing file throws into the
        /// request handler's catch.
        /// </summary>
        private ZebraLogs GetLogs()
        {
            using (var fileStream = new FileStream(Dratavo.Connect.Common.LocalSettings.Paths.GetPathLog() + @"\" + LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var textReader = new StreamReader(fileStream, Encoding.Default))
                return new ZebraLogs() { DeviceLogEntries = textReader.ReadToEnd() };
        }
        
        /// <summary>
        /// Subclasses decide which state keys to report, based on the requested properties.
        /// </summary>
        internal abstract JsonObject GetDeviceState(JsonNode? requestedProps);

        /// <summary>
        /// Merges requested settings by round-tripping State through JSON. It serializes State to
        /// an object, replaces each key named in the request with the value's text form, and
        /// deserializes the result as T. Example: {"appl_name": "X"} overwrites only appl_name. A
        /// numeric value such as 5 is stored as the string "5".
        /// </summary>
        internal virtual async Task<bool> ChangeDeviceSettingsAsync<T>(JsonNode? newState) where T : State
        {
            JsonObject currentState = JsonNode.Parse(JsonSerializer.Serialize(State))!.AsObject();

            var dictionary = newState.AsObject().ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var item in dictionary)
            {
                // Null values are skipped, so a request can never clear a setting by sending null.
                if (item.Value == null || item.Value.GetValue<object>() == null)
                {
                    continue;
                }
                currentState.Remove(item.Key);
                currentState.Add(item.Key, item.Value.ToString());
            }

            // T chooses which State subclass the merged JSON becomes.
            State = JsonSerializer.Deserialize<T>(currentState.ToJsonString())!;

            if (newState["mqtt-conn1-server_address"] != null && newState["mqtt-conn1-server_address"]?.GetValue<object>() != null)
            {
                var serverAddress = newState["mqtt-conn1-server_address"].ToString().Split(':');
                if (serverAddress.Length != 2)
                {
                    return false;
                }

                MQTTConfiguration newConfig = new MQTTConfiguration()
                {
                    Address = serverAddress[0],
                    Port = int.Parse(serverAddress[1]),
                    TenantId = TenantId,
                    CaCertificatePath = Configuration.CaCertificatePath,
                    CaCertPassword = Configuration.CaCertPassword,
                    ClientCertificatePath = Configuration.ClientCertificatePath,
                    ClientCertPassword = Configuration.ClientCertPassword,
                    Username = newState["mqtt-conn1-username"] != null && newState["mqtt-conn1-username"] != null ?
                    State.mqtt_conn1_username : Configuration.Username,
                    Password = newState["mqtt-conn1-password"] != null && newState["mqtt-conn1-password"] != null ?
                    State.mqtt_conn1_password : Configuration.Password
                };

                // Returns the outcome of the broker switch. When connection 1 changes, connection
                // 2 is not examined in the same request.
                return await ChangeMqttSettingsAsync(newConfig).ConfigureAwait(false);
            }

            // Same rule as connection 1, using the connection 2 keys and credentials.
            if (newState["mqtt-conn2-server_address"] != null && newState["mqtt-conn2-server_address"]?.GetValue<object>() != null)
            {
                var serverAddress = newState["mqtt-conn2-server_address"].ToString().Split(':');
                if (serverAddress.Length != 2)
                {
                    return false;
                }

                MQTTConfiguration newConfig = new MQTTConfiguration()
                {
                    Address = serverAddress[0],
                    Port = int.Parse(serverAddress[1]),
                    TenantId = TenantId,
                    CaCertificatePath = Configuration.CaCertificatePath,
                    CaCertPassword = Configuration.CaCertPassword,
                    ClientCertificatePath = Configuration.ClientCertificatePath,
                    ClientCertPassword = Configuration.ClientCertPassword,
                    Username = newState["mqtt-conn2-username"] != null && newState["mqtt-conn2-username"] != null ?
                    State.mqtt_conn2_username : Configuration.Username,
                    Password = newState["mqtt-conn2-password"] != null && newState["mqtt-conn2-password"] != null ?
                    State.mqtt_conn2_password : Configuration.Password
                };

                return await ChangeMqttSettingsAsync(newConfig).ConfigureAwait(false);
            }


            // Reached when no broker address changed; the merge alone counts as success.
            return true;
        }

        /// <summary>
        /// Checks action keys in a fixed order and acts on the first match. Most actions only
        /// return true, which makes the caller skip the settings merge. False means no action key
        /// was found.
        /// </summary>
        private async Task<bool> ApplyMethodAsync(JsonObject requestedMethod)
        {
            if (requestedMethod.TryGetPropertyValue("device-print_2key", out var value))
            {
                return true;
            }
            if (requestedMethod.TryGetPropertyValue("device-print_out_report", out value))
            {
                return true;
            }
            if (requestedMethod.TryGetPropertyValue("file-cert_expiration", out value))
            {
                return true;
            }
            if (requestedMethod.TryGetPropertyValue("device-reset", out value))
            {
                return true;
            }
            // Only the value "all" resets State. Any other value falls through to the remaining
            // checks.
            if (requestedMethod.TryGetPropertyValue("device-restore_defaults", out value) && value.ToString() == "all")
            {
                // reset state
                State = GenerateState();
                return true;
            }

            // Rebuilds the configuration from the current Configuration, which is the last one
            // that started. After a successful connection 1 change, a restore therefore reconnects
            // to the new address, not the first one.
            if (requestedMethod.TryGetPropertyValue("mqtt-restore_defaults", out value))
            {
                var addDefaultMqttConfiguration = new MQTTConfiguration()
                {
                    Address = Configuration.Address,
                    Port = Configuration.Port,
                    TenantId = TenantId,
                    CaCertificatePath = Configuration.CaCertificatePath,
                    CaCertPassword = Configuration.CaCertPassword,
                    ClientCertificatePath = Configuration.ClientCertificatePath,
                    ClientCertPassword = Configuration.ClientCertPassword,
                    Username = Configuration.Username,
                    Password = Configuration.Password
                };

                return await ChangeMqttSettingsAsync(addDefaultMqttConfiguration).ConfigureAwait(false);
            }

            return false;
        }

        /// <summary>
        /// Stops the handler, swaps in the new configuration and restarts it. If the start fails,
        /// the previous Configuration is reapplied and restarted, the result of that restart is not
        /// checked, and false is returned. Configuration is replaced only after a successful start.
        /// </summary>
        private async Task<bool> ChangeMqttSettingsAsync(MQTTConfiguration mqttConfig)
        {
            await Handler.StopAsync().ConfigureAwait(false);
            Handler.ChangeConfig(mqttConfig);

            if (!Handler.Start())
            {
                Logger.Error("Failed to restore default MQTT Configuration.");
                await Handler.StopAsync().ConfigureAwait(false);

                Handler.ChangeConfig(Configuration);
                Handler.Start();
                return false;
            }

            Configuration = mqttConfig;
            return true;
        }
        
        /// <summary>
        /// Downloads only http or https URLs, using the shared download and error-simulation
        /// options. Either way it publishes a file-download_complete notification with the digest.
        /// A failure adds errorCode 6 and an errorStatus list. The return value tells the caller
        /// whether to update the firmware name.
        /// </summary>
        public async Task<bool> InstallFromUrl(string url, string digest, string msgId)
        {
            ZebraMessage notification;
            
            var isValidUri = Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            
            if (!isValidUri)
            {
                Logger.Warning("string {Url} is not a valid url", url);
            }

            var result = isValidUri && await FileDownloadHelper
                .DownloadFile(uri!, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, msgId)
                .ConfigureAwait(false);

            if (result)
            {
                Logger.Debug("Installation success for {S}", DeviceId);

                notification = new ZebraMessage
                {
                    method = "file-download_complete",
                    parameters = JsonSerializer.SerializeToNode(new { digest })
                };
            }
            else
            {
                Logger.Debug("Installation failed for {S}", DeviceId);

                notification = new ZebraMessage
                {
                    method = "file-download_complete",
                    parameters = JsonSerializer.SerializeToNode(new
                    {
                        digest,
                        errorCode = 6,
                        errorStatus = new[]
                        {
                            1,
                            40101,
                            221
                        }
                    })
                };
            }

            // The notification goes out even when the URL was rejected before any download.
            string notificationTopic = GetTopic(TopicEnum.Notification);
            await Handler.PublishMessageAsync(notification, notificationTopic, true).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// The match starts at the first "V" followed by two digits, provided ".zpl" appears later
        /// or the string ends there, and runs to the end of the input. Example: ".../V85.20.01.zpl"
        /// sets appl_name to "V85.20.01.zpl". Group 0 is the whole match, so a URL with no such
        /// part leaves appl_name unchanged.
        /// </summary>
        public void UpdateFirmwareVersionFromFileName(string firmwareFileName)
        {
            var regex = new Regex(@"V\d{2}(?=.*\.zpl|$).*", RegexOptions.None, RegexMatchTimeout.Default);

            var matchedRegExp = regex.Match(firmwareFileName);

            if (!matchedRegExp.Success || matchedRegExp.Groups.Values.FirstOrDefault() == null)
            {
                Logger.Debug("Firmware file name is not expected, please send a proper zpl file if firmware update is expected");
                return;
            }
            
            State.appl_name = matchedRegExp.Groups.Values.FirstOrDefault()!.ToString();
        }

        /// <summary>
        /// Raised by the alerts timer on a thread-pool thread each interval. It publishes a
        /// paper-out alert and then a print event.
        /// </summary>
        protected internal void AlertsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SendAlert();
            SendPrintEventAlert();
        }

        /// <summary>
        /// Flips paperOut on each call and reports the new condition. If it was set, the flag is
        /// cleared and a "PAPER OUT_CLEAR" alert is sent; otherwise the flag is set and a "PAPER
        /// OUT" alert is sent.
        /// </summary>
        public void SendDeviceErrorConditionAlert()
        {
            if (State.paperOut)
            {
                State.paperOut = false;
                ProcessAlert(new RpcAlert()
                {
                    Condition_Id = "PAPER OUT_CLEAR",
                    Condition_State = "SET",
                    Type_Id = "ALERT",
                    Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
            }
            else
            {
                State.paperOut = true;
                ProcessAlert(new RpcAlert()
                {
                    Condition_Id = "PAPER OUT",
                    Condition_State = "SET",
                    Type_Id = "ALERT",
                    Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
            }
        }

        /// <summary>
        /// Stamps State's device id onto the print event and publishes it as the alert data on a
        /// background task.
        /// </summary>
        public void SendPrintEventAlert()
        {
            PrintEvent printEvent = State.PrintEvent;
            printEvent.UniqueDeviceIdentifier = State.device_unique_id;

            _ = Task.Run(async () => await ProcessAlert(new RpcAlert()
            {
                Condition_Id = "PRINT",
                Condition_State = "SET",
                Type_Id = "ALERT",
                Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Data = printEvent
            }).ConfigureAwait(false));
        }

        /// <summary>
        /// Alerts that are not RpcAlert are dropped silently. The rest are wrapped with their data
        /// and error fields and published to the notification topic. Only alerts that carry data,
        /// such as print events, are logged afterwards.
        /// </summary>
        protected async Task ProcessAlert(Alert alert)
        {
            if (alert is not RpcAlert rpcAlert)
            {
                return;
            }

            var msg = new ZebraAlert
            {
                method = "alert",
                parameters = rpcAlert,
                data = rpcAlert.Data,
                errorCode = rpcAlert.ErrorCode,
                errorStatus = rpcAlert.ErrorStatus
            };

            var topic = GetTopic(TopicEnum.Notification);
            await Handler.PublishMessageAsync(msg, topic, false).ConfigureAwait(false);

            if (rpcAlert.Data != null)
            {
                Logger.Information("Published print event to topic {0}, serial number {1}", topic, State.device_unique_id);
            }
        }
    }
}

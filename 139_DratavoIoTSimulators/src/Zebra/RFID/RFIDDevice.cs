/*
 * Simulates an MQTT-connected RFID reader whose configuration lives in a State object that a
 * subclass builds through GenerateState. Initialize must run first, because it supplies the MQTT
 * handler, the settings helper and the State that every other member reads. Incoming command
 * payloads enter HandleRequestMessage, which decodes them and routes each command to a handler
 * that reads or edits State. Each handler's result is published as a reply on the device's
 * response topic. Long-running commands such as firmware and certificate installs are answered at
 * once and report their outcome later as alerts, which share the event topic with the battery
 * alerts raised by the charge-cycle methods. Every topic ends in DeviceId and gains a TenantId
 * prefix when one is set.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.JsonExtensions;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.MQTT.RFID.Helper;
using Dratavo.IoT.Simulators.MQTT.RFID.Model;
using Dratavo.IoT.Simulators.Zebra.RFID.Controllers;
using Dratavo.IoT.Simulators.Zebra.RFID.Model;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Zebra.RFID
{
    /// <summary>
    /// The KnownType attributes register the two concrete subclasses so that DataContract
    /// serialization can write and read an RFIDDevice reference as either of them.
    /// </summary>
    [KnownType(typeof(ZebraRFID))]
    [KnownType(typeof(ZebraRFIDV2))]
    public abstract class RFIDDevice:IMqttSimulator
    {
        /// <summary>
        /// The logger context is taken from the static initializer's declaring type, so subclasses
        /// log under this base class's context as well.
        /// </summary>
        protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly JsonSerializerOptions JsonDeserializerOptions = new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// Maps each topic kind to its base path; GetTopic appends "/" plus DeviceId and, when set,
        /// a TenantId prefix. As an instance field, each device holds its own copy of the map.
        /// </summary>
        private readonly Dictionary<TopicEnum, string> Topics = new()
        {
            {
                TopicEnum.Checkin, "SOTICONNECT/clients/rfid"
            },
            {
                TopicEnum.AlertRequest, "SOTICONNECT/clients/cmnd"
            },
            {
                TopicEnum.AlertResponse, "SOTICONNECT/clients/resp"
            },
            {
                TopicEnum.AlertsPrefix, "SOTICONNECT/clients/event"
            }
        };

        /// <summary>
        /// These are the JSON property names that ChangeDeviceSettingsAsync compares payload keys
        /// against to choose the Wi-Fi or Ethernet branch; any other key is merged through
        /// ConfigDataAdapter.
        /// </summary>
        private string wifiKey = "wifiConfig";
        private string ethKey = "ethConfig";
        /// <summary>
        /// When it is not null, empty or whitespace, this value is prepended with a "/" to every
        /// topic; the empty default leaves topics unprefixed.
        /// </summary>
        public string TenantId = "";
        /// <summary>
        /// Becomes true the first time ChangeDeviceSettingsAsync receives a payload that has no
        /// keys or only null values. Nothing in this class sets it back to false.
        /// </summary>
        private bool InitialCheckinOccurred;
        protected const int MaxCycles = 9;
        private System.Timers.Timer cycleTimer;
        private int cycleCounter = 0;
        private System.Timers.Timer alertsTimer;
        /// <summary>
        /// ChangeDeviceSettingsAsync replaces this with a fresh instance for every key that is
        /// neither wifiConfig nor ethConfig.
        /// </summary>
        protected ConfigDataAdapter configDataAdapter;
        /// <summary>
        /// SaveAsync writes through this persister, so it has to be assigned before SaveAsync is
        /// called.
        /// </summary>
        protected SimulatorPersister? persister = null;

        /// <summary>
        /// Initialize calls this once to build the starting State; each subclass decides which
        /// State model and initial values it starts with.
        /// </summary>
        public abstract State GenerateState();

        /// <summary>
        /// DeserializeAndUpdateState replaces this object wholesale after Ethernet or generic
        /// setting changes, while Wi-Fi edits change fields of the current object in place.
        /// </summary>
        [JsonPropertyName("State")]
        public State State { get; set; } = null!;

        /// <summary>
        /// JsonRequired makes deserialization fail when the property is absent. The value also
        /// serves as the topic suffix, the serial number in the connection message and the
        /// identifier returned by GetIId.
        /// </summary>
        [JsonPropertyName("DeviceId")]
        [DisallowNull("DeviceId")]
        [JsonRequired]
        public string DeviceId { get; set; } = null!;

        /// <summary>
        /// Keeps "1.0" when the serialized device carries no FirmwareVersion.
        /// </summary>
        [JsonPropertyName("FirmwareVersion")]
        [DisallowNull("FirmwareVersion")]
        public string FirmwareVersion { get; set; } = "1.0";

        /// <summary>
        /// Only Initialize assigns this. The connection methods and every publish go through it, so
        /// none of them works before Initialize has run.
        /// </summary>
        private MQTTHandler Handler
        {
            get;
            set;
        } = null!;

        private MQTTConfiguration Configuration
        {
            get;
            set;
        } = null!;

        /// <summary>
        /// Initialize fills this from SimulatorSettingsHelper.GetInstance. Its
        /// ErrorSimulationOptions steer simulated timeouts and errors, and its DownloadFileOptions
        /// steer download behaviour and delays.
        /// </summary>
        protected SimulatorSettingsHelper SettingsHelper { get; set; }

        public string GetIId()
        {
            return DeviceId;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Returns Handler.Start's result wrapped in a task without awaiting anything. Unlike
        /// StartAsync, it does not call ConnectAsync afterwards.
        /// </summary>
        public async Task<bool> Connect()
        {
            return Handler.Start();
        }

        /// <summary>
        /// Reports true once the handler's disconnect completes; an exception from the handler
        /// propagates to the caller instead.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);
            return true;
        }

        public bool IsConnected()
        {
            return Handler.IsConnected();
        }

        public bool IsDisconnecting()
        {
            return Handler.IsDisconnecting();
        }

        public async Task SaveAsync()
        {
            await persister.SaveToFileAsync(this, false).ConfigureAwait(false);
        }


        /// <summary>
        /// A last-will message is DISCONNECTED and carries a timestamp. CONNECTED has a null
        /// timestamp, which is left out because nulls are skipped when writing. ApiVersion is
        /// parsed from IotcVersion with its first character and any dot after it dropped.
        /// </summary>
        public string GetConnectionStateMessage(bool isLwt)
        {
            // With IotcVersion "V.1.1", Substring(1) gives ".1.1" and TrimStart('.') gives "1.1",
            // so ApiVersion becomes 1.1. A version string that does not then parse as a number
            // throws here.
            string apiVersion = State.ReaderVersion.DetailedVersions.IotcVersion.Substring(1).TrimStart('.');
            RFIDConnectMessage checkin = new()
            {
                ConnectionState = isLwt ? "DISCONNECTED" : "CONNECTED",
                Timestamp = isLwt ? DateTime.Now : null,
                DeviceModel = State.ReaderVersion.Model,
                DeviceSerialNo = DeviceId,
                ApiVersion = double.Parse(apiVersion),
                MqttVersion = 3.1
            };

            return JsonSerializer.Serialize(checkin, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull }); ;
        }

        /// <summary>
        /// Example: with DeviceId "R1" and no tenant, AlertResponse becomes its base path plus
        /// "/R1"; with TenantId "t", "t/" is prepended to that string. An enum value missing from
        /// Topics throws KeyNotFoundException.
        /// </summary>
        public string GetTopic(TopicEnum topic, string topicParamerts = "")
        {
            var basicTopic = Topics[topic] + "/" + DeviceId;
            return GetTopicWithTenantIdCheck(basicTopic);
        }

        public string GetIpAddress()
        {
            // Reads the address from the active Wi-Fi configuration only. SetIpAddress writes the
            // same field and always reports true.
            return State.WifiConfig.WifiInterfacedetails.Ipv4Configuration.IpAddress;
        }

        public bool SetIpAddress(string ipAddress)
        {
            State.WifiConfig.WifiInterfacedetails.Ipv4Configuration.IpAddress = ipAddress;
            return true;
        }

        public void SetDelay(int delay)
        {
            // Both setters write to SettingsHelper.ErrorSimulationOptions, which
            // HandleRequestMessage consults before it dispatches any command.
            SettingsHelper.ErrorSimulationOptions.DelayMs = delay;
        }

        public void ToggleFail()
        {
            SettingsHelper.ErrorSimulationOptions.Fail = !SettingsHelper.ErrorSimulationOptions.Fail;
        }

        /// <summary>
        /// Handle Request message
        /// </summary>
        /// <param name="payload">Payload</param>
        /// <returns>Task</returns>
        public async Task HandleRequestMessage(byte[] payload)
        {
            // These are declared before the try so the catch block can echo them. If decoding
            // fails before they are assigned, the error reply carries empty strings for both.
            string messageId = "";
            string command = "";
            Log.Information("Start processing request message.");
            try
            {
                var receivedMessage = Encoding.UTF8.GetString(payload);
                Log.Debug($"Processing message {receivedMessage}.");
                // A payload that is not valid JSON throws here, and the catch replies with code
                // 101. A JSON null literal yields null, so the next line throws into the same
                // path.
                RequestMessage? msg = JsonSerializer.Deserialize<RequestMessage>(receivedMessage);
                messageId = msg.RequestId;
                command = msg.Command;

                // A simulated timeout publishes nothing at all, so the requester never sees a
                // reply for this RequestId.
                if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.Command))
                {
                    Log.Information($"Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
                    return;
                }

                // A simulated error answers with code 101 for the requested command and leaves
                // State untouched.
                if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.Command))
                {
                    Dratavo.IoT.Simulators.Zebra.RFID.Model.Response errorResponse = CreateResponse(101, "Error in processing command");
                    ResponseMessage responseMessage = new ResponseMessage
                    {
                        RequestId = msg.RequestId,
                        Command = msg.Command,
                        ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                        Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(errorResponse))
                    };
                    await BuildAndSendResponse(responseMessage).ConfigureAwait(false);
                    return;
                }

                // Reply codes across the switch: 0 means the command completed, 1 means it was
                // accepted and will finish in the background, and 101 means it failed or is
                // unknown. The Wi-Fi handlers add codes 14, 15 and 17.
                switch (msg.Command)
                {
                    // get_config returns the whole serialized State as CurrentConfig, alongside a
                    // code 0 response.
                    case "get_config":
                        var response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 0, Description = "success" };
                        ResponseMessage responseMessage = new()
                        {
                            Command = "get_config",
                            RequestId = msg.RequestId,
                            ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                            CurrentConfig = JsonNode.Parse(MessageSerializer<State>.SerializeToJson(State)),
                            Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response))
                        };

                        await BuildAndSendResponse(responseMessage).ConfigureAwait(false);
                        break;
                    case "set_config":
                        // HandleSetConfigAction builds the complete reply, including its Response
                        // code, before it is published here.
                        responseMessage = await HandleSetConfigAction(msg, messageId).ConfigureAwait(false);
                        await BuildAndSendResponse(responseMessage).ConfigureAwait(false);
                        break;
                    case "set_os":
                        // The request's OSUpdateDetail string is parsed into an OSUpdateDetail,
                        // and only its Url is used. The Url is wrapped in a one-item list because
                        // FirmwareDownload passes a list to the same installer that certificates
                        // use.
                        OSUpdateDetail osUpdateDetail = new OSUpdateDetail();
                        osUpdateDetail = System.Text.Json.JsonSerializer.Deserialize<OSUpdateDetail>(msg.OSUpdateDetail);
                        List<string> urlList = new() { osUpdateDetail.Url };
                        // A null Url is the only rejection on this path; it is answered with code
                        // 101 and no download starts.
                        if (!urlList.Contains(null))
                        {
                            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response docResponse = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 1, Description = "Command payload is accepted" };
                            ResponseMessage responseDoc = new()
                            {
                                Command = "set_os",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(docResponse))
                            };
                            // The download task starts before the acceptance reply is published
                            // and is not awaited, so the code 1 reply goes out without waiting for
                            // it. The download's result reaches the requester only as a firmware
                            // success or failure alert on the event topic.
                            _ = Task.Run(async () => await FirmwareDownload(urlList, msg.Command).ConfigureAwait(false));
                            await BuildAndSendResponse(responseDoc).ConfigureAwait(false);
                        }
                        else
                        {
                            var responseFailed = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 101, Description = "Error in processing command" };
                            ResponseMessage responseMessageFailed = new()
                            {
                                Command = "set_os",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(responseFailed))
                            };
                            await BuildAndSendResponse(responseMessageFailed).ConfigureAwait(false);
                        }
                        break;
                    case "install_certificate":
                        // certDetails must hold a "type" string and a "url" array of objects with
                        // "key" and "value" fields. A missing type or url throws into the catch,
                        // which replies with code 101.
                        JsonNode certDetails = msg.CertDetails;
                        JsonNode urlArray = certDetails["url"];
                        var type = certDetails["type"].ToString();
                        var certUrlList = new List<String>();
                        var certKeyList = new List<String>();
                        // Keys and URLs are collected in two parallel lists. An entry without
                        // "value" adds null, which rejects the whole request below, while a
                        // missing "key" is kept as null.
                        foreach (JsonNode item in urlArray.AsArray())
                        {
                            string key = item["key"]?.ToString();
                            string value = item["value"]?.ToString();
                            certKeyList.Add(key);
                            certUrlList.Add(value);
                        }
                        if (!certUrlList.Contains(null))
                        {
                            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response docResponse = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 1, Description = "Command payload is accepted" };
                            ResponseMessage responseDoc = new()
                            {
                                Command = "install_certificate",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(docResponse))
                            };
                            // As with set_os, installation runs in the background after the code 1
                            // reply. For example, type "wifi" with a "client_key" entry produces
                            // the client download alert followed by the install alert.
                            _ = Task.Run(async () => await InsatllCertificates(certUrlList,certKeyList, type, msg.Command).ConfigureAwait(false));
                            await BuildAndSendResponse(responseDoc).ConfigureAwait(false);
                        }
                        else
                        {
                            var responseFailed = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 101, Description = "Error in processing command" };
                            ResponseMessage responseMessageFailed = new()
                            {
                                Command = "install_certificate",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(responseFailed))
                            };
                            await BuildAndSendResponse(responseMessageFailed).ConfigureAwait(false);
                        }
                        break;
                    case "delete_wifi_profile":
                    // Both Wi-Fi commands share one handler, which chooses the action from
                    // msg.Command.
                    case "get_wifi":
                        responseMessage = await HandleWifiProfileActions(msg);
                        await BuildAndSendResponse(responseMessage).ConfigureAwait(false);
                        break;
                    // reboot only acknowledges with code 1; State and the connection are left as
                    // they are.
                    case "reboot":
                        var doc = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 1, Description = "Command payload is accepted" };
                        ResponseMessage responseMessage1 = new()
                        {
                            Command = "reboot",
                            RequestId = msg.RequestId,
                            ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                            Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(doc))
                        };
                        await BuildAndSendResponse(responseMessage1).ConfigureAwait(false);
                        break;
                    // An unknown command gets code 101 with the command name echoed back and
                    // CurrentConfig explicitly null.
                    default:
                        string logMessage = $"Unknown command {msg.Command}";
                        Log.Debug(logMessage);

                        var responseDefault = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 101, Description = "Error in processing command" };
                        ResponseMessage msgMessage = new()
                        {
                            Command = msg.Command,
                            RequestId = messageId,
                            ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                            CurrentConfig = null,
                            Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(responseDefault))
                        };
                        await BuildAndSendResponse(msgMessage).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception during decoding or dispatch ends up here, including exceptions
                // from the Wi-Fi and set_config handlers. It is answered with code 101, using
                // whatever command and RequestId were read before the failure.
                Log.Error($"Error processing request message: {e.Message}");
                var responseError = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 101, Description = "Error in processing command" };
                ResponseMessage msgMessageError = new()
                {
                    Command = command,
                    RequestId = messageId,
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion
                };
                msgMessageError.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(responseError));
                await BuildAndSendResponse(msgMessageError).ConfigureAwait(false);
            }
        }

        private async Task BuildAndSendResponse(ResponseMessage responseMessage)
        {
            // Replies always go to the response topic for this DeviceId, with the TenantId prefix
            // when one is set.
            string topic = GetTopic(TopicEnum.AlertResponse);
            await Handler.PublishMessageAsync(responseMessage, topic).ConfigureAwait(false);
        }

        public void Initialize(MQTTConfiguration configuration, MQTTHandler handler)
        {
            // GenerateState runs last, after Handler, Configuration and SettingsHelper are
            // assigned, so those members are already set while a subclass builds State.
            Handler = handler;
            Configuration = configuration;
            SettingsHelper = SimulatorSettingsHelper.GetInstance();
            State = GenerateState();
        }

        public void InitializeAlerts(bool alertsEnabled, int alertsPeriod)
        {
        }

        public void SendAlert()
        {
            // Sends a fixed low-battery alert regardless of the current charge level;
            // CycleAlertSender is the path that checks the level.
            RFIDAlert alert = new RFIDAlert
            {
                Id = "BATTERY_LOW_SET",
                Timestamp = DateTime.Now,
                Type = "ALERT",
                Priority = "HIGH",
                MessageID = "ZEBRA_RFID_HH_ALERTS",
                Description = "low battery, plugin charger"
            };

            // The call is not awaited, so SendAlert returns without waiting for the publish to
            // complete.
            ProcessAlertAsync(alert);
        }

        public async Task<bool> StartAsync()
        {
            // The boolean from Start is ignored; the method reports ConnectAsync's result.
            Handler.Start();
            return await Handler.ConnectAsync().ConfigureAwait(false);
        }

        public async Task<ResponseMessage> HandleWifiProfileActions(RequestMessage? msg)
        {
            // Starts as an empty message, which is what gets returned if the command is neither of
            // the two handled here.
            ResponseMessage responseMessage = new ResponseMessage();

            if (msg.Command == "delete_wifi_profile")
            {
                // DeleteWifiProfile holds the deletion rules and error codes; msg.WifiProfileInfo
                // must carry the "essid" to remove.
                responseMessage = await DeleteWifiProfile(msg.WifiProfileInfo, msg.RequestId);
            }

            if (msg.Command == "get_wifi")
            {
                var response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response { Code = 0, Description = "success" };
                // Lists every stored profile, whether active or not, in the dictionary's
                // enumeration order.
                var wifiProfiles = new WifiProfiles { Profiles = State.wifiProfiles.Values.ToList() };
                responseMessage = new ResponseMessage
                {
                    Command = "get_wifi",
                    RequestId = msg.RequestId,
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                    WifiProfiles = JsonNode.Parse(MessageSerializer<WifiProfiles>.SerializeToJson(wifiProfiles)),
                    Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response))
                };
            }
            return responseMessage;
        }

        private async Task<ResponseMessage> HandleSetConfigAction(RequestMessage msg, string messageId)
        {
            JsonObject? configData = msg.ConfigData.AsObject();
            // The "operation" field inside wifiConfig decides the route. When it is present, the
            // request is treated as a Wi-Fi profile action; otherwise the whole config payload is
            // applied as device settings.
            JsonNode? wifiConfig = msg.ConfigData["wifiConfig"];
            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response tempResponse = new();
            // CfgResponse echoes the requested config back. The Response code is filled in below,
            // or else the Wi-Fi handler builds its own message.
            ResponseMessage responseMessage = new()
            {
                RequestId = messageId,
                Command = "set_config",
                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                CfgResponse = msg.ConfigData
            };
            bool prevDevConfigChanged = false;
            if (wifiConfig != null && wifiConfig["operation"] != null && prevDevConfigChanged != true)
            {
                responseMessage = await HandleWifiProfileAction(msg, messageId);
                prevDevConfigChanged = true;
            }

            if (!prevDevConfigChanged)
            {
                // ChangeDeviceSettingsAsync returns true whenever it finishes, so this branch
                // replies with code 0. Its failures arrive as exceptions, which
                // HandleRequestMessage's catch turns into code 101.
                tempResponse = await this.ChangeDeviceSettingsAsync<State>(msg.ConfigData).ConfigureAwait(false)
                        ? CreateResponse(0, "Success")
                        : CreateResponse(101, "Error in processing command");

                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(tempResponse));
            }

            return responseMessage;
        }

        /// <summary>
        /// Chooses one of three routes in order: operation "CREATE" adds a profile, an accessPoint
        /// carrying any isPreferred value switches the active profile, and anything else edits the
        /// active Wi-Fi settings through ChangeDeviceSettingsAsync.
        /// </summary>
        internal virtual async Task<ResponseMessage> HandleWifiProfileAction(RequestMessage msg, string messageId)
        {
            var wifi = msg.ConfigData["wifiConfig"];
            ResponseMessage responseMessage = new ResponseMessage();
            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response();
            // The comparison is exact and case-sensitive, so "create" takes one of the other
            // routes.
            if (wifi["operation"].ToString() == "CREATE")
            {
                responseMessage = await UpdateWifiProfile(msg).ConfigureAwait(false);
                return responseMessage;
            } 
            // The null-conditional access lets a wifiConfig without accessPoint fall through to
            // the settings route instead of throwing here.
            if (wifi["accessPoint"]?["isPreferred"] != null)
            {
                responseMessage = await SetActiveWifiProfile(msg);
            }
            else
            {
                // The whole ConfigData is passed, so any non-Wi-Fi keys in the same request are
                // applied as well.
                var tempResponse = await this.ChangeDeviceSettingsAsync<State>(msg.ConfigData).ConfigureAwait(false);
                responseMessage = new ResponseMessage
                {
                    RequestId = messageId,
                    Command = "set_config",
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                    CfgResponse = msg.ConfigData
                };
                response = tempResponse
                    ? CreateResponse(0, "Success")
                    : CreateResponse(101, "Error in processing command");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
            }
            return responseMessage;
        }

        /// <summary>
        /// Builds the code-and-description body that every reply carries in its Response field.
        /// </summary>
        internal virtual Dratavo.IoT.Simulators.Zebra.RFID.Model.Response CreateResponse(int code, string response)
        {
            var commonResponse = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response();
            commonResponse.Code = code;
            commonResponse.Description = response;
            return commonResponse;
        }

        /// <summary>
        /// Outcomes: a missing, empty or unknown essid gives code 14; the preferred (active)
        /// profile gives 15 and is kept; any other match is removed and gets code 0.
        /// </summary>
        internal virtual async Task<ResponseMessage> DeleteWifiProfile(JsonNode payload, string messageId)
        {
            // A null payload throws here, and HandleRequestMessage answers it with code 101.
            string essid = payload["essid"]?.ToString();
            ResponseMessage responseMessage
                = new ResponseMessage
                    { RequestId = messageId, Command = "delete_wifi_profile", ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion };
            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response();

            if (string.IsNullOrEmpty(essid))
            {
                Log.Error("ESSID not found in wifiProfiles.");
                response = CreateResponse(14, "WIFI Error - SSID not found");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                return responseMessage;
            }

            if (!State.wifiProfiles.ContainsKey(essid))
            {
                Log.Error("ESSID not found in wifiProfiles.");
                response = CreateResponse(14, "WIFI Error - SSID not found");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                return responseMessage;
            }

            // The preferred flag marks the active profile, and deleting that profile is refused
            // with code 15.
            if (State.wifiProfiles[essid].WifiInterfacedetails.AccessPoint.IsPreferred)
            {
                response = CreateResponse(15, "WIFI Error - Cannot delete active SSID");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                return responseMessage;
            }
            else
            {
                State.wifiProfiles.Remove(essid);
                response = CreateResponse(0, "Success");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                return responseMessage;
            }
        }

        /// <summary>
        /// Adds a new stored profile from wifiConfig.accessPoint without changing which profile is
        /// active. It replies 17 for an existing ESSID, 0 on success, and 101 for an empty ESSID or
        /// any parsing error.
        /// </summary>
        internal virtual async Task<ResponseMessage> UpdateWifiProfile(RequestMessage msg)
        {
            ResponseMessage responseMessage = new ResponseMessage 
            {RequestId = msg.RequestId, Command = "set_config", ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion, CfgResponse = msg.ConfigData }; 
            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response();
            try
            {
                System.Text.Json.Nodes.JsonNode payloadNode = msg.ConfigData["wifiConfig"];
                var accessPointDataString = payloadNode["accessPoint"].ToJsonString();

                using var doc = JsonDocument.Parse(accessPointDataString);
                JsonElement root = doc.RootElement;

                var newWifiProfile = new WifiConfig();
                // The ESSID is read on its own first, so a duplicate is rejected with 17 before
                // any other field is parsed.
                newWifiProfile.WifiInterfacedetails.AccessPoint.Essid = root.GetValue<String>("essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);
                if (State.wifiProfiles.ContainsKey(newWifiProfile.WifiInterfacedetails.AccessPoint.Essid))
                {
                    Log.Error($"WiFi profile with ESSID '{newWifiProfile.WifiInterfacedetails.AccessPoint.Essid}' already exists.");
                    response = CreateResponse(17, "WIFI Error - SSID already exists");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                    return responseMessage;
                }
                if (!string.IsNullOrEmpty(newWifiProfile.WifiInterfacedetails.AccessPoint.Essid))
                {
                    var configRoot = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(payloadNode.ToJsonString());

                    newWifiProfile.WifiInterfacedetails.AccessPoint.Essid = root.GetValue<String>("essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);
                    // Each flag is read with the active profile's current value passed as the
                    // second argument of GetValue.
                    newWifiProfile.WifiInterfacedetails.AccessPoint.AutoConn = root.GetValue<bool>("autoConn", State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn);
                    newWifiProfile.WifiInterfacedetails.AccessPoint.EnableSecurity = root.GetValue<bool>("enableSecurity", State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity);

                    // Security type and details are taken only when "security" is a JSON object. A
                    // nested securityDetails object replaces the new profile's SecurityDetails as
                    // a whole.
                    var security = root.GetValue<JsonElement>("security");
                    if (security.ValueKind == JsonValueKind.Object)
                    {
                        newWifiProfile.WifiInterfacedetails.AccessPoint.SecurityType = security.GetValue<String>("securityType", State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType);
                        var securityDetails = security.GetValue<JsonElement>("securityDetails");
                        if (securityDetails.ValueKind == JsonValueKind.Object && security.ValueKind == JsonValueKind.Object)
                        {
                            newWifiProfile.WifiInterfacedetails.SecurityDetails = System.Text.Json.JsonSerializer.Deserialize<SecurityDetails>(securityDetails.GetRawText());
                        }
                    }
                    if (newWifiProfile != null)
                    {
                        // The profile is stored under its ESSID, which is the key
                        // DeleteWifiProfile and SetActiveWifiProfile look up.
                        State.wifiProfiles[newWifiProfile.WifiInterfacedetails.AccessPoint.Essid] = newWifiProfile;
                        Log.Information($"Added/Updated WiFi profile for ESSID: {newWifiProfile.WifiInterfacedetails.AccessPoint.Essid}");
                        response = CreateResponse(0, "Success");
                        responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                        return responseMessage;
                    }
                    else
                    {
                        Log.Error("Failed to deserialize WifiInterfaceDetails from payload");
                    }
                }
                else
                {
                    Log.Error("Payload does not contain required 'accessPoint' property");
                }
            }
            catch (Exception ex)
            {
                // Any exception during parsing, such as a missing accessPoint, is logged here and
                // turned into code 101 instead of reaching HandleRequestMessage's catch.
                Log.Error($"Error processing WiFi profile payload: {ex.Message}");
            }

            response = CreateResponse(101, "Error in processing command");
            responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
            return responseMessage;
        }

        /// <summary>
        /// Only a known ESSID with isPreferred set to true succeeds with code 0. An unknown ESSID
        /// and an isPreferred of false both reply with code 14.
        /// </summary>
        internal virtual async Task<ResponseMessage> SetActiveWifiProfile(RequestMessage msg)
        {
            JsonNode wifi = msg.ConfigData["wifiConfig"]["accessPoint"];
            // A missing essid throws here, and a non-boolean isPreferred throws at the cast below;
            // both end as code 101 in HandleRequestMessage.
            string essidKey = wifi["essid"].ToString();
            Dratavo.IoT.Simulators.Zebra.RFID.Model.Response response = new Dratavo.IoT.Simulators.Zebra.RFID.Model.Response();

            ResponseMessage responseMessage
                = new ResponseMessage
                { RequestId = msg.RequestId, Command = "set_config", ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion, CfgResponse = msg.ConfigData };
            if (State.wifiProfiles.ContainsKey(essidKey))
            {
                WifiConfig profile = State.wifiProfiles[essidKey];
                bool isPreferred = (bool)wifi["isPreferred"];
                State.wifiProfiles[essidKey] = profile;

                if (isPreferred)
                {
                    // Every stored profile's flag is cleared first, so after the switch only the
                    // chosen stored profile carries the preferred flag.
                    foreach (var val in State.wifiProfiles.Values)
                    {
                        val.WifiInterfacedetails.AccessPoint.IsPreferred = false;
                    }
                    profile.WifiInterfacedetails.AccessPoint.IsPreferred = true;
                    // The chosen profile becomes the active Wi-Fi configuration that GetIpAddress
                    // and HandleWifiSetAction read and edit.
                    State.WifiConfig = profile;
                    Log.Information("ESSID set to new active profile.");
                    response = CreateResponse(0, "Success");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
                    return responseMessage;
                }
            }
            response = CreateResponse(14, "WIFI Error - SSID not found");
            Log.Error("ESSID not found in wifiProfiles.");
            responseMessage.Response = JsonNode.Parse(MessageSerializer<Dratavo.IoT.Simulators.Zebra.RFID.Model.Response>.SerializeToJson(response));
            return responseMessage;
        }



        /// <summary>
        /// Applies a set_config payload key by key. Ethernet and generic keys are merged into a
        /// JSON snapshot of State, and State is then rebuilt from it; a wifiConfig key edits the
        /// active profile directly.
        /// </summary>
        internal virtual async Task<bool> ChangeDeviceSettingsAsync<T>(JsonNode newState)
        where T : State
        {
            // The snapshot is taken once, before the loop, by serializing the current State to a
            // JsonObject.
            var currentState
                = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(State))
                    .AsObject();
            var modifiedState = newState.AsObject().ToDictionary(pair => pair.Key, pair => pair.Value);
            var noChangesDetected = true;
            foreach (var pair in modifiedState)
            {
                // Null values are skipped, so a key sent as null leaves that part of State
                // unchanged.
                if (pair.Value != null)
                {
                    noChangesDetected = false;
                    // A JsonNode can have only one parent, so objects and arrays are deep-cloned
                    // before being attached to currentState. The originals stay owned by the
                    // request payload, and attaching them directly would throw.
                    var newValueJson = pair.Value switch
                    {
                        JsonObject jsonObject => jsonObject.DeepClone(),
                        JsonArray jsonArray => jsonArray.DeepClone(),
                        _ => pair.Value
                    };

                    var newValue = newValueJson;
                    // The Ethernet value replaces the whole interfaceDetails of ethConfig. For
                    // example, {"ethConfig": X} stores X as ethConfig.interfaceDetails, dropping
                    // any fields that X does not contain.
                    if (pair.Key == ethKey)
                    {
                        var jsonObject = currentState["ethConfig"] as JsonObject;
                        jsonObject["interfaceDetails"] = newValue;
                        currentState["ethConfig"] = jsonObject;
                        DeserializeAndUpdateState(currentState);
                    }
                    else if (pair.Key == wifiKey)
                    {
                        // HandleWifiSetAction contains no await, so it runs to completion before
                        // this call returns, and its edits are already in State when the loop
                        // continues.
                        HandleWifiSetAction(newValue);
                    }
                    else
                    {
                        // ConfigDataAdapter merges each remaining key into currentState, and State
                        // is rebuilt after every key. currentState therefore carries earlier keys'
                        // merges into the next one.
                        configDataAdapter = new ConfigDataAdapter();
                        currentState = configDataAdapter.CreateNewObjectBasedOnPayload(pair.Key, newValue, currentState);
                        DeserializeAndUpdateState(currentState);
                    }
                }
            }
            // noChangesDetected stays true only when every value was null or the payload was
            // empty.
            if (noChangesDetected && !InitialCheckinOccurred)
            {
                InitialCheckinOccurred
                    = true;
            }
            // Returns true on every path that completes; errors here surface as exceptions rather
            // than as false.
            return true;
        }

        /// <summary>
        /// Edits the active Wi-Fi profile in place from wifiConfig.accessPoint; a payload without
        /// accessPoint throws at the first line.
        /// </summary>
        private async Task HandleWifiSetAction(JsonNode wifiNode)
        {
            using var doc = JsonDocument.Parse(wifiNode["accessPoint"].ToJsonString());
            // Clone produces an element that stays valid independently of doc, which the using
            // declaration disposes at method exit.
            JsonElement root = doc.RootElement.Clone();

            // For each field the payload may omit, the current value is passed as GetValue's
            // second argument.
            State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid = root.GetValue<String>("essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);
            State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn = root.GetValue<bool>("autoConn", State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn);
            State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity = root.GetValue<bool>("enableSecurity", State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity);

            var security = root.GetValue<JsonElement>("security");
            // Security settings change only when "security" is an object. A securityDetails object
            // replaces SecurityDetails as a whole instead of merging its fields.
            if (security.ValueKind == JsonValueKind.Object)
            {
                State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType = security.GetValue<String>("securityType", State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType);
                var securityDetails = security.GetValue<JsonElement>("securityDetails");
                if (securityDetails.ValueKind == JsonValueKind.Object)
                {
                    State.WifiConfig.WifiInterfacedetails.SecurityDetails = System.Text.Json.JsonSerializer.Deserialize<SecurityDetails>(securityDetails.GetRawText());
                }
            }
        }

        

        /// <summary>
        /// Runs in the background after set_os is accepted. The success alert waits
        /// FileDownloadDelayMillis after the installer returns, while the failure alert is sent
        /// straight away.
        /// </summary>
        internal async Task FirmwareDownload(List<string> urlList, string messageCommand)
        {
            var success = await FileDownloadHelper.InstallFromUrl(urlList, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, messageCommand);
            RFIDAlert alert = new RFIDAlert();
            if (success)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(SettingsHelper.DownloadFileOptions.FileDownloadDelayMillis));
                alert = new RFIDAlert
                {
                    Id = "FIRMWARE_UPDATE_SUCCESS",
                    Timestamp = DateTime.Now,
                    Type = "NOTIFICATION",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "firmware download success"
                };
            }
            else
            {
                alert = new RFIDAlert
                {
                    Id = "FIRMWARE_DOWNLOAD_FAIL",
                    Timestamp = DateTime.Now,
                    Type = "NOTIFICATION",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "firmware download failed"
                };

            }
            // The alert is published on the event topic, not the response topic, and is not
            // awaited.
            ProcessAlertAsync(alert);
        }

        /// <summary>
        /// Sends two alerts per outcome, the download result followed by the install result, chosen
        /// by certificate type. For wifi and mqtt, a "client_key" entry among the keys selects the
        /// client variant; filestore ignores the keys, and any other type sends nothing.
        /// </summary>
        internal void HandleCertificateAlerts(List<String> key, string type, bool downloadSuccess)
        {
            // The same alert object is reused for both messages. ProcessAlertAsync copies its
            // fields into a new AlertMessage before its first await, so the first publish keeps
            // the first Id and Description.
            RFIDAlert alert = new RFIDAlert
            {
                Timestamp = DateTime.Now,
                Type = "NOTIFICATION",
                Priority = "HIGH",
                MessageID = "ZEBRA_RFID_HH_ALERTS"
            };

            switch (type)
            {
                case "wifi":
                    // Example: keys ["client_key"] with a successful download give
                    // WIFI_CLIENT_CERT_DOWNLOAD_SUCCESS, then WIFI_INSTALL_CERTIFICATE_SUCCESS.
                    if (downloadSuccess)
                    {
                        if (key.Contains("client_key"))
                        {
                            alert.Id = "WIFI_CLIENT_CERT_DOWNLOAD_SUCCESS";
                            alert.Description = "WIFI Client certificate download success";
                        }
                        else
                        {
                            alert.Id = "WIFI_ROOT_CERT_DOWNLOAD_SUCCESS";
                            alert.Description = "WIFI root certificate download success";
                        }
                        ProcessAlertAsync(alert);

                        alert.Id = "WIFI_INSTALL_CERTIFICATE_SUCCESS";
                        alert.Description = "WIFI Client certificate install success";
                        ProcessAlertAsync(alert);

                    }
                    else
                    {
                        if (key.Contains("client_key"))
                        {
                            alert.Id = "WIFI_CLIENT_CERT_DOWNLOAD_FAIL";
                            alert.Description = "WIFI Client certificate download failed";
                        }
                        else
                        {
                            alert.Id = "WIFI_ROOT_CERT_DOWNLOAD_FAIL";
                            alert.Description = "WIFI root certificate download failed";
                        }
                        ProcessAlertAsync(alert);

                        alert.Id = "WIFI_INSTALL_CERTIFICATE_FAIL";
                        alert.Description = "WIFI Client certificate install failed";
                        ProcessAlertAsync(alert);
                    }
                    break;

                case "mqtt":
                    // Follows the same pattern as wifi, with MQTT alert Ids.
                    if (downloadSuccess)
                    {
                        if (key.Contains("client_key"))
                        {
                            alert.Id = "MQTT_CLIENT_CERT_DOWNLOAD_SUCCESS";
                            alert.Description = "MQTT Client certificate download success";
                        }
                        else
                        {
                            alert.Id = "MQTT_ROOT_CERT_DOWNLOAD_SUCCESS";
                            alert.Description = "MQTT Root certificate download success";
                        }
                        ProcessAlertAsync(alert);

                        alert.Id = "MQTT_INSTALL_CERTIFICATE_SUCCESS";
                        alert.Description = "MQTT certificate install success";
                        ProcessAlertAsync(alert);

                    }
                    else
                    {
                        if (key.Contains("client_key"))
                        {
                            alert.Id = "MQTT_CLIENT_CERT_DOWNLOAD_FAIL";
                            alert.Description = "MQTT Client certificate download failed";
                        }
                        else
                        {
                            alert.Id = "MQTT_ROOT_CERT_DOWNLOAD_FAIL";
                            alert.Description = "MQTT root certificate download failed";
                        }
                        ProcessAlertAsync(alert);

                        alert.Id = "MQTT_INSTALL_CERTIFICATE_FAIL";
                        alert.Description = "MQTT certificate install failed";
                        ProcessAlertAsync(alert);
                    }
                    break;
                case "filestore":
                    // Filestore has only a root variant, so the key list plays no part here.
                    if (downloadSuccess)
                    {
                        alert.Id = "FILESTORE_ROOT_CERT_DOWNLOAD_SUCCESS";
                        alert.Description = "Filestore root certificate download success";
                        ProcessAlertAsync(alert);

                        alert.Id = "FILESTORE_INSTALL_CERTIFICATE_SUCCESS";
                        alert.Description = "WIFI root certificate install success";
                        ProcessAlertAsync(alert);

                    }
                    else
                    {
                        alert.Id = "FILESTORE_ROOT_CERT_DOWNLOAD_FAIL";
                        alert.Description = "WIFI root certificate download failed";
                        ProcessAlertAsync(alert);

                        alert.Id = "FILESTORE_INSTALL_CERTIFICATE_FAIL";
                        alert.Description = "WIFI Client certificate install failed";
                        ProcessAlertAsync(alert);
                    }
                    break;

            }
        }

        public void SendDeviceErrorConditionAlert()
        {
            // Flips between full and low charge to trigger alerts. A level of 100 becomes 20 with
            // ChargeStatus 0 and sends BATTERY_LOW_SET; any other level becomes 100 with
            // ChargeStatus 1 and sends the clear and full alerts.
            State.DeviceStatus.BatteryStatus.ChargePercentage      = State.DeviceStatus.BatteryStatus.ChargePercentage == 100 ? 20 : 100;
            // ChargeStatus is derived from the new percentage, so it must be assigned after the
            // line above.
            State.DeviceStatus.BatteryStatus.ChargeStatus = State.DeviceStatus.BatteryStatus.ChargePercentage == 100 ? 1 : 0;
            CycleAlertSender(DateTime.Now);
        }

        protected async Task ProcessAlertAsync(Alert alert)
        {
            // Only RFIDAlert instances are accepted; any other Alert subtype throws
            // InvalidCastException at this cast.
            RFIDAlert rfidAlert = (RFIDAlert)alert;
            Log.Information($"Publish alert message {rfidAlert.Id}");

            AlertMessage rfidAlertMessage = new AlertMessage
            {
                Id = rfidAlert.Id,
                Description = rfidAlert.Description,
                Timestamp = rfidAlert.Timestamp,
                MessageID = rfidAlert.MessageID,
                Priority = rfidAlert.Priority,
                Type = rfidAlert.Type
            };
            // Every alert goes to this device's event topic, carrying the same fields as the
            // RFIDAlert it was built from.
            string topic = GetTopic(TopicEnum.AlertsPrefix);
            await Handler.PublishMessageAsync(rfidAlertMessage, topic).ConfigureAwait(false);
        }

        private string GetTopicWithTenantIdCheck(string topic)
        {
            // Example: TenantId "t" and topic "a/b" give "t/a/b"; a whitespace-only TenantId
            // leaves "a/b".
            if (!string.IsNullOrWhiteSpace(TenantId))
            {
                return TenantId + "/" + topic;
            }

            return topic;
        }

        internal async Task InsatllCertificates(List<string> certUrlList, List<String> certKeyList, string type, string messageCommand)
        {
            // All certificate URLs go through a single InstallFromUrl call, so one success flag
            // drives the alerts for the whole set.
            var success = await FileDownloadHelper.InstallFromUrl(certUrlList, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, messageCommand).ConfigureAwait(false);
            HandleCertificateAlerts(certKeyList, type, success);
        }

        public void CycleUpdate()
        {
            // Each call drains 10 points and sets ChargeStatus to 0, the value that StartNewCycle
            // replaces with 1. For example, 30 becomes 20 and sends the low alert, while 20
            // becomes 10 and sends both the low and the critical alert.
            State.DeviceStatus.BatteryStatus.ChargePercentage -= 10;
            State.DeviceStatus.BatteryStatus.ChargeStatus = 0;
            CycleAlertSender(DateTime.Now);
        }

        /// <summary>
        /// Sends required alerts to MQTT
        /// </summary>
        public void CycleAlertSender(DateTime alertTime)
        {
            // The thresholds stack: at 20 or below the low alert is sent, and at 10 or below the
            // critical alert is added. Exactly 100 sends the full-battery set instead.
            if (State.DeviceStatus.BatteryStatus.ChargePercentage <= 20)
            {
                RFIDAlert alert = new RFIDAlert
                {
                    Id = "BATTERY_LOW_SET",
                    Timestamp = DateTime.Now,
                    Type = "ALERT",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "low battery, plugin charger"
                };

                ProcessAlertAsync(alert);
            }
            if (State.DeviceStatus.BatteryStatus.ChargePercentage <= 10)
            {
                RFIDAlert alert = new RFIDAlert
                {
                    Id = "BATTERY_CRITICAL_SET",
                    Timestamp = alertTime,
                    Type = "ALERT",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "critical battery, plugin charger"
                };

                ProcessAlertAsync(alert);
            }
            if (State.DeviceStatus.BatteryStatus.ChargePercentage == 100)
            {
                BatteryFullAlertSender(alertTime);
            }

        }

        public void StartNewCycle()
        {
            // Resets the charge to 100 and ChargeStatus to 1 without sending any alert; the next
            // CycleUpdate brings the charge to 90, which triggers nothing.
            State.DeviceStatus.BatteryStatus.ChargePercentage = 100;
            State.DeviceStatus.BatteryStatus.ChargeStatus = 1;
        }

        public void BatteryFullAlertSender(DateTime alertTime)
        {
            // Clears the low state, then the critical state, then reports full, in that order,
            // with all three alerts stamped with alertTime.
            RFIDAlert alert = new RFIDAlert
            {
                Id = "BATTERY_LOW_CLEAR",
                Timestamp = alertTime,
                Type = "ALERT",
                Priority = "HIGH",
                MessageID = "ZEBRA_RFID_HH_ALERTS",
                Description = "out of low battery"
            };

            ProcessAlertAsync(alert);
            alert = new RFIDAlert
            {
                Id = "BATTERY_CRITICAL_CLEAR",
                Timestamp = alertTime,
                Type = "ALERT",
                Priority = "HIGH",
                MessageID = "ZEBRA_RFID_HH_ALERTS",
                Description = "out of critical battery"
            };
            ProcessAlertAsync(alert);
            alert = new RFIDAlert
            {
                Id = "BATTERY_FULL",
                Timestamp = alertTime,
                Type = "ALERT",
                Priority = "HIGH",
                MessageID = "ZEBRA_RFID_HH_ALERTS",
                Description = "battery full"
            };

            ProcessAlertAsync(alert);

        }
        private void DeserializeAndUpdateState(JsonObject currentState)
        {
            // The model class is chosen from the current State's IotcVersion: exactly "V.1.1"
            // selects StateRFIDV1, and any other value selects StateRFIDV2. The version is read
            // before State is replaced, so the new object's own version decides the next call.
            if (State.ReaderVersion.DetailedVersions.IotcVersion == "V.1.1")
            {
                State = State = System.Text.Json.JsonSerializer.Deserialize<StateRFIDV1>(currentState);
            }
            else
            {
                State = State = System.Text.Json.JsonSerializer.Deserialize<StateRFIDV2>(currentState);
            }
        }
    }
}

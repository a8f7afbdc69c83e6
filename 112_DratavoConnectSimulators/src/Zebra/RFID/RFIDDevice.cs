/*
 * Simulates an RFID reader on MQTT: it answers JSON command requests on a response topic and
 * publishes alert messages for battery, firmware and certificate events. Initialize must run
 * first, because it stores the MQTT handler, fetches the settings helper and builds State through
 * the subclass's GenerateState, and nearly every other method reads State and Handler.
 * HandleRequestMessage decodes a request, consults the error-simulation options, dispatches on the
 * command name and publishes a response unless a simulated timeout swallows it; downloads run on
 * background tasks that later report through ProcessAlertAsync. Configuration changes are merged
 * into a JSON copy of State that is deserialized back, replacing the State object. Topics are a
 * fixed prefix plus DeviceId, optionally led by TenantId.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.JsonExtensions;
using Dratavo.Connect.Simulators.Common.Mqtt;
using Dratavo.Connect.Simulators.Mqtt.RFID.Helper;
using Dratavo.Connect.Simulators.Mqtt.RFID.Model;
using Dratavo.Connect.Simulators.Zebra.RFID.Model;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Zebra.RFID
{
    /// <summary>
    /// The KnownType attributes name the two derived classes so a data-contract serializer accepts
    /// them wherever the abstract base type is declared.
    /// </summary>
    [KnownType(typeof(ZebraRFID))]
    [KnownType(typeof(ZebraRFIDV2))]
        public abstract class RFIDDevice : IMqttSimulator

        {
            protected const int MaxCycles = 9;
            /// <summary>
            /// Set to true only by ChangeDeviceSettingsAsync, for a payload whose top-level values
            /// are all null or that is empty. Nothing shown resets it, so it stays true for the
            /// life of the instance.
            /// </summary>
            private bool InitialCheckinOccurred = false;

            private System.Timers.Timer cycleTimer;
            private int cycleCounter = 0;

            private System.Timers.Timer? alertsTimer = null;

            /// <summary>
            /// Static, so one logger is shared by every instance and subclass. In a static
            /// initializer GetCurrentMethod returns the type initializer, whose DeclaringType is
            /// this base class, so all subclasses log under the base class context.
            /// </summary>
            protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase
                .GetCurrentMethod()
                .DeclaringType);

            /// <summary>
            /// Base topic per message kind. GetTopic appends "/" and DeviceId, so with DeviceId
            /// "R1" and no tenant the response topic is "SOTICONNECT/clients/resp/R1". A TopicEnum
            /// value missing from this map throws KeyNotFoundException in GetTopic.
            /// </summary>
            private readonly Dictionary<TopicEnum, string> Topics = new Dictionary<TopicEnum, string>() {
                { TopicEnum.Connected , "SOTICONNECT/clients/rfid"},
                { TopicEnum.Request , "SOTICONNECT/clients/cmnd"},
                { TopicEnum.Response , "SOTICONNECT/clients/resp" },
                { TopicEnum.Alert , "SOTICONNECT/clients/event" }
            };


            /// <summary>
            /// Required in JSON. It is the last topic segment, the serial number in the connect
            /// message and the identifier passed to the download helper.
            /// </summary>
            [JsonPropertyName("DeviceId")]
            [DisallowNull("DeviceId")]
            [JsonRequired]
            public string DeviceId { get; set; }

            /// <summary>
            /// Defines firmware version.
            /// </summary>
            [JsonPropertyName("FirmwareVersion")]
            [DisallowNull("FirmwareVersion")]
            public string FirmwareVersion { get; set; } = "1.0";

            /// <summary>
            /// Current device state.
            /// </summary>
            [JsonPropertyName("State")]
            public State State { get; set; }

            /// <summary>
            /// Assigned only in Initialize; connecting, publishing and the connection checks
            /// dereference it, so calling them earlier throws NullReferenceException.
            /// </summary>
            private MQTTHandler Handler { get; set; }

            private MQTTConfiguration Configuration { get; set; }

            /// <summary>
            /// Filled from SimulatorSettingsHelper.GetInstance in Initialize. SetDelay and
            /// ToggleFail write to its ErrorSimulationOptions, HandleRequestMessage consults those
            /// options on every request, and the download methods pass both option objects on.
            /// </summary>
            protected SimulatorSettingsHelper SettingsHelper { get; set; }

            /// <summary>
            /// When not null, empty or whitespace, GetTopicWithTenantIdCheck puts this value and a
            /// "/" in front of every topic.
            /// </summary>
            public string TenantId = "";

            #region IMQTTDevice implementation

            public string GetIId()
            {
                return DeviceId;
            }

            public void Close()
            {
            }

            /// <summary>
            /// Contains no await, so the task is already complete when returned and carries the
            /// result of Handler.Start. StartAsync, by contrast, also awaits ConnectAsync.
            /// </summary>
            public async Task<bool> Connect()
            {
                return Handler.Start();
            }

            public async Task<bool> Disconnect()
            {
                // Reports true whenever the handler's disconnect finishes; an exception from it
                // propagates to the caller instead of producing false.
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
                // persister is a protected field that this class never assigns, so a subclass or
                // other code must set it before SaveAsync is called.
                await persister.SaveToFileAsync(this, false).ConfigureAwait(false);
            }

            public string GetConnectionStateMessage(bool isLwt)
            {
                // The API version is derived from IotcVersion by dropping its first character and
                // any leading dots: "V1.1" becomes "1.1" and then the number 1.1. An empty version
                // throws in Substring and a one-character version throws in double.Parse.
                string ipAddress = State.ReaderVersion.DetailedVersions.IotcVersion.Substring(1).TrimStart('.');
                // A last-will message (isLwt true) reports DISCONNECTED with the current time; a
                // normal one reports CONNECTED with a null Timestamp, which the WhenWritingNull
                // option at the serializer call leaves out of the JSON. MqttVersion is always
                // reported as 3.1.
                var connectMessage = new RFIDConnectMessage()
                {
                    ConnectionState = isLwt ? "DISCONNECTED" : "CONNECTED",
                    Timestamp = isLwt ? DateTime.Now : null,
                    DeviceModel = State.ReaderVersion.Model,
                    DeviceSerialNo = DeviceId,
                    ApiVersion = double.Parse(ipAddress),
                    MqttVersion = 3.1

                };
                return JsonSerializer.Serialize(connectMessage, new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                });

            }

            /// <summary>
            /// Builds "&lt;base&gt;/&lt;DeviceId&gt;" from the Topics table and hands it to the
            /// tenant check, which may add a prefix.
            /// </summary>
            public string GetTopic(TopicEnum topic, string topicParamerts = "")
            {
                return GetTopicWithTenantIdCheck($"{Topics[topic]}/{DeviceId}");
            }
            #endregion

            #region Wifi Methods

            public string GetIpAddress()
            {
                // Reads the address from the active WifiConfig inside State; it throws if any
                // object on that path is null.
                return State.WifiConfig.WifiInterfacedetails.Ipv4Configuration.IpAddress;
            }
            public bool SetIpAddress(string ipAddress)
            {
                // Writes any string, including null, into the active WifiConfig and reports true
                // unconditionally.
                State.WifiConfig.WifiInterfacedetails.Ipv4Configuration.IpAddress = ipAddress;
                return true;
            }

            #endregion

            public void SetDelay(int delay)
            {
                // Stores the value as given, with no range check.
                SettingsHelper.ErrorSimulationOptions.DelayMs = delay;
            }

            public void ToggleFail()
            {
                // Flips the flag, so two calls restore the previous setting.
                SettingsHelper.ErrorSimulationOptions.Fail = !SettingsHelper.ErrorSimulationOptions.Fail;
            }

            /// <summary>
            /// Handles one request end to end: decode UTF-8, parse JSON, apply simulated timeout or
            /// error, dispatch on Command, publish. Any exception in these steps is turned into a
            /// code 101 response rather than escaping.
            /// </summary>
            public async Task HandleRequestMessage(byte[] payload)
            {

                RequestMessage msg;
                // Kept outside the try block and empty at first so the catch block can build a
                // response; if parsing fails before they are read, the error response carries an
                // empty RequestId and Command.
                string messageId = "";
                string command = "";
                Log.Information("Start processing request message.");
                try
                {
                    string textMessage = Encoding.UTF8.GetString(payload);
                    Log.Debug($"Processing message {textMessage}.");
                    // A payload of JSON null deserializes to null, and reading RequestId below
                    // then throws; that exception, like malformed JSON, is handled by the catch
                    // block.
                    msg = JsonSerializer.Deserialize<RequestMessage>(textMessage);
                    messageId = msg.RequestId;
                    command = msg.Command;
                    // In timeout mode the method returns without publishing anything, so the
                    // requester receives no response at all.
                    if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.Command))
                    {
                        Log.Information("Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
                        return;
                    }
                    // A forced error sends code 101 for the request and skips the command's own
                    // handling and any state change.
                    if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.Command).ConfigureAwait(false))
                    {
                        await BuildAndSendResponse(new ResponseMessage()
                        {
                            RequestId = msg.RequestId,
                            Command = msg.Command,
                            ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                            Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(CreateResponse(101, "Error in processing command")))
                        }).ConfigureAwait(false);
                        return;
                    }
                    // Every switch branch assigns res, and the single publish after the switch
                    // sends it.
                    ResponseMessage res;
                    switch (msg.Command)
                    {
                        // get_config returns the whole State, serialized, in CurrentConfig
                        // together with code 0.
                        case "get_config":
                            Response responseError = new Response() { Code = 0, Description = "success" };
                            res = new ResponseMessage()
                            {
                                Command = "get_config",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                CurrentConfig = JsonNode.Parse(MessageSerializer<State>.SerializeToJson(State)),
                                Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError))
                            };
                            break;
                        case "set_config":
                            res = await HandleSetConfigAction(msg, messageId).ConfigureAwait(false);
                            break;
                        // set_os answers at once and runs the download in the background; the list
                        // holds exactly one URL taken from OSUpdateDetail.
                        case "set_os":
                            var urlNode = new OSUpdateDetail();
                            urlNode = JsonSerializer.Deserialize<OSUpdateDetail>(msg.OSUpdateDetail);
                            var urlList = new List<string> { urlNode.Url };
                            // Only a null Url is rejected, with code 101; an empty string passes.
                            // If OSUpdateDetail deserializes to null, reading Url throws and the
                            // catch block answers 101.
                            if (!urlList.Contains(null))
                            {
                                // Code 1 means the payload was accepted, not that the update
                                // worked; success or failure arrives later as a firmware alert.
                                res = new ResponseMessage()
                                {
                                    Command = "set_os",
                                    RequestId = msg.RequestId,
                                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                    Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(new Response() { Code = 1, Description = "Command payload is accepted" }))
                                };
                                // The task is discarded, so the response below is published
                                // without waiting for the download.
                                _ = Task.Run(async () => await FirmwareDownload(urlList, msg.Command).ConfigureAwait(false));
                            }
                            else
                            {
                                responseError = new Response() { Code = 101, Description = "Error in processing command" };
                                res = new ResponseMessage()
                                {
                                    Command = "set_os",
                                    RequestId = msg.RequestId,
                                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                    Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError))
                                };
                            }
                            break;

                        // Expects CertDetails to be an object with a string "type" and a "url"
                        // array of objects with "key" and "value". For url
                        // [{"key":"client_key","value":"u1"}] the lists become ["client_key"] and
                        // ["u1"]. A missing "type" or "url" throws and leads to a code 101
                        // response.
                        case "install_certificate":
                            var certificateDetails = msg.CertDetails;
                            var certificateUrlArray = new List<string>();
                            var certificateKeyArray = new List<string>();
                            string? type;

                            var certUrl = certificateDetails["url"];

                            type = certificateDetails["type"].ToString();

                            foreach (var c in certUrl.AsArray())
                            {
                                // Missing members add null to a list. Only nulls among the URLs
                                // are rejected below; a null key is passed on unchanged.
                                certificateKeyArray.Add(c!["key"]?.ToString());
                                certificateUrlArray.Add(c!["value"]?.ToString());
                            }

                            // An empty url array leaves both lists empty, passes this check and is
                            // accepted with zero URLs to download.
                            if (!certificateUrlArray.Contains(null))
                            {
                                res = new ResponseMessage()
                                {
                                    Command = "install_certificate",
                                    RequestId = msg.RequestId,
                                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                    Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(new Response() { Code = 1, Description = "Command payload is accepted" }))
                                };
                                // Runs the downloads in the background; certificate alerts for the
                                // given type report the outcome later.
                                _ = Task.Run(async () => await InsatllCertificates(certificateUrlArray, certificateKeyArray, type, msg.Command).ConfigureAwait(false));
                            }
                            else
                            {
                                responseError = new Response() { Code = 101, Description = "Error in processing command" };
                                res = new ResponseMessage()
                                {
                                    Command = "install_certificate",
                                    RequestId = msg.RequestId,
                                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                    Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError))
                                };
                            }
                            break;

                        // Both WiFi commands go to the same method, which branches on the command
                        // name again.
                        case "delete_wifi_profile":
                            res = await HandleWifiProfileActions(msg);
                            break;
                        case "get_wifi":
                            res = await HandleWifiProfileActions(msg);
                            break;
                        // reboot is acknowledged with code 1; nothing else happens for it here and
                        // State is left unchanged.
                        case "reboot":
                            res = new ResponseMessage()
                            {
                                Command = "reboot",
                                RequestId = msg.RequestId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(new Response() { Code = 1, Description = "Command payload is accepted" }))
                            };
                            break;


                        // Any other command name, compared case-sensitively, gets code 101 with an
                        // empty configuration.
                        default:
                            //Action not understood
                            var message = $"Unknown command {msg.Command}";
                            Log.Debug(message);
                            res = new ResponseMessage()
                            {
                                Command = msg.Command,
                                RequestId = messageId,
                                ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                                CurrentConfig = null,
                                Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(new Response() { Code = 101, Description = "Error in processing command" }))
                            };
                            break;
                    }
                    // When BuildAndSendResponse throws here, the catch block attempts a second
                    // publish with code 101.
                    await BuildAndSendResponse(res).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every failure yields the same code 101 text; only the exception message is
                    // logged, so details stay out of the response.
                    var errResponse = new Response()
                    {
                        Code = 101,
                        Description = "Error in processing command"
                    };
                    var responseMessage = new ResponseMessage()
                    {
                        Command = command,
                        RequestId = messageId,
                        ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion

                    };

                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));

                    Log.Error($"Error processing request message: {ex.Message}");
                    await BuildAndSendResponse(responseMessage).ConfigureAwait(false);

                }
            }
            /// <summary>
            /// Publishes the finished response to this device's response topic, tenant prefix
            /// included.
            /// </summary>
            private async Task BuildAndSendResponse(ResponseMessage responseMessage)
            {
                var topic = GetTopic(TopicEnum.Response);
                await Handler.PublishMessageAsync(msg: responseMessage, topic: topic, false).ConfigureAwait(false);
            }

            /// <summary>
            /// Must be called before any other member that uses Handler, SettingsHelper or State.
            /// GenerateState is abstract, so the subclass decides the initial state, and it runs
            /// last, after the handler and settings are in place.
            /// </summary>
            public void Initialize(MQTTConfiguration configuration, MQTTHandler handler)
            {
                Handler = handler;
                Configuration = configuration;
                SettingsHelper = SimulatorSettingsHelper.GetInstance();
                State = GenerateState();
            }
            public void InitializeAlerts(bool alertsEnabled, int alertsPeriod)
            {

            }

            /// <summary>
            /// Publishes a low-battery alert without changing the battery values in State. The
            /// returned task is not awaited, so the method returns before the publish completes.
            /// </summary>
            public void SendAlert()
            {
                var alert = new RFIDAlert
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

            /// <summary>
            /// Starts the handler, ignores the bool it returns, and reports the result of
            /// ConnectAsync instead.
            /// </summary>
            public async Task<bool> StartAsync()
            {
                Handler.Start();
                return await Handler.ConnectAsync().ConfigureAwait(false);
            }

            /// <summary>
            /// Returns an empty ResponseMessage for any command other than the two handled here.
            /// get_wifi lists the stored profiles in the dictionary's enumeration order, with code
            /// 0.
            /// </summary>
            public async Task<ResponseMessage> HandleWifiProfileActions(RequestMessage msg)
            {
                ResponseMessage responseMessage = new ResponseMessage();
                if (msg.Command == "delete_wifi_profile")
                {
                    // Builds the whole response for delete_wifi_profile, including its error
                    // codes.
                    responseMessage = await DeleteWifiProfile(msg.WifiProfileInfo, msg.RequestId);
                }
                if (msg.Command == "get_wifi")
                {
                    var responseError = new Response() { Code = 0, Description = "success" };
                    var profileWifi = new WifiProfiles() { Profiles = State.wifiProfiles.Values.ToList() };
                    responseMessage = new ResponseMessage()
                    {
                        Command = "get_wifi",
                        RequestId = msg.RequestId,
                        ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                        WifiProfiles = JsonNode.Parse(MessageSerializer<WifiProfiles>.SerializeToJson(profileWifi)),
                        Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError))
                    };
                }
                return responseMessage;

            }

            /// <summary>
            /// Decides between a WiFi profile operation and a general settings merge. CfgResponse
            /// echoes the request's ConfigData back to the caller.
            /// </summary>
            private async Task<ResponseMessage> HandleSetConfigAction(RequestMessage msg, string messageId)
            {
                // AsObject throws when ConfigData is not a JSON object; HandleRequestMessage turns
                // that into a code 101 response.
                var requestPayload = msg.ConfigData.AsObject();
                var wifiConfigPayload = msg.ConfigData["wifiConfig"];
                Response errResponse = new Response();
                var responseMessage = new ResponseMessage()
                {
                    RequestId = messageId,
                    Command = "set_config",
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                    CfgResponse = msg.ConfigData,
                };

                bool wifiProcessed = false;
                // A wifiConfig member carrying an "operation" sends the entire request to
                // HandleWifiProfileAction, and the general merge below is skipped; without one,
                // all top-level keys, wifiConfig included, go through ChangeDeviceSettingsAsync.
                if (wifiConfigPayload != null && wifiConfigPayload["operation"] != null && !wifiProcessed)
                {
                    responseMessage = await HandleWifiProfileAction(msg, messageId);
                    wifiProcessed = true;
                }
                if (!wifiProcessed)
                {
                    // The base ChangeDeviceSettingsAsync either returns true or throws, so unless
                    // a subclass overrides it, this gives code 0 or ends in the caller's catch
                    // block.
                    errResponse = await ChangeDeviceSettingsAsync<State>(msg.ConfigData).ConfigureAwait(false)
                        ? CreateResponse(0, "Success")
                        : CreateResponse(101, "Error in processing command");

                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));
                }
                return responseMessage;
            }
            /// <summary>
            /// Three cases are checked in order: operation equal to "CREATE" (case-sensitive) adds
            /// a profile; otherwise an accessPoint.isPreferred value switches the active profile;
            /// otherwise the full payload is merged. When called from HandleSetConfigAction,
            /// "operation" is known to be present; a call without it throws at the comparison.
            /// </summary>
            internal virtual async Task<ResponseMessage> HandleWifiProfileAction(RequestMessage msg, string messageId)
            {
                var wifiConfig = msg.ConfigData["wifiConfig"];
                ResponseMessage responseMessage = new ResponseMessage();
                Response errResponse = new Response();
                if (wifiConfig["operation"].ToString() == "CREATE")
                {
                    responseMessage = await UpdateWifiProfile(msg).ConfigureAwait(false);
                    return responseMessage;
                }
                if (wifiConfig?["accessPoint"]?["isPreferred"] != null)
                {
                    responseMessage = await SetActiveWifiProfile(msg);

                }
                else
                {
                    // In this case the payload still contains wifiConfig, so the merge routes it
                    // to HandleWifiSetAction, which edits the active profile's access point in
                    // place.
                    bool success = await this.ChangeDeviceSettingsAsync<State>(msg.ConfigData).ConfigureAwait(false);
                    responseMessage = new ResponseMessage()
                    {
                        RequestId = messageId,
                        Command = "set_config",
                        ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                        CfgResponse = msg.ConfigData,
                    };
                    errResponse = success
                        ? CreateResponse(0, "Success")
                        : CreateResponse(101, "Error in processing command");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));
                }
                return responseMessage;

            }
            /// <summary>
            /// Virtual, so a subclass can change the code or wording of the responses built through
            /// it. Several responses in HandleRequestMessage build their Response object directly
            /// and do not pass through this method.
            /// </summary>
            internal virtual Response CreateResponse(int code, string response)
            {
                return new Response() { Code = code, Description = response };
            }

            /// <summary>
            /// Result codes: 14 when the ESSID is missing, empty or unknown, 15 when the profile is
            /// the preferred (active) one, and 0 after removal. With profiles "A" (preferred) and
            /// "B", deleting "B" succeeds and deleting "A" returns 15. A null payload throws on the
            /// first read.
            /// </summary>
            internal virtual async Task<ResponseMessage> DeleteWifiProfile(JsonNode payload, string messageId)
            {
                string? essid = payload["essid"]?.ToString();

                var responseMessage = new ResponseMessage()
                {
                    RequestId = messageId,
                    Command = "delete_wifi_profile",
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion
                };

                Response errResponse = new Response();

                if (string.IsNullOrEmpty(essid))
                {
                    Log.Error(("ESSID not found in wifiProfiles."));
                    errResponse = CreateResponse(14, "WIFI Error - SSID not found");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));
                    return responseMessage;
                }

                if (!State.wifiProfiles.ContainsKey(essid))
                {
                    Log.Error(("ESSID not found in wifiProfiles."));
                    errResponse = CreateResponse(14, "WIFI Error - SSID not found");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));
                    return responseMessage;
                }

                if (State.wifiProfiles[essid].WifiInterfacedetails.AccessPoint.IsPreferred)
                {
                    errResponse = CreateResponse(15, "WIFI Error - Cannot delete active SSID");
                    responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));
                    return responseMessage;

                }
                // Only the stored profile list changes; State.WifiConfig is not touched.
                State.wifiProfiles.Remove(essid);
                errResponse = CreateResponse(0, "Success");
                responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(errResponse));

                return responseMessage;
            }
            /// <summary>
            /// Builds a new profile from wifiConfig.accessPoint and stores it under its ESSID. It
            /// answers 17 for a duplicate ESSID, 0 when the profile is added and 101 for any other
            /// outcome, including exceptions. The new profile is only stored; the active
            /// State.WifiConfig stays as it was.
            /// </summary>
            internal virtual async Task<ResponseMessage> UpdateWifiProfile(RequestMessage msg)
            {
                var res = new ResponseMessage()
                {
                    RequestId = msg.RequestId,
                    Command = "set_config",
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                    CfgResponse = msg.ConfigData,
                };

                Response responseError = new Response();
                try
                {
                    var wifiInterfaceJson = msg.ConfigData["wifiConfig"];
                    // A missing accessPoint makes ToJsonString throw on null, which the catch
                    // block turns into code 101. Clone copies the root element so it stays
                    // readable after the using statement disposes the document.
                    using var apElements = JsonDocument.Parse(wifiInterfaceJson["accessPoint"].ToJsonString());
                    var accessPointElements = apElements.RootElement.Clone();

                    var newWifiConfig = new WifiConfig();
                    newWifiConfig.WifiInterfacedetails.AccessPoint.Essid = JsonHelper.GetValue(accessPointElements, "essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);

                    // An ESSID that is already stored is rejected and nothing changes, so the
                    // indexer assignment below only ever adds new entries.
                    if (State.wifiProfiles.ContainsKey(newWifiConfig.WifiInterfacedetails.AccessPoint.Essid))
                    {
                        Log.Error($"WiFi profile with ESSID '{newWifiConfig.WifiInterfacedetails.AccessPoint.Essid}' already exists.");
                        responseError = CreateResponse(17, "WIFI Error - SSID already exists");
                        res.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError));
                        return res;
                    }

                    // A null or empty ESSID skips storing and ends with code 101.
                    if (!string.IsNullOrEmpty(newWifiConfig.WifiInterfacedetails.AccessPoint.Essid))
                    {
                        var interfaceDetailsObject = JsonSerializer.Deserialize<JsonElement>(wifiInterfaceJson.ToJsonString());

                        newWifiConfig.WifiInterfacedetails.AccessPoint.Essid = JsonHelper.GetValue(accessPointElements, "essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);
                        newWifiConfig.WifiInterfacedetails.AccessPoint.AutoConn = JsonHelper.GetValue(accessPointElements, "autoConn", State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn);
                        newWifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity = JsonHelper.GetValue(accessPointElements, "enableSecurity", State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity);

                        // security is optional. Only when it is a JSON object are securityType and
                        // securityDetails read, and securityDetails is deserialized whole into a
                        // new SecurityDetails.
                        var security = JsonHelper.GetValue(accessPointElements, "security", default(JsonElement));
                        if (security.ValueKind == JsonValueKind.Object)
                        {
                            newWifiConfig.WifiInterfacedetails.AccessPoint.SecurityType = JsonHelper.GetValue(security, "securityType", State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType);
                            var securityDetailsElement = JsonHelper.GetValue(security, "securityDetails", default(JsonElement));
                            if (securityDetailsElement.ValueKind == JsonValueKind.Object && security.ValueKind == JsonValueKind.Object)
                            {
                                newWifiConfig.WifiInterfacedetails.SecurityDetails = JsonSerializer.Deserialize<SecurityDetails>(securityDetailsElement.GetRawText());
                            }
                        }

                        if (newWifiConfig != null)
                        {
                            State.wifiProfiles[newWifiConfig.WifiInterfacedetails.AccessPoint.Essid] = newWifiConfig;
                            Log.Information($"Added/Updated WiFi profile for ESSID: {newWifiConfig.WifiInterfacedetails.AccessPoint.Essid}");

                            responseError = CreateResponse(0, "Success");
                            res.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError));
                            return res;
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
                    Log.Error($"Error processing WiFi profile payload: {ex.Message}");
                }
                // Reached after an empty ESSID or any exception in the try block.
                responseError = CreateResponse(101, "Error in processing command");
                res.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(responseError));
                return res;
            }
            /// <summary>
            /// Needs wifiConfig.accessPoint with an "essid" member; a missing one throws. The bool
            /// cast throws when isPreferred is not a JSON boolean, and the caller turns that into
            /// code 101.
            /// </summary>
            internal virtual async Task<ResponseMessage> SetActiveWifiProfile(RequestMessage msg)
            {

                var accessPointJson = msg.ConfigData["wifiConfig"]["accessPoint"];
                string essid = accessPointJson["essid"].ToString();
                Response res = new Response();
                ResponseMessage responseMessage = new ResponseMessage()
                {
                    RequestId = msg.RequestId,
                    Command = "set_config",
                    ApiVersion = State.ReaderVersion.DetailedVersions.IotcVersion,
                    CfgResponse = msg.ConfigData,

                };

                if (State.wifiProfiles.ContainsKey(essid))
                {
                    WifiConfig profile = State.wifiProfiles[essid];
                    bool isPreferred = (bool)accessPointJson["isPreferred"];
                    State.wifiProfiles[essid] = profile;

                    if (isPreferred)
                    {
                        // Clears the flag on every stored profile first, so afterwards exactly one
                        // profile is preferred.
                        foreach (var p in State.wifiProfiles.Values)
                        {
                            p.WifiInterfacedetails.AccessPoint.IsPreferred = false;
                        }
                        profile.WifiInterfacedetails.AccessPoint.IsPreferred = true;
                        // State.WifiConfig and the dictionary entry become the same object, so
                        // in-place edits such as those in HandleWifiSetAction also change the
                        // stored profile, until State is next replaced.
                        State.WifiConfig = profile;
                        Log.Information("ESSID set to new active profile.");
                        res = CreateResponse(0, "Success");
                        responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(res));
                        return responseMessage;
                    }
                }
                // This code is returned both for an unknown ESSID and for a request with
                // isPreferred false. In the second case the profile's flag is left as it was.
                res = CreateResponse(14, "WIFI Error - SSID not found");
                Log.Error("ESSID not found in wifiProfiles.");

                responseMessage.Response = JsonNode.Parse(MessageSerializer<Response>.SerializeToJson(res));
                return responseMessage;
            }

            /// <summary>
            /// Applies the payload's top-level keys in the order they appear in the JSON. ethConfig
            /// and wifiConfig are handled specially and every other key goes through
            /// ConfigDataAdapter; null values are skipped. The base implementation returns true or
            /// throws.
            /// </summary>
            internal virtual async Task<bool> ChangeDeviceSettingsAsync<T>(JsonNode newState) where T : State
            {
                // currentState is captured once, before the loop, so a wifiConfig change made to
                // State in place is overwritten when a later key in the same payload rebuilds
                // State from this snapshot.
                var currentState = JsonNode.Parse(JsonSerializer.Serialize(State)).AsObject();
                var updatedState = JsonNode.Parse(JsonSerializer.Serialize(newState)).AsObject();
                Dictionary<string, JsonNode> newPayload = newState.AsObject().ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value
                    );
                // Remains true only when no key has a non-null value; for {"ethConfig": null}
                // nothing is changed and the check-in flag is set.
                bool initialCheckin = true;
                foreach (var newSettings in newPayload)
                {
                    if (newSettings.Value != null)
                    {
                        initialCheckin = false;
                        // Objects and arrays are deep-cloned because a JsonNode can have only one
                        // parent, and the original still belongs to the request payload.
                        JsonNode valueClone = newSettings.Value switch
                        {
                            JsonObject obj => obj.DeepClone(),
                            JsonArray arr => arr.DeepClone(),
                            _ => newSettings.Value
                        };
                        // An ethConfig value replaces only ethConfig.interfaceDetails in the
                        // current state and is not passed to the adapter.
                        if (newSettings.Key == ethKey)
                        {
                            // Throws when the current state has no ethConfig object. Each
                            // ethConfig key rebuilds State at once.
                            var ethPayload = currentState["ethConfig"] as JsonObject;
                            ethPayload["interfaceDetails"] = valueClone;
                            currentState["ethConfig"] = ethPayload;
                            DeserializeAndUpdateState(currentState);
                        }
                        else if (newSettings.Key == wifiKey)
                        {
                            // Not awaited with ConfigureAwait; this path edits State directly and
                            // leaves currentState unchanged.
                            await HandleWifiSetAction(valueClone);
                        }
                        else
                        {
                            // A new adapter is stored in the protected field for each generic key,
                            // and its return value becomes the working currentState before State
                            // is rebuilt from it.
                            configDataAdapter = new ConfigDataAdapter();
                            currentState = configDataAdapter.CreateNewObjectBasedOnPayload(newSettings.Key, valueClone, currentState);
                            DeserializeAndUpdateState(currentState);
                        }
                    }
                }

                if (initialCheckin == true && InitialCheckinOccurred == false)
                {
                    InitialCheckinOccurred = true;
                }
                return true;
            }
            /// <summary>
            /// Top-level payload keys that ChangeDeviceSettingsAsync routes away from the generic
            /// adapter.
            /// </summary>
            string wifiKey = "wifiConfig";
            string ethKey = "ethConfig";
            protected ConfigDataAdapter configDataAdapter;
            protected SimulatorPersister persister;
            /// <summary>
            /// Edits the access point of the active State.WifiConfig in place; accessPoint must be
            /// present or ToJsonString throws on null. The security handling matches
            /// UpdateWifiProfile.
            /// </summary>
            private async Task HandleWifiSetAction(JsonNode wifiNode)
            {
                using var apElements = JsonDocument.Parse(wifiNode["accessPoint"].ToJsonString());
                var accessPointElements = apElements.RootElement.Clone();

                State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid = JsonHelper.GetValue(accessPointElements, "essid", State.WifiConfig.WifiInterfacedetails.AccessPoint.Essid);
                State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn = JsonHelper.GetValue(accessPointElements, "autoConn", State.WifiConfig.WifiInterfacedetails.AccessPoint.AutoConn);
                State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity = JsonHelper.GetValue(accessPointElements, "enableSecurity", State.WifiConfig.WifiInterfacedetails.AccessPoint.EnableSecurity);

                var security = JsonHelper.GetValue(accessPointElements, "security", default(JsonElement));
                if (security.ValueKind == JsonValueKind.Object)
                {
                    State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType = JsonHelper.GetValue(security, "securityType", State.WifiConfig.WifiInterfacedetails.AccessPoint.SecurityType);
                    var securityDetailsElement = JsonHelper.GetValue(security, "securityDetails", default(JsonElement));
                    if (securityDetailsElement.ValueKind == JsonValueKind.Object)
                    {
                        State.WifiConfig.WifiInterfacedetails.SecurityDetails = JsonSerializer.Deserialize<SecurityDetails>(securityDetailsElement.GetRawText());
                    }
                }
            }

            /// <summary>
            /// Awaits the download of every URL in the list, then publishes one alert. On success
            /// it first waits FileDownloadDelayMillis; on failure the alert is sent immediately.
            /// The publish is not awaited.
            /// </summary>
            internal async Task FirmwareDownload(List<string> urlList,string messageCommand)
            {
                var downloadSuccess = await FileDownloadHelper.InstallFromUrl(urlList, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions,messageCommand);
                RFIDAlert alert = new RFIDAlert();

                if (downloadSuccess)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(SettingsHelper.DownloadFileOptions.FileDownloadDelayMillis));
                    alert = new RFIDAlert()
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
                    alert = new RFIDAlert()
                    {
                        Id = "FIRMWARE_DOWNLOAD_FAIL",
                        Timestamp = DateTime.Now,
                        Type = "NOTIFICATION",
                        Priority = "HIGH",
                        MessageID = "ZEBRA_RFID_HH_ALERTS",
                        Description = "firmware download failed"
                    };
                }
                ProcessAlertAsync(alert);
            }

            /// <summary>
            /// The type must be exactly "mqtt", "wifi" or "filestore"; any other value, null
            /// included, sends no alert. Each case sends a download alert followed by an install
            /// alert, and for mqtt and wifi a "client_key" entry anywhere in the key list selects
            /// the client variant, so keys ["root_ca"] give the root variant.
            /// </summary>
            internal void HandleCertificateAlerts(List<string> key, string type, bool downloadSuccess)
            {
                var alert = new RFIDAlert
                {
                    Timestamp = DateTime.Now,
                    Type = "NOTIFICATION",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS"
                };
                switch (type)
                {
                    case "mqtt":
                        if (downloadSuccess)
                        {
                            // certificate download success
                            if (key.Contains("client_key"))
                            {
                                // One alert object is changed after each call, yet every published
                                // message keeps its own values because ProcessAlertAsync copies
                                // them into a new AlertMessage before its first await.
                                alert.Id = "MQTT_CLIENT_CERT_DOWNLOAD_SUCCESS";
                                alert.Description = "MQTT Client certificate download success";
                                ProcessAlertAsync(alert);
                            }
                            else
                            {
                                alert.Id = "MQTT_ROOT_CERT_DOWNLOAD_SUCCESS";
                                alert.Description = "MQTT Root certificate download success";
                                ProcessAlertAsync(alert);
                            }
                            // installation success
                            alert.Id = "MQTT_INSTALL_CERTIFICATE_SUCCESS";
                            alert.Description = "MQTT certificate install success";
                            ProcessAlertAsync(alert);
                        }
                        else
                        {
                            // certificate download fail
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

                            // installation fail
                            alert.Id = "MQTT_INSTALL_CERTIFICATE_FAIL";
                            alert.Description = "MQTT certificate install failed";
                            ProcessAlertAsync(alert);
                        }
                        break;
                    case "wifi":
                        if (downloadSuccess)
                        {
                            // certificate download success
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

                            // installation success
                            alert.Id = "WIFI_INSTALL_CERTIFICATE_SUCCESS";
                            alert.Description = "WIFI Client certificate install success";
                            ProcessAlertAsync(alert);
                        }
                        else
                        {
                            // certificate download fail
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

                            // installation fail
                            alert.Id = "WIFI_INSTALL_CERTIFICATE_FAIL";
                            alert.Description = "WIFI Client certificate install failed";
                            ProcessAlertAsync(alert);
                        }
                        break;
                    // filestore ignores the key list and always reports the root certificate
                    // variant.
                    case "filestore":
                        if (downloadSuccess)
                        {
                            // certificate download success
                            alert.Id = "FILESTORE_ROOT_CERT_DOWNLOAD_SUCCESS";
                            alert.Description = "Filestore root certificate download success";
                            ProcessAlertAsync(alert);

                            // installation success
                            alert.Id = "FILESTORE_INSTALL_CERTIFICATE_SUCCESS";
                            alert.Description = "WIFI root certificate install success";
                            ProcessAlertAsync(alert);
                        }
                        else
                        {
                            // certificate download fail
                            alert.Id = "FILESTORE_ROOT_CERT_DOWNLOAD_FAIL";
                            alert.Description = "WIFI root certificate download failed";
                            ProcessAlertAsync(alert);

                            // installation fail
                            alert.Id = "FILESTORE_INSTALL_CERTIFICATE_FAIL";
                            alert.Description = "WIFI Client certificate install failed";
                            ProcessAlertAsync(alert);
                        }

                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Called once, by Initialize, and its result becomes State. Later configuration merges
            /// replace State with StateRFIDV1 or StateRFIDV2 instances.
            /// </summary>
            public abstract State GenerateState();

            /// <summary>
            /// Toggles the battery between two levels. At 100 it drops to 20 with ChargeStatus 0
            /// and sends only the low alert; at any other value, such as 55, it jumps to 100 with
            /// ChargeStatus 1 and sends the three clear and full alerts. ChargeStatus is computed
            /// from the percentage that was just written.
            /// </summary>
            public void SendDeviceErrorConditionAlert()
            {
                State.DeviceStatus.BatteryStatus.ChargePercentage = State.DeviceStatus.BatteryStatus.ChargePercentage == 100 ? 20 : 100;
                State.DeviceStatus.BatteryStatus.ChargeStatus = State.DeviceStatus.BatteryStatus.ChargePercentage == 100 ? 1 : 0;
                CycleAlertSender(DateTime.Now);
            }
            /// <summary>
            /// The cast throws InvalidCastException for any Alert that is not an RFIDAlert. The
            /// fields are copied into a new AlertMessage and published to this device's event
            /// topic.
            /// </summary>
            protected async Task ProcessAlertAsync(Alert alert)
            {
                RFIDAlert typeAlert = (RFIDAlert)alert;
                Log.Information($"Publish alert message {typeAlert.Id}");
                var alertMessage = new AlertMessage
                {
                    Id = typeAlert.Id,
                    Description = typeAlert.Description,
                    Timestamp = typeAlert.Timestamp,
                    MessageID = typeAlert.MessageID,
                    Priority = typeAlert.Priority,
                    Type = typeAlert.Type,
                };

                var topic = GetTopic(TopicEnum.Alert);

                await Handler.PublishMessageAsync(msg: alertMessage, topic: topic, false).ConfigureAwait(false);
            }

            private string GetTopicWithTenantIdCheck(string topic)
            {
                // Whitespace-only counts as no tenant. With TenantId "t1" and DeviceId "R1", the
                // alert topic becomes "t1/SOTICONNECT/clients/event/R1".
                if (!string.IsNullOrWhiteSpace(TenantId))
                {
                    return $"{TenantId}/{topic}";
                }
                return topic;
            }

            /// <summary>
            /// Awaits the download of all certificate URLs, then maps the single combined result
            /// onto the alerts for the given type.
            /// </summary>
            internal async Task InsatllCertificates(List<string> certUrlList, List<string> certKeyList, string type, string messageCommand)
            {
                var downloadSuccess = await FileDownloadHelper.InstallFromUrl(certUrlList, DeviceId, SettingsHelper.DownloadFileOptions, SettingsHelper.ErrorSimulationOptions, messageCommand).ConfigureAwait(false);
                HandleCertificateAlerts(certKeyList, type, downloadSuccess);
            }

            /// <summary>
            /// Discharges by 10 points, sets ChargeStatus to 0 and checks the thresholds. Going
            /// from 30 to 20 sends the low alert; 20 to 10 sends both low and critical. There is no
            /// lower bound, so further calls go below zero.
            /// </summary>
            public void CycleUpdate()
            {
                State.DeviceStatus.BatteryStatus.ChargePercentage = State.DeviceStatus.BatteryStatus.ChargePercentage - 10;
                State.DeviceStatus.BatteryStatus.ChargeStatus = 0;
                CycleAlertSender(DateTime.Now);
            }

            /// <summary>
            /// Thresholds are inclusive. At 20 or below the low alert is sent; at 10 or below the
            /// critical alert is sent as well; exactly 100 sends the full set of clear alerts.
            /// Values between 21 and 99 send nothing.
            /// </summary>
            public void CycleAlertSender(DateTime alertTime)
            {
                if (State.DeviceStatus.BatteryStatus.ChargePercentage <= 20)
                {
                    RFIDAlert alert = new RFIDAlert()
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
                    RFIDAlert alert = new RFIDAlert()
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

            /// <summary>
            /// Resets to full and charging without sending any alert.
            /// </summary>
            public void StartNewCycle()
            {
                State.DeviceStatus.BatteryStatus.ChargePercentage = 100;
                State.DeviceStatus.BatteryStatus.ChargeStatus = 1;
            }

            /// <summary>
            /// Sends the three alerts in this order with a shared timestamp. None of the publishes
            /// is awaited.
            /// </summary>
            public void BatteryFullAlertSender(DateTime alertTime)
            {
                RFIDAlert alert = new RFIDAlert()
                {
                    Id = "BATTERY_LOW_CLEAR",
                    Timestamp = alertTime,
                    Type = "ALERT",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "out of low battery"
                };
                ProcessAlertAsync(alert);
                alert = new RFIDAlert()
                {
                    Id = "BATTERY_CRITICAL_CLEAR",
                    Timestamp = alertTime,
                    Type = "ALERT",
                    Priority = "HIGH",
                    MessageID = "ZEBRA_RFID_HH_ALERTS",
                    Description = "out of critical battery"
                };
                ProcessAlertAsync(alert);
                alert = new RFIDAlert()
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
            private static readonly JsonSerializerOptions JsonDeserializerOptions = new JsonSerializerOptions()
            {
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            };

            /// <summary>
            /// Deserializes with default options, so property names must match the JSON that
            /// JsonSerializer.Serialize produced for State. The result replaces State, and a JSON
            /// null would set State to null.
            /// </summary>
            private void DeserializeAndUpdateState(JsonObject currentState)
            {
                if (State.ReaderVersion.DetailedVersions.IotcVersion == "V1.1")
                {
                    // Only the exact version string "V1.1" is read back as StateRFIDV1; any other
                    // version, including null, is read as StateRFIDV2. Because the whole State
                    // object is replaced, references to the old State or its sub-objects held
                    // elsewhere stop tracking later changes.
                    State = State = JsonSerializer.Deserialize<StateRFIDV1>(currentState);
                }
                else
                {
                    State = State = JsonSerializer.Deserialize<StateRFIDV2>(currentState);
                }
            }
        }
}

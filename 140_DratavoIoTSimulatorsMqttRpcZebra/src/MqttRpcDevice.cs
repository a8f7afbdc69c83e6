/*
 * Simulates a networked printer that answers JSON requests over MQTT and pushes alerts and
 * notifications of its own. Incoming payloads reach HandleRequestMessage, which dispatches on the
 * method name. Settings requests return logs, run named actions, or merge new values into State.
 * File downloads are acknowledged at once, then fetched on a background task that reports on the
 * notification topic. Every topic is built as tenant/device/suffix from TenantId, DeviceId and the
 * Topics map. Initialize must run before the other members because it sets Handler, Configuration,
 * SettingsHelper and State.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Timers;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.RegularExpressions;
using Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Common.JsonExtensions;
using Dratavo.IoT.Simulators.Common.MQTT;
using Dratavo.IoT.Simulators.MqttRpc.Zebra.Model;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra;

/// <summary>
/// The KnownType attributes name the two concrete subclasses, so a serializer working with
/// MqttRpcDevice can resolve either of them.
/// </summary>
[KnownType(typeof(MqttRpcZD))]
[KnownType(typeof(MqttRpcZQ))]
public abstract class MqttRpcDevice : IMqttSimulator
{
	private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

	/// <summary>
	/// Property name read from file-download parameters to find the download URL; the same name
	/// labels the digest in download notifications.
	/// </summary>
	private const string FileDownLoadUrl = "web_address";
	public string TenantId = "zebra";

	/// <summary>
	/// Maps each topic kind to the last segment of the topic path. Every topic string in this class
	/// indexes this map, so a TopicEnum value missing here throws KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<TopicEnum, string> Topics = new Dictionary<TopicEnum, string>
	{
		{ TopicEnum.Connected, "connected" },
		{ TopicEnum.Command, "command" },
		{ TopicEnum.Response, "response" },
		{ TopicEnum.Notification, "notification" }
	};

	private const string LogFileName = "MqttZebraSimulator.log";

	/// <summary>
	/// Lets numeric fields in incoming requests also accept quoted values, such as "7" for 7.
	/// </summary>
	private static readonly JsonSerializerOptions
		JsonDeserializerOptions = new() { NumberHandling = JsonNumberHandling.AllowReadingFromString };

	/// <summary>
	/// Options for outgoing responses: fields are serialized and no member is skipped, so a null
	/// result is still written out.
	/// </summary>
	private static readonly JsonSerializerOptions JsonSerializerOptions = new()
	{
		DefaultIgnoreCondition = JsonIgnoreCondition.Never,
		IncludeFields = true,
		WriteIndented = true
	};

	/// <summary>
	/// Does no setup; Initialize supplies the connection objects and State.
	/// </summary>
	protected MqttRpcDevice()
	{
	}

	/// <summary>
	/// Forms the middle segment of every topic and is returned by GetIId.
	/// </summary>
	[DisallowNull("DeviceId")]
	[JsonRequired]
	[JsonPropertyName("DeviceId")]
	public string DeviceId { get; set; } = null!;

	[JsonPropertyName("State")] public State State { get; set; } = null!;

	/// <summary>
	/// Builds a fresh default State; used by Initialize and by the restore_defaults action with
	/// value "all".
	/// </summary>
	public abstract State GenerateState();

	/// <summary>
	/// Returns the values of the properties named in a settings request; HandleRequestMessage sends
	/// the result back as the reply.
	/// </summary>
	internal abstract JsonObject GetDeviceState(JsonNode requestedProps);

	private MQTTHandler Handler { get; set; } = null!;
	private MQTTConfiguration Configuration { get; set; } = null!;
	private bool InitialCheckinOccurred;
	/// <summary>
	/// Written to by SaveAsync, which hands it this whole device.
	/// </summary>
	protected SimulatorPersister persister = null!;
	protected SimulatorSettingsHelper SettingsHelper { get; set; } = null!;
	/// <summary>
	/// Created by InitializeAlerts; each tick publishes a paper-out alert.
	/// </summary>
	protected System.Timers.Timer alertsTimer = null!;

 
	/// <summary>
	/// Replaces State with a newly generated one, so any State set before this call is discarded.
	/// </summary>
	public void Initialize(MQTTConfiguration configuration, MQTTHandler handler)
	{
		Handler = handler;
		Configuration = configuration;
		SettingsHelper = SimulatorSettingsHelper.GetInstance();
		State = GenerateState();
	}

	/// <summary>
	/// alertsPeriod is in seconds; for example, 30 gives a 30000 ms interval. The timer is created
	/// even when alerts are off, so enabling it later only needs Enabled set to true.
	/// </summary>
	public void InitializeAlerts(bool alertsEnabled, int alertsPeriod)
	{
		alertsTimer = new System.Timers.Timer(alertsPeriod * 1000);
		alertsTimer.Elapsed += AlertsTimerElapsed!;
		alertsTimer.Enabled = alertsEnabled;
	}

	/// <summary>
	/// Publishes one paper-out alert stamped with local time; unlike SendDeviceErrorConditionAlert,
	/// it leaves State.paperOut unchanged.
	/// </summary>
	public void SendAlert()
	{
		ProcessAlert(new RpcAlert
		{
			Condition_Id = "PAPER OUT",
			Condition_State = "SET",
			Type_Id = "ALERT",
			Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
		});
	}

	/// <summary>
	/// The value returned comes from ConnectAsync; the result of Start is ignored.
	/// </summary>
	public async Task<bool> StartAsync()
	{
		Handler.Start();
		return await Handler.ConnectAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// Returns the result of Handler.Start without awaiting anything, and does not call
	/// ConnectAsync.
	/// </summary>
	public async Task<bool> Connect() => Handler.Start();

	public void Close()
	{
	}

	public bool IsConnected()
	{
		return Handler.IsConnected();
	}

	public bool IsDisconnecting()
	{
		return Handler.IsDisconnecting();
	}

	/// <summary>
	/// Returns true once the handler finishes disconnecting; exceptions from the handler propagate
	/// to the caller.
	/// </summary>
	public async Task<bool> Disconnect()
	{
		await Handler.DisconnectSimulatorAsync().ConfigureAwait(false);
		return true;
	}

	/// <summary>
	/// The state argument is not read. The IP is written into the current State, and that same
	/// instance is returned.
	/// </summary>
	public State UpdateIp(State state)
	{
		State.interface_network_active_ip_addr = SettingsHelper.NetworkManager.GetIpAddress();
		return State;
	}

	/// <summary>
	/// topicParameters is not used. For DeviceId "P1" and TopicEnum.Response, the result is
	/// "&lt;TenantId&gt;/P1/response".
	/// </summary>
	public string GetTopic(TopicEnum topic, string topicParameters = "")
	{
		return $"{TenantId}/{DeviceId}/{Topics[topic]}";
	}

	/// <summary>
	/// Opens the log with FileShare.ReadWrite so it can be read while the logger still holds it for
	/// writing. The whole file is returned as one string. A missing file throws, and
	/// HandleRequestMessage's catch then sends no reply.
	/// </summary>
	private ZebraLogs GetLogs()
	{
		using var file = new FileStream(
			$"{LocalSettings.Paths.GetPathLog()}\\{LogFileName}",
			FileMode.Open,
			FileAccess.Read,
			FileShare.ReadWrite);
		using var sr = new StreamReader(file, Encoding.Default);
		var fileBody = sr.ReadToEnd();
		return new ZebraLogs
		{
			DeviceLogEntries = fileBody
		};
	}

	/// <summary>
	/// Merges a request into State through JSON. The current State is serialized to an object, each
	/// non-null request value replaces the same-named property as a string (5 becomes "5"), and the
	/// result is deserialized as T. Only after that is a new broker address acted on.
	/// </summary>
	internal virtual async Task<bool> ChangeDeviceSettingsAsync<T>(JsonNode newState) where T : State
	{
		var oldState = JsonNode.Parse(JsonSerializer.Serialize(State))!.AsObject();
		foreach (var pair in newState.AsObject().ToDictionary(pair => pair.Key, pair => pair.Value))
		{
			if (pair.Value != null && pair.Value.GetValue<object>() != null)
			{
				oldState.Remove(pair.Key);
				oldState.Add(pair.Key, pair.Value.ToString());
			}
		}

		State = JsonSerializer.Deserialize<T>(oldState.ToJsonString())!;

		// Connection 1 is checked first; when it carries an address, the method returns from here,
		// so a connection 2 address in the same request is not applied. The address must be
		// host:port. "broker:1883" splits into "broker" and 1883, while "broker" alone, or any
		// value with more than one colon, returns false.
		if (newState["mqtt-conn1-server_address"] != null)
		{
			if (newState["mqtt-conn1-server_address"]?.GetValue<object>() != null)
			{
				var addressSplit = newState["mqtt-conn1-server_address"]!.ToString().Split(':');
				if (addressSplit.Length != 2)
				{
					return false;
				}

				// Username and password come from the just-merged State when the request carried
				// them, otherwise from the current Configuration. A non-numeric port makes
				// int.Parse throw.
				return await ChangeMqttSettingsAsync(new MQTTConfiguration
				{
					Address = addressSplit[0],
					Port = int.Parse(addressSplit[1]),
					TenantId = TenantId,
					CaCertificatePath = Configuration.CaCertificatePath,
					CaCertPassword = Configuration.CaCertPassword,
					ClientCertificatePath = Configuration.ClientCertificatePath,
					ClientCertPassword = Configuration.ClientCertPassword,
					Username = newState["mqtt-conn1-username"] != null &&
					           newState["mqtt-conn1-username"] != null
						? State.mqtt_conn1_username
						: Configuration.Username,
					Password = newState["mqtt-conn1-password"] != null &&
					           newState["mqtt-conn1-password"] != null
						? State.mqtt_conn1_password
						: Configuration.Password
				}).ConfigureAwait(false);
			}
		}

		// Reached only when the request has no connection 1 address; the same host:port rules
		// apply.
		if (newState["mqtt-conn2-server_address"] != null)
		{
			if (newState["mqtt-conn2-server_address"]?.GetValue<object>() != null)
			{
				var addressSplit = newState["mqtt-conn2-server_address"]!.ToString().Split(':');
				if (addressSplit.Length != 2)
				{
					return false;
				}

				return await ChangeMqttSettingsAsync(new MQTTConfiguration
				{
					Address = addressSplit[0],
					Port = int.Parse(addressSplit[1]),
					TenantId = TenantId,
					CaCertificatePath = Configuration.CaCertificatePath,
					CaCertPassword = Configuration.CaCertPassword,
					ClientCertificatePath = Configuration.ClientCertificatePath,
					ClientCertPassword = Configuration.ClientCertPassword,
					Username = newState["mqtt-conn2-username"] != null &&
					           newState["mqtt-conn2-username"] != null
						? State.mqtt_conn2_username
						: Configuration.Username,
					Password = newState["mqtt-conn2-password"] != null &&
					           newState["mqtt-conn2-password"] != null
						? State.mqtt_conn2_password
						: Configuration.Password
				}).ConfigureAwait(false);
			}
		}

		// No address change was requested; State has already been replaced.
		return true;
	}

	/// <summary>
	/// Returns true for a recognised action key, which makes HandleRequestMessage skip the settings
	/// merge. Print, certificate and reset actions are acknowledged without changing anything.
	/// restore_defaults acts only on the value "all"; any other value falls through to the later
	/// checks. The method returns false when no key matches or when the MQTT restart fails.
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

		if (requestedMethod.TryGetPropertyValue("device-restore_defaults", out value) &&
		    value.ToString() == "all")
		{
			State = GenerateState();
			return true;
		}

		// The && short-circuits, so the MQTT restart with a copy of the current Configuration runs
		// only when the key is present.
		return requestedMethod.TryGetPropertyValue("mqtt-restore_defaults", out value)! &&
		       await ChangeMqttSettingsAsync(new MQTTConfiguration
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
		       }).ConfigureAwait(false);
	}

	/// <summary>
	/// Stops the handler, applies the new configuration and starts again. If Start fails, the
	/// previous Configuration is reapplied and started, and false is returned. Configuration is
	/// replaced only after a successful start, so a rollback always uses the last accepted
	/// settings.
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

	public async Task SaveAsync()
	{
		await persister.SaveToFileAsync(this).ConfigureAwait(false);
	}

	/// <summary>
	/// With isLwt true, Connected is false; this is the message the broker publishes as the MQTT
	/// last will when the client drops. Null properties are omitted here, unlike in responses.
	/// </summary>
	public string GetConnectionStateMessage(bool isLwt)
	{
		return JsonSerializer.Serialize(new ZebraConnectedMessage
		{
			method = "connected",
			parameters = new ConnectedMessageInfo
			{
				Connected = !isLwt,
				ApiVersion = 1,
				ApplName = State.appl_name,
				ApplLinkOsVersion = State.appl_link_os_version,
				DeviceProductName = State.GetDeviceProductName(),
				Connection1TenantId = State.mqtt_conn1_tenant_id,
				Connection2TenantId = State.mqtt_conn2_tenant_id
			}
		}, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
	}

	public string GetIId()
	{
		return DeviceId;
	}

	public string GetIpAddress()
	{
		return State.interface_network_active_ip_addr;
	}

	public bool SetIpAddress(string ipAddress)
	{
		State.interface_network_active_ip_addr = ipAddress;
		return true;
	}


	/// <summary>
	/// Stored on the settings helper's error-simulation options, not on this device.
	/// </summary>
	public void SetDelay(int delay)
	{
		SettingsHelper.ErrorSimulationOptions.DelayMs = delay;
	}

	/// <summary>
	/// Flips the Fail flag on the settings helper's error-simulation options.
	/// </summary>
	public void ToggleFail()
	{
		var simulationOptions = SettingsHelper.ErrorSimulationOptions;
		simulationOptions.Fail = !simulationOptions.Fail;
	}

	/// <summary>
	/// Checks run in order: simulated timeout (return with no reply), then simulated error (reply
	/// with an internal error), then dispatch on method. Any exception, such as malformed JSON, a
	/// missing log file or a bad port, is logged and no reply is sent.
	/// </summary>
	public async Task HandleRequestMessage(byte[] payload)
	{
		Logger.Information("Start processing request message.");
		try
		{
			// The file branches publish their own replies and clear this flag, so the shared
			// publish at the end does not send a second reply.
			var shouldSendResponse = true;
			Message responseMessage;
			string? url = null;
			string? digest = null;
			var msgTxt = Encoding.UTF8.GetString(payload);
			Logger.Debug("Processing message for {S}: {MsgTxt}.", DeviceId, msgTxt);
			var msg = JsonSerializer.Deserialize<ZebraMessage>(msgTxt, JsonDeserializerOptions)!;
			if (SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateTimeOut(msg.method))
			{
				Logger.Information(
					"Action Failure TmeOut Mode has been activated, this action from now will result in timeout");
				return;
			}

			if (await SettingsHelper.ErrorSimulationOptions.ShouldActionSimulateError(msg.method))
			{
				var response = new ZebraResponse
				{
					id = msg.id.ToString(),
					error = new ZebraError
					{
						code = -32603,
						message = "Internal error"
					}
				};
				await BuildAndSendResponse(response).ConfigureAwait(false);
				return;
			}

			switch (msg.method)
			{
				case "settings":
					var jsonObject = msg.parameters.AsObject();
					// A log request takes precedence, so a request carrying both keys gets the log
					// contents.
					if (jsonObject.ContainsKey("device-syslog-entries"))
					{
						responseMessage = new ZebraResponse { id = msg.id.ToString(), result = GetLogs() };
					}
					else if (jsonObject.ContainsKey("alerts-add"))
					{
						// alerts-add is answered by echoing the parameters back unchanged.
						responseMessage = new ZebraResponse { id = msg.id.ToString(), result = msg.parameters };
					}
					else
					{
						bool isSuccessful;
						// Action keys win; the parameters are merged into State only if no action
						// matched. On success, the reply holds the values of the requested
						// properties.
						if (await ApplyMethodAsync(msg.parameters.AsObject()).ConfigureAwait(false))
						{
							isSuccessful = true;
						}
						else
						{
							isSuccessful = await ChangeDeviceSettingsAsync<State>(msg.parameters)
							               .ConfigureAwait(false);
						}

						responseMessage = !isSuccessful
							? new ZebraResponse
							{
								id = msg.id.ToString(),
								error = new ZebraError
								{
									code = -32603,
									message = "Internal error"
								}
							}
							: new ZebraResponse
							{
								id = msg.id.ToString(),
								result = GetDeviceState(msg.parameters)
							};
					}

					break;
				// The reply is published before the download starts, so the requester is
				// acknowledged at once. The background task runs even for an empty or invalid URL;
				// InstallFromUrl then rejects the URL and publishes a failure notification.
				case "file-download":
					var requestedPropsFileDownload = JsonSerializer.Deserialize<JsonNode>(msg.parameters.ToString());
					url = requestedPropsFileDownload?[FileDownLoadUrl].ToString();
					digest = requestedPropsFileDownload?["digest"].ToString();
					if (string.IsNullOrEmpty(url))
					{
						Logger.Error("Empty payload for message {MsgId}", msg.id);
						responseMessage = new ZebraResponse
						{
							id = msg.id.ToString(),
							error = new ZebraError
							{
								code = -32603,
								message = "Empty payload in file download request"
							}
						};
					}
					else if (!(Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl) &&
					           (parsedUrl.Scheme == Uri.UriSchemeHttp || parsedUrl.Scheme == Uri.UriSchemeHttps)))
					{
						Logger.Error("string {Url} is not a valid url", url);
						responseMessage = new ZebraResponse
						{
							id = msg.id.ToString(),
							error = new ZebraError
							{
								code = -32603,
								message = "Invalid URL"
							}
						};
					}
					else
					{
						responseMessage = new ZebraResponse
						{
							id = msg.id.ToString(),
							result = null
						};
					}

					shouldSendResponse = false;
					var responseTopic =
						$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Response]}";
					await Handler
					      .PublishMessageAsync(responseMessage, responseTopic, JsonSerializerOptions, true)
					      .ConfigureAwait(false);
					// Runs as a separate task, so exceptions inside it do not reach the catch
					// block of this method.
					_ = Task.Run(async () =>
					{
						var fileDownloadWatch = Stopwatch.StartNew();
						Logger.Information("Starting File download for {S}", DeviceId);
						var isSuccessful = await InstallFromUrl(url!, digest!,
							msg.method).ConfigureAwait(false);
						fileDownloadWatch.Stop();
						Logger.Information(
							"File download completed for {S}. Result: {Success}, Took: {Round}ms",
							DeviceId, isSuccessful ? "Success" : "Failure",
							fileDownloadWatch.TotalMilliseconds().Round(3));
						// On success, the application name in State is taken from the URL, through
						// the regex in UpdateFirmwareVersionFromFileName.
						if (isSuccessful)
						{
							UpdateFirmwareVersionFromFileName(url!);
						}
					});
					break;
				// Replies, then publishes a completion notification carrying the request id and
				// the digest, then disconnects the simulator. State is not changed here.
				case "file-apply_firmware":
					var requestedProps = JsonSerializer.Deserialize<JsonNode>(msg.parameters.ToString());
					digest = requestedProps?["digest"].ToString();
					var msgNotification = new ZebraMessage()
					{
						method = "file-download_complete",
						parameters = JsonSerializer.SerializeToNode(new
						{
							id = msg.id.ToString(),
							web_address = digest
						})
					};
					responseMessage = new ZebraResponse
					{
						id = msg.id.ToString(),
						result = null
					};
					shouldSendResponse = false;
					var responseTopicApply =
						$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Response]}";
					var notificationTopicApply =
						$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Notification]}";
					await Handler
					      .PublishMessageAsync(responseMessage, responseTopicApply, JsonSerializerOptions, true)
					      .ConfigureAwait(false);
					await Handler.PublishMessageAsync(msgNotification, notificationTopicApply, true)
					             .ConfigureAwait(false);
					await Handler.DisconnectSimulatorAsync()
					             .ConfigureAwait(false);
					break;
				// Unknown methods are answered with code -32600 and "Invalid Request".
				default:
					var message = "Unknown message " + msg.method;
					Logger.Debug(message);
					responseMessage = new ZebraResponse
					{
						id = msg.id.ToString(),
						error = new ZebraError
							{ code = -32600, message = "Invalid Request" }
					};
					break;
			}

			if (shouldSendResponse)
			{
				var topic =
					$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Response]}";
				await Handler
				      .PublishMessageAsync(responseMessage, topic, JsonSerializerOptions, true)
				      .ConfigureAwait(false);
			}
		}
		catch (Exception be)
		{
			Logger.Error("Can't process message; Internal error {ExMessage}", be.Message);
		}
	}

	/// <summary>
	/// Waits three seconds before setting the flag, so the change takes effect only after the
	/// delay.
	/// </summary>
	private async Task SetFileDownloadSimulationMode(bool fileDownloadFailureSimMode)
	{
		await Task.Delay(3000);
		SettingsHelper.DownloadFileOptions.SimulateFileDownloadFailure = fileDownloadFailureSimMode;
	}

	/// <summary>
	/// True only when failure simulation is enabled, the alert flag is set, and the method is
	/// either listed or the list is empty. An empty list therefore makes every method fail.
	/// </summary>
	public bool ShouldActionSimulateError(string msgId)
	{
		var shouldSimulateError =
		SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled &&
		SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ShouldMetaTransactionSendAlert &&
 (SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Contains(msgId) || SettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.IsNullOrEmpty());

		return shouldSimulateError;
	}

	/// <summary>
	/// Publishes on this device's response topic with the same serializer options as the other
	/// replies.
	/// </summary>
	private async Task BuildAndSendResponse(Message responseMessage)
	{
		var topic =
			$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Response]}";
		await Handler
		      .PublishMessageAsync(responseMessage, topic, JsonSerializerOptions, true)
		      .ConfigureAwait(false);
	}

	/// <summary>
	/// Validates the URL itself because it is public. The &amp;&amp; skips the download for an
	/// invalid URL. Exactly one file-download_complete notification is published either way; a
	/// failure adds result and detail fields next to the digest. Returns whether the download
	/// succeeded.
	/// </summary>
	public async Task<bool> InstallFromUrl(string url, string digest, string msgId)
	{
		var urlIsValid = Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
		                 (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		if (!urlIsValid)
		{
			Logger.Warning("string {Url} is not a valid url", url);
		}

		ZebraMessage msg;
		var isSuccess = urlIsValid && await FileDownloadHelper
.DownloadFile(
				uri!,
				DeviceId, SettingsHelper.DownloadFileOptions,
				SettingsHelper.ErrorSimulationOptions,
				msgId, false)
			.ConfigureAwait(false);
		if (isSuccess)
		{
			Logger.Debug("Installation success for {S}", DeviceId);
			msg = new ZebraMessage
			{
				method = "file-download_complete",
				parameters = JsonSerializer.SerializeToNode(new { web_address = digest })
			};
		}
		else
		{
			Logger.Debug("Installation failed for {S}", DeviceId);
			msg = new ZebraMessage
			{
				method = "file-download_complete",
				parameters = JsonSerializer.SerializeToNode(new { web_address = digest, result = 6, detail = new JsonArray(1,40101,221) })
			};
		}

		var notificationTopic =
			$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Notification]}";
		await Handler.PublishMessageAsync(msg, notificationTopic, true).ConfigureAwait(false);
		return isSuccess;
	}

	/// <summary>
	/// Matches the first uppercase V followed by two digits and takes the rest of the string,
	/// provided ".zpl" follows or the string ends there. For "fw_V85.20.zpl" the result is
	/// "V85.20.zpl". The whole match becomes State.appl_name; without a match, State is left alone.
	/// </summary>
	public void UpdateFirmwareVersionFromFileName(string firmwareFileName)
	{
		Regex regex = new Regex(@"V\d{2}(?=.*\.zpl|$).*", RegexOptions.None, RegexMatchTimeout.Default);
		Match match = regex.Match(firmwareFileName);
		if (!match.Success || match.Groups.Count == 0 || match.Groups.Values.FirstOrDefault() == null)
		{
			Logger.Debug("Firmware file name is not expected, please send a proper zpl file if firmware update is expected");
			return;
		}

		State.appl_name = match.Groups.Values.FirstOrDefault()!.ToString();
	}

	/// <summary>
	/// Each timer tick publishes the same paper-out alert as SendAlert.
	/// </summary>
	protected internal void AlertsTimerElapsed(object sender, ElapsedEventArgs e)
	{
		ProcessAlert(new RpcAlert
		{
			Condition_Id = "PAPER OUT",
			Condition_State = "SET",
			Type_Id = "ALERT",
			Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
		});
	}

	/// <summary>
	/// Toggles State.paperOut and publishes the matching alert: "PAPER OUT" when it becomes true,
	/// "PAPER OUT_CLEAR" when it becomes false. Both alerts use condition state SET.
	/// </summary>
	public void SendDeviceErrorConditionAlert()
	{
		if (State.paperOut)
		{
			State.paperOut = false;
			ProcessAlert(new RpcAlert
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
			ProcessAlert(new RpcAlert
			{
				Condition_Id = "PAPER OUT",
				Condition_State = "SET",
				Type_Id = "ALERT",
				Time_Stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
			});
		}
	}

	/// <summary>
	/// Only RpcAlert instances are published; other Alert types are ignored. The alert is wrapped
	/// as method "alert" on the notification topic. The callers in this class do not await it, so
	/// publishing may continue after they return.
	/// </summary>
	protected async Task ProcessAlert(Alert alert)
	{
		if (alert is RpcAlert rpcAlert)
		{
			var msg = new ZebraAlert
			{
				method = "alert",
				parameters = rpcAlert
			};
			var topic =
				$"{TenantId}/{DeviceId}/{Topics[TopicEnum.Notification]}";
			await Handler.PublishMessageAsync(msg, topic, false).ConfigureAwait(false);
		}
	}
}

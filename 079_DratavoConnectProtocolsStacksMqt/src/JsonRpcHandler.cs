/*
 * Sends JSON-RPC requests over an MQTT connection and pairs incoming responses with them by
 * request ID. ExecuteAsync serializes a request, records a promise in WaitingCalls under its ID,
 * publishes, and awaits that promise. HandleMessageAsync parses each non-retained incoming
 * message, takes the matching entry out and completes its promise. PublishAndWaitAsync adds a
 * connection check and a timeout, and turns the outcome into an error type. An Mqtt connection
 * must be attached through AddConnection before publishing, and alert registration requests are
 * published without waiting for a reply.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using MQTTnet.Protocol;

using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

using TaskCompletionSourceT = System.Threading.Tasks.TaskCompletionSource<Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities.JsonRpcResponse>;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc;

public class JsonRpcHandler : IMessageHandler<MqttResponseData>
{
	/// <summary>
	/// Used for ordinary requests and for parsing every incoming response: null members are left
	/// out, and numbers are written as strings and may be read from strings.
	/// </summary>
	private static readonly JsonSerializerOptions NormalActionJsonSerializerOptions = new JsonSerializerOptions
	{
		// Devices answer with JSON-RPC's lower-case "code"/"message" error members (the error type names them "Code"/"Message").
		PropertyNameCaseInsensitive = true,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
		NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString
	};

	/// <summary>
	/// Chosen only for the "file-download" method, so that request keeps numbers as plain JSON
	/// numbers and needs exact property name matches.
	/// </summary>
	private static readonly JsonSerializerOptions FileDownloadActionJsonSerializerOptions = new JsonSerializerOptions
	{
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
	};

	private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

	private MqttConnection MqttConnection { get; set; }

	/// <summary>
	/// Each entry holds the promise that HandleMessageAsync completes, a stopwatch covering publish
	/// plus wait, and one covering only the wait after publishing.
	/// </summary>
	private ConcurrentDictionary<uint, (TaskCompletionSourceT TaskCompletionSource, Stopwatch RequestStopwatch, Stopwatch ResponseStopwatch)> WaitingCalls { get; } =
		[];

	/// <summary>
	/// Casts the QoS enum to its byte value. Exactly-once is the default.
	/// </summary>
	public Task<(JsonRpcResponse Response, MqttRpcErrorType Error)> PublishAndWaitAsync(string topic, JsonRpcRequest payload, TimeSpan timeout,
		string deviceIdForAlertRegistration = null, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.ExactlyOnce) =>
		PublishAndWaitAsync(topic, payload, timeout, deviceIdForAlertRegistration, (byte)qos);

	public async Task<(JsonRpcResponse Response, MqttRpcErrorType Error)> PublishAndWaitAsync(string topic, JsonRpcRequest payload, TimeSpan timeout,
		string deviceIdForAlertRegistration, byte qos)
	{
		// A missing connection counts as disconnected. In that case nothing is serialized or
		// registered.
		if (MqttConnection?.IsClientConnected(MqttConnectionType.Request) != true)
		{
			Log.Warn($"Unable to send request to {topic}: Client is not connected");
			return (null, MqttRpcErrorType.ClientDisconnected);
		}

		// When the timeout elapses, the registration in ExecuteAsync cancels the promise and the
		// await throws into the handler below.
		using var timeoutToken = new CancellationTokenSource(timeout);
		try
		{
			var response = await ExecuteAsync(topic, payload, qos, timeoutToken.Token, deviceIdForAlertRegistration);

			// ExecuteAsync returns null for alert registration requests, which therefore map to
			// GenericFailure here.
			return response != null ? (response, MqttRpcErrorType.None) : (null, MqttRpcErrorType.GenericFailure);
		}
		catch (OperationCanceledException)
		{
			StatisticsService.Instance.SignalTransportTimeout();
			Log.Warn($"Publish request to topic {topic}{(!string.IsNullOrWhiteSpace(deviceIdForAlertRegistration) ? " for alert registration" : string.Empty)}, " +
				$"request ID {payload.Id} timed out");
			return (null, MqttRpcErrorType.Timeout);
		}
	}

	public async Task<JsonRpcResponse> ExecuteAsync(string topic, JsonRpcRequest payload, byte qos,
		CancellationToken cancellationToken, string deviceIdForAlertRegistration = null)
	{
		ArgumentNullException.ThrowIfNull(payload);

		if (string.IsNullOrWhiteSpace(topic))
		{
			throw new ArgumentNullException(nameof(topic), "RPC request topic is empty.");
		}

		// Any other method, including null, uses the normal options.
		var serializerOptions = payload.Method != "file-download" ?
			NormalActionJsonSerializerOptions :
			FileDownloadActionJsonSerializerOptions;
		var jsonPayloadStream =
			await JsonSerializerUtilities.SerializeObjectToJsonStreamAsync(payload, serializerOptions, cancellationToken).ConfigureAwait(false);
		try
		{
			if (Log.IsDebugEnabled)
			{
				var jsonPayload = jsonPayloadStream.WriteToString();
				Log.Debug($"Publishing msg {jsonPayload} to topic {topic}");
			}

			// Continuations run asynchronously. This stops the caller's code from running inline
			// on the thread that calls TrySetResult in HandleMessageAsync.
			var promise = new TaskCompletionSourceT(TaskCreationOptions.RunContinuationsAsynchronously);
			var isAlertRegistrationRequest = !string.IsNullOrWhiteSpace(deviceIdForAlertRegistration);
			var requestStopwatch = new Stopwatch();
			var responseStopwatch = new Stopwatch();
			// The entry is added before publishing, so a fast response still finds it. A duplicate
			// ID throws before the inner try, which leaves the other caller's entry in place.
			// Alert registration requests skip the table entirely.
			if (!isAlertRegistrationRequest && !WaitingCalls.TryAdd(payload.Id, (promise, requestStopwatch, responseStopwatch)))
			{
				throw new InvalidOperationException($"Request {payload.Id} is already in progress");
			}

			try
			{
				requestStopwatch.Start();

				var publishStopwatch = Stopwatch.StartNew();
				await PublishAsync(topic, jsonPayloadStream, qos).ConfigureAwait(false);
				publishStopwatch.Stop();

				// Starts only after publishing completes, so it measures the wait for the response
				// alone.
				responseStopwatch.Start();

				if (Log.IsDebugEnabled)
				{
					Log.Debug($"Published message to topic {topic}, request ID {payload.Id}, method {payload.Method}, " +
						$"real time taken to publish: {publishStopwatch.TotalMilliseconds().Round(3)}ms");
				}
				else
				{
					Log.Info($"Published message to topic {topic}, request ID {payload.Id}, method {payload.Method}");
				}

				if (isAlertRegistrationRequest)
				{
					return null;
				}

				// If the token is already cancelled, Register runs the callback at once. If the
				// response has already completed the promise, TrySetCanceled fails and only a
				// warning is logged.
				await using var timeoutRegistration = cancellationToken.Register(() =>
				{
					if (!promise.TrySetCanceled())
					{
						Log.Warn("Promise cancellation logic was run for message published to topic " +
							$"{topic}, request ID {payload.Id}, but the promise completed before the cancellation logic could be started");
					}
				});

				// A cancelled promise makes this await throw TaskCanceledException, which
				// PublishAndWaitAsync catches as OperationCanceledException.
				return await promise.Task.ConfigureAwait(false);
			}
			finally
			{
				// Runs after a response, a timeout or a publish failure. After a response,
				// HandleMessageAsync has already taken the entry out, so this removal does
				// nothing.
				if (!isAlertRegistrationRequest)
				{
					WaitingCalls.TryRemove(payload.Id, out _);
				}
			}
		}
		finally
		{
			// Disposed whether or not publishing succeeded.
			if (jsonPayloadStream != null)
			{
				await jsonPayloadStream.DisposeAsync();
			}
		}
	}

	private async Task PublishAsync(string topic, Stream messageStream, int qos, bool retain = false)
	{
		await MqttConnection.PublishAsync(topic, messageStream, qos, retain).ConfigureAwait(false);
	}

	public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager sender)
	{
		try
		{
			if (data.IsRetainedMessage)
			{
				return false; // Don't handle retained messages.
			}

			string jsonPayload = null;
			// The raw text is decoded only for debug logging. Otherwise it stays null.
			if (Log.IsDebugEnabled)
			{
				jsonPayload = Encoding.UTF8.GetString(data.Message);
			}

			// Malformed JSON throws and ends up in the catch below, returning false. A literal
			// null payload lands in the check that follows.
			var payload = JsonSerializer.Deserialize<JsonRpcResponse>(data.Message, NormalActionJsonSerializerOptions);
			if (payload == null)
			{
				Log.Error($"Payload received on topic {data.Topic} is not a valid JSON-RPC response.");
				return false;
			}

			Log.Debug($"on topic {data.Topic} received message: {jsonPayload}");

			// Taking the entry out is what claims it. A second response with the same ID, or one
			// for an alert registration, finds nothing and returns false.
			if (!WaitingCalls.TryRemove(payload.Id, out var waitingCallData))
			{
				Log.Info($"Message received on topic {data.Topic} for request ID {payload.Id} is not being waited for");
				return false;
			}

			var (promise, requestStopwatch, responseStopwatch) = waitingCallData;
			responseStopwatch.Stop();
			requestStopwatch.Stop();

			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Received message on topic {data.Topic} for request ID {payload.Id}, " +
					$"real time taken to receive: {responseStopwatch.TotalMilliseconds().Round(3)}ms, " +
					$"total real time taken to publish and receive: {requestStopwatch.TotalMilliseconds().Round(3)}ms");
			}
			else
			{
				Log.Info($"Received message on topic {data.Topic} for request ID {payload.Id}");
			}

			// If the timeout already cancelled the promise, this does nothing and the response is
			// dropped.
			promise.TrySetResult(payload);
			return true;
		}
		catch (Exception ex)
		{
			Log.Error($"message received on topic {data.Topic} failed to process", ex);
			return false;
		}
	}

	public void Init()
	{
	}

	public void Start()
	{
	}

	public void Close()
	{
		// Waiting callers are not completed here. They finish only through their cancellation
		// token.
		WaitingCalls.Clear();
	}

	/// <summary>
	/// Only ConnectionType.Mqtt is stored, and the cast throws if the object is not an
	/// MqttConnection. The default TransactionEngine type is only logged as an error.
	/// </summary>
	public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
	{
		switch (type)
		{
			case ConnectionType.Mqtt:
				MqttConnection = (MqttConnection)connection;
				break;
			default: Log.Error($"Unable to add unrecognized connection type: {type}"); break;
		}
	}

	/// <summary>
	/// Returns null for any type other than Mqtt, and also when no connection has been attached.
	/// </summary>
	public IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
	{
		switch (type)
		{
			case ConnectionType.Mqtt:
				return MqttConnection;
			default: Log.Error($"Unable to get unrecognized connection type: {type}"); break;
		}

		return null;
	}

	public void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
	{
		switch (type)
		{
			case ConnectionType.Mqtt:
				MqttConnection = null;
				break;
			default: Log.Error($"Unable to remove unrecognized connection type: {type}"); break;
		}
	}
}

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

using MqttQualityOfServiceLevel = MQTTnet.Protocol.MqttQualityOfServiceLevel;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    /// <summary>
    /// Handles reception of MQTT JSON-RPC responses and publishing of MQTT requests.
    /// </summary>
    public class JsonRpcHandler : IMessageHandler<MqttResponseData>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Pending requests keyed by JSON-RPC ID. An entry lives from just before publish until the
        /// response arrives or the waiting call ends, so an ID can be in flight only once at a
        /// time.
        /// </summary>
        private ConcurrentDictionary<uint, (TaskCompletionSource<JsonRpcResponse?> Promise, Stopwatch Stopwatch, Stopwatch ReceiveStopwatch)> WaitingCalls { get; } = new();

        /// <summary>
        /// JSON serializer options, applies specially for normal actions (non file-download).
        /// </summary>
        private static readonly JsonSerializerOptions NormalActionJsonSerializerOptions = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString
        };

        /// <summary>
        /// JSON serializer options, applies specially for file-download action.
        /// </summary>
        private static readonly JsonSerializerOptions FileDownloadActionJsonSerializerOptions = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        private MqttConnection? MqttConnection { get; set; }

        /// <summary>
        /// Attempts to send a JSON-RPC request and wait for its response.
        /// </summary>
        /// <param name="topic">Topic to send the request to.</param>
        /// <param name="payload">JSON-RPC request to send.</param>
        /// <param name="timeout">Timeout for waiting for the response.</param>
        /// <param name="deviceIdForAlertRegistration">For device alert registration, it's the ID of the device being registered.
        /// For all other scenarios it should be <see langword="null"/>.</param>
        /// <param name="qos">MQTT quality of service used to transmit the packet.</param>
        /// <returns>The JSON-RPC response or <see langword="null"/> and an error if something went wrong.</returns>
        public Task<(JsonRpcResponse? response, MqttRpcErrorType error)> PublishAndWaitAsync(string topic, JsonRpcRequest payload, TimeSpan timeout, string? deviceIdForAlertRegistration = null, MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.ExactlyOnce)
        {
            return PublishAndWaitAsync(topic, payload, timeout, deviceIdForAlertRegistration, (byte)qos);
        }

        /// <summary>
        /// Attempts to send a JSON-RPC request and wait for its response.
        /// </summary>
        /// <param name="topic">Topic to send the request to.</param>
        /// <param name="payload">JSON-RPC request to send.</param>
        /// <param name="timeout">Timeout for waiting for the response.</param>
        /// <param name="deviceIdForAlertRegistration">For device alert registration, it's the ID of the device being registered.
        /// For all other scenarios it should be <see langword="null"/>.</param>
        /// <param name="qos">MQTT quality of service used to transmit the packet.</param>
        /// <returns>The JSON-RPC response or <see langword="null"/> and an error if something went wrong.</returns>
        public async Task<(JsonRpcResponse? response, MqttRpcErrorType error)> PublishAndWaitAsync(string topic, JsonRpcRequest payload, TimeSpan timeout, string? deviceIdForAlertRegistration, byte qos)
        {
            // A missing connection is treated as disconnected; a connected client is checked first
            // so a disconnected link fails fast
            // instead of waiting out the timeout.
            if (MqttConnection?.IsClientConnected(MqttConnectionType.ClientConnection) != true)
            {
                Log.Warn($"Unable to send request to {topic}: Client is not connected");
                return (null, MqttRpcErrorType.MqttDisconnected);
            }

            using CancellationTokenSource timeoutToken = new(timeout);
            try
            {
                // The timeout token covers serialization, publish and the wait for the reply
                // together, not just the wait.
                JsonRpcResponse? response = await ExecuteAsync(topic, payload, qos, timeoutToken.Token, deviceIdForAlertRegistration);
                // A null response without cancellation is reported as BusyDevice, which also
                // covers alert registrations, since they always return null.
                return response != null ? (response, MqttRpcErrorType.None) : (null, MqttRpcErrorType.BusyDevice);
            }
            catch (OperationCanceledException)
            {
                // Cancellation here can only come from the local timeout token, so it is counted
                // as a transport timeout.
                StatisticsService.Instance.SignalTransportTimeout();
                Log.Warn($"Publish request to topic {topic}{(!string.IsNullOrWhiteSpace(deviceIdForAlertRegistration) ? " for alert registration" : string.Empty)}, request ID {payload.Id} timed out");
                return (null, MqttRpcErrorType.Timeout);
            }
        }

        /// <summary>
        /// Executes a JSON-RPC request.
        /// </summary>
        /// <param name="topic">Topic to send the request to.</param>
        /// <param name="payload">JSON-RPC request to send.</param>
        /// <param name="qos">MQTT quality of service used to transmit the packet.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> to handle timeout/cancellation.</param>
        /// <param name="deviceIdForAlertRegistration">For device alert registration, it's the ID of the device being registered.
        /// For all other scenarios it should be <see langword="null"/>.</param>
        /// <returns>JSON-RPC response</returns>
        public async Task<JsonRpcResponse?> ExecuteAsync(string topic, JsonRpcRequest payload, byte qos, CancellationToken cancellationToken, string? deviceIdForAlertRegistration = null)
        {
            ArgumentNullException.ThrowIfNull(payload);
            
            if (string.IsNullOrWhiteSpace(topic))
            {
                throw new ArgumentNullException(nameof(topic), "RPC request topic is empty.");
            }
            
            // File-download requests serialize numbers as JSON numbers; every other method writes
            // numbers as strings.
            JsonSerializerOptions jsonSerializerOptions = payload.Method == "file-download"
                ? FileDownloadActionJsonSerializerOptions
                : NormalActionJsonSerializerOptions;

            await using Stream jsonPayloadStream = await JsonSerializerUtilities.SerializeObjectToJsonStreamAsync(payload, jsonSerializerOptions, cancellationToken).ConfigureAwait(false);

            if (Log.IsDebugEnabled)
            {
                // The stream is read for logging before publish, so this relies on the helper
                // leaving the stream readable from the start afterwards.
                string? message = jsonPayloadStream.WriteToString();
                Log.Debug($"Publishing msg {message} to topic {topic}");
            }

            // Continuations run asynchronously so that completing the promise from the receive
            // path never runs the caller's remaining code inline.
            var promise = new TaskCompletionSource<JsonRpcResponse?>(TaskCreationOptions.RunContinuationsAsynchronously);

            bool isAlertRegistrationRequest = !string.IsNullOrWhiteSpace(deviceIdForAlertRegistration);

            var sw = new Stopwatch();
            var receiveSw = new Stopwatch();

            // We'll have to add the "wait" phase to the collection before sending, as we may get
            // a response before we can actually get around to adding it
            if (!isAlertRegistrationRequest && !WaitingCalls.TryAdd(payload.Id, (promise, sw, receiveSw)))
            {
                // A duplicate ID means another call is still waiting on it; replacing that entry
                // would hand one reply to the wrong caller.
                throw new InvalidOperationException($"Request {payload.Id} is already in progress");
            }

            try
            {
                sw.Start();

                var publishSw = Stopwatch.StartNew();

                // Publish is not given the token, so a slow publish runs past the timeout and
                // cancellation is only observed once waiting begins.
                await PublishAsync(topic, jsonPayloadStream, qos).ConfigureAwait(false);

                publishSw.Stop();

                // Starts after publish so the receive time excludes publish time; total time is
                // measured separately by sw.
                receiveSw.Start();

                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Published message to topic {topic}, request ID {payload.Id}, method {payload.Method}, real time taken to publish: {publishSw.TotalMilliseconds().Round(3)}ms");
                }
                else
                {
                    Log.Info($"Published message to topic {topic}, request ID {payload.Id}, method {payload.Method}");
                }

                // Alert registrations were never added to WaitingCalls, so any reply to them is
                // ignored by HandleMessageAsync.
                if (isAlertRegistrationRequest)
                {
                    //Device Alerts are not returning anything, and are not keeping track of the response.
                    return null;
                }

                // If the token is already cancelled, Register runs the callback at once, so a
                // request that timed out during publish still ends with a cancellation.
                await using CancellationTokenRegistration _ = cancellationToken.Register(() =>
                {
                    // Fails when the response won the race; in that case the caller still gets the
                    // response.
                    if (!promise.TrySetCanceled())
                    {
                        Log.Warn($"Promise cancellation logic was run for message published to topic {topic}, request ID {payload.Id}, but the promise completed before the cancellation logic could be started");
                    }
                });

                // Wait for the response
                return await promise.Task.ConfigureAwait(false);
            }
            finally
            {
                // We're done waiting for the response
                if (!isAlertRegistrationRequest)
                {
                    // Runs on success, timeout and publish failure alike, so an ID is always free
                    // for reuse after the call returns.
                    WaitingCalls.TryRemove(payload.Id, out _);
                }
            }
        }

        /// <summary>
        /// Asynchronous wrapper to Publish the message into the MQTT supported topic.
        /// </summary>
        /// <param name="topic">Topic to publish the request to.</param>
        /// <param name="messageStream">Output message to be published.</param>
        /// <param name="qos">MQTT quality of service used to transmit the packet.</param>
        /// <param name="retain">If the message is required to be retained in the broker.</param>
        /// <returns></returns>
        private async Task PublishAsync(string topic, Stream messageStream, int qos, bool retain = false)
        {
            await MqttConnection.PublishAsync(topic, messageStream, qos, retain).ConfigureAwait(false);
        }

        public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager sender)
        {
            // Ignore retained messages.
            if (data.IsRetainedMessage)
            {
                return false;
            }

            string? log = null;
            if (Log.IsDebugEnabled)
            {
                // Decoded only when debug is on, because the text is used only by the debug log
                // further down.
                log = Encoding.UTF8.GetString(data.Message!);
            }

            try
            {
                var response = JsonSerializer.Deserialize<JsonRpcResponse>(data.Message!, NormalActionJsonSerializerOptions);
                if (response == null)
                {
                    Log.Error($"Payload received on topic {data.Topic} is not a valid JSON-RPC response.");
                    return false;
                }

                Log.Debug($"on topic {data.Topic} received message: {log}");

                // Removing, not just reading, makes sure a duplicate reply with the same ID cannot
                // complete the promise twice.
                if (!WaitingCalls.TryRemove(response.Id, out (TaskCompletionSource<JsonRpcResponse?> promise, Stopwatch sw, Stopwatch receiveSw) waiting))
                {
                    Log.Info($"Message received on topic {data.Topic} for request ID {response.Id} is not being waited for");
                    return false;
                }

                TaskCompletionSource<JsonRpcResponse?> promise = waiting.promise;
                Stopwatch fullSw = waiting.sw;
                Stopwatch receiveSw = waiting.receiveSw;

                receiveSw.Stop();

                fullSw.Stop();

                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Received message on topic {data.Topic} for request ID {response.Id}, real time taken to receive: {receiveSw.TotalMilliseconds().Round(3)}ms, total real time taken to publish and receive: {fullSw.TotalMilliseconds().Round(3)}ms");
                }
                else
                {
                    Log.Info($"Received message on topic {data.Topic} for request ID {response.Id}");
                }

                // Completion is handed to a pool task and not awaited, so this method returns
                // without waiting for the caller to resume.
                Task<bool>.Factory.StartNew(() => promise.TrySetResult(response));

                // True tells the listener the message was consumed; false marks it as ignored,
                // unmatched or malformed.
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"message received on topic {data.Topic} failed to process", e);
                return false;
            }
        }

        public void Init()
        {
            // no-op
        }

        public void Start()
        {
            // no-op
        }

        /// <summary>
        /// Callers still waiting keep their promise and end through their own timeout as Timeout
        /// errors; late replies are then dropped as not awaited.
        /// </summary>
        public void Close()
        {
            // Stop waiting for all deliveries, something went wrong.
            //
            // Note: We don't care about the completion source, since the transport is terminating. The
            // waiting attempts will terminate on their own when they run out of their original timeout.
            WaitingCalls.Clear();
        }

        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.Default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    // The cast throws if an Mqtt connection is not an MqttConnection instance.
                    MqttConnection = (MqttConnection)connection;
                    break;
                default:
                    Log.Error($"Unable to add unrecognized connection type: {type}");
                    break;
            }
        }

        public IConnection? GetConnection(ConnectionType type = ConnectionType.Default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    return MqttConnection;

                default:
                    Log.Error($"Unable to get unrecognized connection type: {type}");
                    return null;
            }
        }

        public void RemoveConnection(ConnectionType type = ConnectionType.Default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    // After removal, PublishAndWaitAsync returns MqttDisconnected.
                    MqttConnection = null;
                    break;
                default:
                    Log.Error($"Unable to remove unrecognized connection type: {type}");
                    break;
            }
        }
    }
}

/*
 * Buffers log entries in a bounded in-memory channel and forwards them in batches to a syslog
 * server from a single background consumer task. The constructor connects through the factory when
 * syslog is enabled, then starts the queue. EnqueueLogsAsync writes entries into the channel. The
 * consumer drains up to 2550 entries at a time, fills the config service's message template for
 * each one, and sends the batch with the shared sender and serializer. TryInitializeClient
 * replaces that shared pair, DisposeClient clears it, and the consumer reconnects whenever the
 * sender is null. TestConnectionAsync builds its own sender from the config it is given and leaves
 * the shared pair unchanged.
 */
using System.Text;
using System.Threading.Channels;
using Serilog;
using Serilog.Events;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Utilities.Telemetry;
using Dratavo.Connect.Telemetry;
using SyslogNet.Client;
using SyslogNet.Client.Serialization;
using SyslogNet.Client.Transport;
using System.Diagnostics;
using System.Reflection;

namespace Dratavo.Connect.LoggingService.Syslog
{
    /// <summary>
    ///     Syslog client to send logs to Syslog server using syslog messages.
    /// </summary>
    public class SyslogClientService : ISyslogClientService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);
        private const string DefaultAppName = "DRATAVOConnect";
        /// <summary>
        /// Upper bound on messages per SendAsync call: the entry that was awaited plus up to 2549
        /// more that are already queued.
        /// </summary>
        private const int MaxSendBatchSize = 2550;
        /// <summary>
        /// Channel capacity; once it is reached, each new write evicts the oldest queued entry and
        /// passes it to the drop handler.
        /// </summary>
        private const int MaxQueueSize = 100_000;
        /// <summary>
        /// Delay between the first drop in a window and the warning that reports how many entries
        /// were dropped in that window.
        /// </summary>
        private const int DroppedMessagesLogIntervalMS = 5000;
        private readonly ISyslogConfigService syslogConfigService;
        /// <summary>
        /// Set together with syslogSerializer by TryInitializeClient and cleared together by
        /// DisposeClient; the consumer treats null as "not connected" and reconnects before
        /// sending.
        /// </summary>
        private ISyslogMessageSender? syslogMessageSender;
        private ISyslogMessageSerializer? syslogSerializer;
        private readonly ISyslogClientFactory factory;

        private Channel<SerializableLogEntry> _channel;
        private CancellationTokenSource _cancellationTokenSource;
        private LogServerTelemetryHub teleHub;

        /// <summary>
        /// Drops since the last report; changed only with Interlocked, because the drop handler
        /// runs on writer threads and the timer callback runs on a pool thread.
        /// </summary>
        private int _droppedCount;
        private Timer _logTimer;

        public SyslogClientService(ISyslogConfigService syslogConfigService, ISyslogClientFactory clientFactory,
            ITelemetryService telemetryService)
        {
            this.syslogConfigService = syslogConfigService;
            factory = clientFactory;
            teleHub = telemetryService.GetTelemetryHub<LogServerTelemetryHub>("LogServer");
            // A failed connection here is not fatal, since the consumer retries the connection
            // before sending each batch.
            if (this.syslogConfigService.IsSyslogEnabled)
            {
                TryInitializeClient();
            }

            // The queue starts whether or not syslog is enabled; only EnqueueLogsAsync checks the
            // setting.
            StartQueue();
        }

        /// <summary>
        ///     Attempts to initialize the syslog client for sending logs.
        /// </summary>
        /// <returns>True if the connection with syslog was successful, false otherwise.</returns>
        public bool TryInitializeClient()
        {
            //Dispose previous client if exist and re-connect for new config
            DisposeClient();

            // Uses the config cached in the config service at call time, so a reconnect picks up
            // whatever settings are cached then.
            var (connected, sender, serializer) = factory.CreateSyslogConnection(syslogConfigService.GetSyslogConfig());

            // Assigned even when the status is not Connected; the factory then returns a null
            // sender, so the consumer keeps retrying.
            syslogSerializer = serializer;
            syslogMessageSender = sender;

            // ConfigError, TlsHandshakeError and Disconnected all yield false.
            return connected == SyslogConnectionStatus.Connected;
        }


        private void StartQueue()
        {
            // SingleReader matches the one consumer task below. DropOldest means a writer never
            // waits for space; the oldest queued entry is evicted instead.
            var channelOptions = new BoundedChannelOptions(MaxQueueSize)
            {
                SingleReader = true, // Optimized for one consumer
                FullMode = BoundedChannelFullMode.DropOldest
            };

            // The channel calls this with each evicted entry. A count of 1 marks the first drop
            // since the last report, so the timer is armed once per window. For example, a burst
            // of 300 drops gives one warning about 5000 ms after the first drop.
            Action<SerializableLogEntry> dropHandler = (message) =>
            {
                var current = Interlocked.Increment(ref _droppedCount);
                teleHub.IncrementDroppedSyslogMessages();

                // After the timer callback resets the count to 0, the next drop arms the timer
                // again.
                if (current == 1)
                {
                    _logTimer.Change(DroppedMessagesLogIntervalMS, Timeout.Infinite);
                }
            };

            // Create the bounded channel with the above options
            // and the drop behavior.
            _logTimer = new Timer(_ =>
            {
                // Safely capture count and reset
                int lostCount = Interlocked.Exchange(ref _droppedCount, 0);

                // Exchange reads the count and resets it in one atomic step, so drops that happen
                // after it count toward the next window.
                Log.Warning("Dropped {CurrVal} SysLogs in the past {Interval} ms", lostCount, DroppedMessagesLogIntervalMS);
            }, null, Timeout.Infinite, Timeout.Infinite);
            // Created after the timer, so the drop handler always finds _logTimer set.
            _channel = Channel.CreateBounded<SerializableLogEntry>(channelOptions, dropHandler);

            // The token goes to both Task.Run and ReadAllAsync.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Fire-and-forget; the consumer's exceptions are handled inside the loop, not by
            // awaiting this task.
            _ = Task.Run(async () =>
            {
                Log.Information("Channel consumer started.");
                // ReadAllAsync waits for the next entry, and the loop ends once the writer is
                // completed (Finish) and the channel is empty.
                await foreach (var logEntry in _channel.Reader.ReadAllAsync(cancellationToken))
                {
                    try
                    {
                        // Times both message formatting and sending, for the log line after the
                        // send.
                        var sw = Stopwatch.StartNew();
                        var syslogMessagesBatch = new List<SyslogMessage>();
                        syslogMessagesBatch.Add(BuildSyslogMessage(logEntry));
                        // TryRead takes only entries that are already queued and never waits. For
                        // example, 4000 queued entries go out as a batch of 2550 and then a batch
                        // of 1450.
                        while (syslogMessagesBatch.Count < MaxSendBatchSize)
                        {
                            if (!_channel.Reader.TryRead(out var nextLogEntry))
                                break;
                            syslogMessagesBatch.Add(BuildSyslogMessage(nextLogEntry));
                        }

                        // Attempt to connect to the Syslog server if not connected
                        if (syslogMessageSender == null && !TryInitializeClient())
                        {
                            Log.Warning("Cannot connect to syslog server");
                            continue;
                        }


                        Log.Debug("Sending {Num} syslog messages to server. Channel size {Ch}", syslogMessagesBatch.Count,
                            _channel.Reader.Count);
                        // The check above guarantees a non-null sender, and the serializer was set
                        // alongside it.
                        await syslogMessageSender!.SendAsync(syslogMessagesBatch, syslogSerializer!);
                        sw.Stop();
                        Log.Information("Sent {Num} syslog messages to server in {Time}ms", syslogMessagesBatch.Count,
                            sw.ElapsedMilliseconds);
                    }
                    catch (OperationCanceledException)
                    {
                        // Leaves the loop so the consumer stops instead of reading more entries.
                        Log.Warning("Consumer: Cancellation requested. Stopping.");
                        break;
                    }
                    catch (ChannelClosedException)
                    {
                        Log.Warning("Consumer: Channel closed. Stopping.");
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other failure, such as a send error, clears the client so the next
                        // batch reconnects; the current batch is not retried.
                        Log.Error("Consumer: An unexpected error occurred: " + e.Message);
                        DisposeClient();
                    }
                }

                Log.Information("Consumer finished.");
            }, cancellationToken);
        }

        /// <summary>
        ///     Enqueues all log entries to be processed by the Syslog server.
        /// </summary>
        /// <param name="logEntries">the log entries to be sent to the Syslog server</param>
        public async Task EnqueueLogsAsync(List<SerializableLogEntry> logEntries)
        {
            // While syslog is disabled, entries are discarded rather than queued.
            if (!syslogConfigService.IsSyslogEnabled)
            {
                return;
            }

            Log.Debug("Enqueued {LogEntriesCount} log entries for Syslog server", logEntries.Count);
            foreach (var logEntry in logEntries)
            {
                // Because of DropOldest, this write completes without waiting for room. After
                // Finish, it throws ChannelClosedException to the caller.
                await _channel.Writer.WriteAsync(logEntry);
            }
        }

        /// <summary>
        /// Mark the channel as complete (that no other items are allowed to be written to it). This does not
        /// prevent consumers from processing all the existing items in the channel.
        /// </summary>
        public void Finish()
        {
            // Lets ReadAllAsync end once the remaining entries are consumed.
            _channel.Writer.Complete();
        }

        /// <summary>
        ///     Close the existing connection (if any) with the server.
        /// </summary>
        public void DisposeClient()
        {
            // Both references are cleared even when no sender existed, so a later
            // TryInitializeClient starts from a clean state.
            syslogMessageSender?.Dispose();
            syslogSerializer = null;
            syslogMessageSender = null;
        }

        /// <summary>
        ///     Test the connection to the syslog server.
        /// </summary>
        /// <param name="config">SyslogConfig used</param>
        /// <returns>SyslogConnectionStatus for the connection</returns>
        public async Task<SyslogConnectionStatus> TestConnectionAsync(SyslogConfig config)
        {
            // Uses the config passed in instead of the cached one, and a local sender, so the
            // shared connection is unaffected.
            var (connected, sender, serializer) = factory.CreateSyslogConnection(config);
            if (connected != SyslogConnectionStatus.Connected)
            {
                Log.Information("Syslog test connection error: {SyslogConnectionStatus}", connected);
                return connected;
            }

            // Sent at Notice severity with "Test Message" as the MSGID; the body names the target
            // address, port and protocol.
            var testSyslogMessage = new SyslogMessage(DateTimeOffset.Now, Facility.UserLevelMessages, Severity.Notice,
                Environment.MachineName, DefaultAppName, Environment.ProcessId.ToString(), "Test Message",
                $"Test Message from DRATAVO Connect ({Environment.MachineName}) to {config.ServerAddress}:{config.ServerPort} ({config.SyslogProtocol})");
            try
            {
                // The factory pairs Connected with a created sender, so sender is non-null here.
                await sender!.SendAsync(new List<SyslogMessage>() {testSyslogMessage}, serializer!).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warning("Syslog test message failed to send: {EMessage}", ex.Message);
                // Every send failure, whatever its cause, is reported as Disconnected.
                return SyslogConnectionStatus.Disconnected;
            }

            return SyslogConnectionStatus.Connected;
        }

        private SyslogMessage BuildSyslogMessage(SerializableLogEntry logEntry)
        {
            var sb = new StringBuilder();
            // The config is fetched for each entry, so a reloaded template applies to entries
            // built after the reload.
            ReplaceMessageTemplate(sb, syslogConfigService.GetSyslogConfig(), logEntry);

            var appName = GetAppName(logEntry);
            // HOSTNAME and PROCID come from the current machine and process, not from the entry;
            // no structured data is attached.
            var syslogMessage = new SyslogMessage(
                logEntry.TimeStamp,
                Facility.UserLevelMessages,
                ConvertLevelToSeverity(logEntry.Level),
                Environment.MachineName,
                appName,
                Environment.ProcessId.ToString(),
                logEntry.MessageId, //msgId is a string; event IDs in LogEntry are also strings
                sb.ToString(),
                Array.Empty<StructuredDataElement>()
            );

            sb.Clear();
            return syslogMessage;
        }

        /// <summary>
        ///     Return the syslog identity to be used an AppName
        /// </summary>
        private static string GetAppName(ILogEntry log)
        {
            // Determine Application Name
            if (!string.IsNullOrWhiteSpace(log.Identity))
            {
                // Identity becomes the APP-NAME when it is not blank; otherwise DefaultAppName is
                // used.
                return log.Identity;
            }

            return DefaultAppName;
        }

        /// <summary>
        /// The match is case-sensitive, so values such as "info" or "TRACE" fall back to Warning;
        /// FATAL maps to Emergency.
        /// </summary>
        private static Severity ConvertLevelToSeverity(string level) =>
            level switch
            {
                "DEBUG" => Severity.Debug,
                "INFO" => Severity.Informational,
                "WARN" => Severity.Warning,
                "ERROR" => Severity.Error,
                "FATAL" => Severity.Emergency,
                _ => Severity.Warning
            };

        #region Message

        /// <summary>
        ///     Calculate a message buffer size taking into account the max size of each placeholder.
        /// </summary>
        private int CalculateMessageSize(ILogEntry logEntry)
        {
            // Starts from the template length without its placeholder text, then adds occurrences
            // times resolved length. For example, "%Message% on %DeviceId%" has length 23 and
            // minimum size 4; a message of "disk full" with a null DeviceId ("-") gives 4 + 9 + 1
            // = 14.
            var size = syslogConfigService.MessageTemplateMinSize;
            foreach (var messagePlaceholder in syslogConfigService.MessagePlaceholders)
            {
                if (messagePlaceholder.Value >= 1)
                {
                    var numChars = syslogConfigService.MessagePlaceholderResolvers[messagePlaceholder.Key](logEntry).Length;
                    size += messagePlaceholder.Value * numChars;
                }
            }

            return size;
        }

        /// <summary>
        ///     Replace the message template, for each placeholder is called the handler method to replace the placeholder with the
        ///     actual value.
        /// </summary>
        private void ReplaceMessageTemplate(StringBuilder sb, SyslogConfig config, ILogEntry logEntry)
        {
            var size = CalculateMessageSize(logEntry);
            // Reserves the estimated final length before the template is appended and its
            // placeholders are replaced.
            sb.EnsureCapacity(size);
            sb.Append(config.MessageTemplate);
            foreach (var messagePlaceholder in syslogConfigService.MessagePlaceholders)
            {
                if (messagePlaceholder.Value > 0)
                {
                    // StringBuilder.Replace replaces every occurrence, so a single call covers
                    // placeholders that appear more than once; the counts only decide whether to
                    // call it.
                    sb.Replace(messagePlaceholder.Key, syslogConfigService.MessagePlaceholderResolvers[messagePlaceholder.Key](logEntry));
                }
            }
        }

        #endregion
    }
}

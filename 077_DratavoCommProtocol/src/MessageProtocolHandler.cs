using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Protocol handler of Comm message connections: gives every connection a
    /// <see cref="CommContext"/>, cuts the received bytes into messages, answers pulses, completes
    /// waiting requests and queues the other messages for processing. A queued message goes to the
    /// handler registered for its type in <see cref="MessageProcessorFactory.GlobalInstance"/>, or
    /// else to its own <see cref="Message.ProcessAsync"/>.
    /// </summary>
    public class MessageProtocolHandler : IProtocolHandler, IDisposable
    {
        private const int PulseCheckMilliseconds = 1000;

        private readonly ConcurrentDictionary<CommContext, bool> contexts = new ConcurrentDictionary<CommContext, bool>();
        private Timer pulseTimer;
        private int debugLevel;

        static MessageProtocolHandler()
        {
            // messages of the protocol itself, answered by this handler
            MessageFactory.Register<CommInfoMsg>();
            MessageFactory.Register<CommPulseMsg>();
        }

        public MessageProtocolHandler()
        {
            Queue = new MessageQueue(ProcessMessageAsync);
        }

        /// <summary>
        /// Log the full content of messages instead of their marked fields.
        /// </summary>
        public static bool LogMessageDetails { get; set; }

        /// <summary>
        /// Version this side writes until a connection has agreed on one.
        /// </summary>
        public static CommVersion SupportedVersion { get; set; } = CommVersion.Comm2;

        /// <summary>
        /// Switch a connection to Comm2 when the peer announces Comm2 support.
        /// </summary>
        public static bool AutoUpgrade { get; set; } = true;

        public string Name { get; set; }

        public MessageQueue Queue { get; }

        /// <summary>
        /// Seconds of silence after which a pulse is sent; zero or less sends none.
        /// </summary>
        public int PulseInterval { get; set; } = 60;

        /// <summary>
        /// Seconds of silence after which a connection whose peer pulses is closed; zero or less
        /// keeps it.
        /// </summary>
        public int PulseTimeout { get; set; }

        /// <summary>
        /// Largest message accepted, in bytes; a longer one closes the connection.
        /// </summary>
        public int MaxMessageLength { get; set; } = CommEnvironment.MaxInputDataLength;

        public IDebugHandler DebugHandler { get; set; }

        /// <summary>
        /// Above 1, every received message is logged as information.
        /// </summary>
        public int DebugLevel
        {
            get => DebugHandler?.DebugLevel ?? debugLevel;
            set
            {
                debugLevel = value;
                if (DebugHandler != null)
                {
                    DebugHandler.DebugLevel = value;
                }
            }
        }

        public event EventHandler<IConnection> OnConnectionClosed;

        public void Start()
        {
            Queue.Start();
            pulseTimer ??= new Timer(_ => CheckPulses(), null, PulseCheckMilliseconds, PulseCheckMilliseconds);
            Log.Event($"MessageProtocolHandler {Name}: started");
        }

        public void Stop()
        {
            Interlocked.Exchange(ref pulseTimer, null)?.Dispose();
            Queue.Stop();
            Log.Event($"MessageProtocolHandler {Name}: stopped");
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        public void OnConnected(IConnection connection)
        {
            var context = new CommContext(connection, this);
            contexts[context] = true;
            Queue.Metrics.AddConnections(1);
        }

        public void OnClosed(IConnection connection)
        {
            if (connection.UserContext is CommContext context)
            {
                contexts.TryRemove(context, out _);
                context.Close();
                Queue.Metrics.AddConnections(-1);
            }
            OnConnectionClosed?.Invoke(this, connection);
        }

        /// <summary>
        /// Takes one message from the stream. Returns true without moving the position while the
        /// message is incomplete, and false for data that is no Comm message.
        /// </summary>
        public bool Process(IConnection connection, Stream stream)
        {
            if (!(connection.UserContext is CommContext context))
            {
                return false;
            }
            if (context.RemoteControlContext != null)
            {
                return context.RemoteControlContext.Process(connection, stream);
            }

            if (stream.Length - stream.Position < MessageHeader.MinimalLength)
            {
                return true;
            }
            if (!MessageHeader.GetMessageInfo(stream, out int length, out CommVersion version, out int type))
            {
                return false;
            }
            if (length > MaxMessageLength)
            {
                throw new InvalidDataException($"Message length {length} exceeds the limit of {MaxMessageLength} bytes");
            }
            if (stream.Length - stream.Position < length)
            {
                return true;
            }

            Message message;
            try
            {
                message = MessageFactory.Create(type);
            }
            catch (ArgumentException)
            {
                Log.Error($"{connection}: message of unknown type {type} dropped");
                stream.Position += length;
                return true;
            }

            message.Deserialize(stream, context.SigningConfiguration);
            message.Connection = context;
            message.IsReceived = true;
            context.LastActiveTime = DateTime.UtcNow;
            context.PendingPulses = 0;
            AgreeVersion(context, message, version);

            Queue.Metrics.OnMessageReceived(message);
            DebugHandler?.SendDebugMessage(message, CommDebugMsg.DebugFlags.Inbound, connection);
            if (Log.LogLevel == 0 || DebugLevel > 1)
            {
                string text = LogMessageDetails ? message.ToDebugLogJsonString() : message.ToString();
                if (DebugLevel > 1)
                {
                    Log.Info($"{connection}: Received message: {text}");
                }
                else
                {
                    Log.Debug($"{connection}: Received message: {text}");
                }
            }

            Dispatch(context, message);
            return true;
        }

        private static void AgreeVersion(CommContext context, Message message, CommVersion version)
        {
            if (context.CommVersion == CommVersion.Undefined)
            {
                context.CommVersion = version;
            }
            // a Comm1 peer announces Comm2 support with the SupportComm2 flag
            if (context.CommVersion == CommVersion.Comm1 && AutoUpgrade && SupportedVersion == CommVersion.Comm2
                && (version == CommVersion.Comm2 || message.SupportComm2))
            {
                context.CommVersion = CommVersion.Comm2;
                context.AutoUpgrade = false;
            }
        }

        private void Dispatch(CommContext context, Message message)
        {
            switch (message)
            {
                case CommPulseMsg pulse:
                    if (pulse.IsResponse)
                    {
                        context.PulseLatency = (int)(Environment.TickCount64 - context.PulseSentTime.TotalMilliseconds);
                    }
                    else
                    {
                        var reply = new CommPulseMsg { SequentialId = pulse.SequentialId, Priority = MessageHeader.MessagePriority.High };
                        context.SendReply(reply);
                    }
                    return;

                case CommInfoMsg info:
                    if (info.InfoType == CommInfoMsg.CommInfoType.EnablePeerPulse)
                    {
                        context.PulseEnabled = context.PeerPulseEnabled = info.EnablePulse;
                    }
                    else if (info.InfoType == CommInfoMsg.CommInfoType.SetName)
                    {
                        context.DataLink.Name = info.Name;
                    }
                    return;

                case CommDebugMsg debug:
                    DebugHandler?.ProcessDebugMessage(debug);
                    return;
            }

            if (context.IsWaiting(message))
            {
                return;
            }
            Queue.Enqueue(message);
        }

        private static Task ProcessMessageAsync(Message message)
        {
            return MessageProcessorFactory.GlobalInstance.ProcessMessage(message) ? Task.CompletedTask : message.ProcessAsync();
        }

        /// <summary>
        /// Sends a pulse on connections silent for <see cref="PulseInterval"/> and closes those
        /// whose pulsing peer left a pulse unanswered for <see cref="PulseTimeout"/>.
        /// </summary>
        private void CheckPulses()
        {
            var now = DateTime.UtcNow;
            var tick = TimeSpan.FromMilliseconds(Environment.TickCount64);
            foreach (var context in contexts.Keys)
            {
                var silence = (now - context.LastActiveTime).TotalSeconds;
                var sincePulse = (tick - context.PulseSentTime).TotalSeconds;
                try
                {
                    if (PulseTimeout > 0 && context.PeerPulseEnabled && context.PendingPulses > 0 && sincePulse >= PulseTimeout)
                    {
                        Log.Error($"{context}: no answer to pulse for {sincePulse:F0} s, closing");
                        context.Disconnect();
                    }
                    else if (PulseInterval > 0 && context.PulseEnabled && context.DataLink.IsConnected
                        && silence >= PulseInterval && (context.PendingPulses == 0 || sincePulse >= PulseInterval))
                    {
                        context.PulseSentTime = tick;
                        context.PendingPulses++;
                        context.AttemptedPulses++;
                        context.Send(new CommPulseMsg { Priority = MessageHeader.MessagePriority.High });
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{context}: pulse failed: {ex.Message}");
                }
            }
        }
    }
}

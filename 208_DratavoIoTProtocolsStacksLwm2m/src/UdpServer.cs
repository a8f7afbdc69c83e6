/*
 * Receives UDP datagrams and gives each remote endpoint a session number. It queues each datagram
 * with its session and feeds the queue to an ILWHandler on a separate task, and it also sends
 * replies by session number. Init must run first to bind the socket and create the queue. Start
 * then launches the receive loop and the consumer, and Close stops both. The two dictionaries map
 * endpoints to sessions and sessions back to endpoints.
 */
using System;
using log4net;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class UdpServer : IConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Bound of the inbound queue; once it holds 20000 datagrams, the oldest are discarded to
        /// make room.
        /// </summary>
        private const int MaxQueueSize = 20000;
        /// <summary>
        /// Close and a failed send remove entries here, but sessions keeps its mapping, so a
        /// returning endpoint gets its old number back.
        /// </summary>
        private readonly ConcurrentDictionary<int, IPEndPoint> connections = new ConcurrentDictionary<int, IPEndPoint>();
        private readonly ConcurrentDictionary<IPEndPoint, int> sessions = new ConcurrentDictionary<IPEndPoint, int>();
        /// <summary>
        /// Bumped with Interlocked.Increment, so the first endpoint gets session 1 and the next new
        /// one gets 2.
        /// </summary>
        private int nextSession;

        private int dropped;
        private ILWHandler ilwHandler;

        private BlockingCollection<Tuple<int, byte[]>> inQueue;
        private bool isRunning;

        private UdpClient server;
        private bool shouldStop;

        public void Close()
        {
            isRunning = false;
            shouldStop = true;
            server.Close();
            server = null;
            connections.Clear();
            inQueue.Dispose();
        }


        public void Init(ILWHandler ilwHandler, int port = 5683)
        {
            // Binds to all interfaces on the given port, 5683 unless another port is passed.
            server = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            this.ilwHandler = ilwHandler;
            inQueue = new BlockingCollection<Tuple<int, byte[]>>(MaxQueueSize);
        }

        public void RemoveConection(int session)
        {
            IPEndPoint item;
            connections.TryRemove(session, out item);
        }

        /// <summary>
        /// Send returns 0 at once, and the real byte count from the background task is discarded.
        /// An unknown session sends nothing. A send exception removes the session from this server
        /// and from the handler.
        /// </summary>
        public int Send(byte[] data, int len, int session)
        {
            Task.Run(() =>
            {
                var debug = Encoding.UTF8.GetString(data);
                Log.Debug($"sending: {debug}");

                var count = 0;
                try
                {
                    if (connections.TryGetValue(session, out var ip))
                    {
                        count = server.Send(data, len, ip);
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to send {len} bytes to {session} ; {e.Message}");
                    RemoveConection(session);
                    ilwHandler.RemoveConection(session);
                }

                return count;
            });
            return 0;
        }

        public void Start()
        {
            isRunning = true;
            shouldStop = false;
            Task.Run(() => { ProcessInQueue(); });

            Task.Run(() => { Execute(); });
        }

        private void Execute()
        {
            Log.Info("LWM2M is listening ...");
            IPEndPoint item = null;
            byte[] bytes = null;
            // The outer loop re-enters the receive loop after an exception, so a failed receive is
            // logged and listening resumes while isRunning holds and the socket exists.
            while (isRunning && server != null)
            {
            try
            {
                while (isRunning)
                {
                    item = new IPEndPoint(IPAddress.Any, 0);
                    bytes = server.Receive(ref item);
                    if (bytes.Length != 0)
                    {
                        // GetOrAdd reuses the number already given to this endpoint and allocates
                        // a new one only for an unseen endpoint.
                        int session = sessions.GetOrAdd(item, e => Interlocked.Increment(ref nextSession));

                        // Rewritten on every datagram, so a session dropped after a failed send
                        // becomes reachable again.
                        connections[session] = item;

                        var inp = new Tuple<int, byte[]>(session, bytes);
                        var debug = Encoding.UTF8.GetString(bytes);
                        Log.Debug($"received: {debug}");
                        // When the queue is full, TryTake removes the oldest item before the add
                        // is retried, and each discard is counted in dropped.
                        while (!inQueue.TryAdd(inp))
                        {
                            inQueue.TryTake(out var del);
                            dropped++;
                            Log.Debug($"Udp dropped  {dropped}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Fatal Error {item} {ex.Message}");
            }
            }
        }

        private void ProcessInQueue()
        {
            while (!shouldStop)
            {
                // Take blocks until a datagram arrives. Handler exceptions are logged, so one bad
                // message does not stop the consumer.
                if (inQueue.Take() is Tuple<int, byte[]> data)
                {
                    try
                    {
                        ilwHandler.ProcessMessage(data.Item1, data.Item2, data.Item2.Length);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Failed to process message from {data.Item1} ; {ex.Message}");
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class DTLSServer : IConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ConcurrentDictionary<int, IPEndPoint> connections = new ConcurrentDictionary<int, IPEndPoint>();
        private readonly ConcurrentDictionary<IPEndPoint, int> sessions = new ConcurrentDictionary<IPEndPoint, int>();
        private int nextSession;

        private const int MaxQueueSize = 20000;

        private ILWHandler ilwHandler;
        private BlockingCollection<Tuple<int, byte[]>> inQueue;

        private DTLS.Server server;

        private bool shouldStop;

        public static byte[] HexToBytes(string hex)
        {
            var raw = new byte[hex.Length / 2];
            var i = 0;
            for (var j = 0; j < hex.Length; j += 2)
            {
                var s = hex.Substring(j, 2);
                var num = Convert.ToByte(s, 16);
                raw[i] = num;
                i++;
            }
            return raw;
        }

        public void Close()
        {
            shouldStop = true;
            server.Stop();
            server = null;
            connections.Clear();
            inQueue.Dispose();
        }

        public void Init(ILWHandler ilwHandler, int port = 5683)
        {
            server = new DTLS.Server(new IPEndPoint(IPAddress.Any, port));
            this.ilwHandler = ilwHandler;
            inQueue = new BlockingCollection<Tuple<int, byte[]>>(MaxQueueSize);
        }

        public void RemoveConection(int session)
        {
            IPEndPoint conn;
            connections.TryRemove(session, out conn);
        }

        public int Send(byte[] data, int len, int session)
        {
            Task.Run(() =>
            {
                var text = Encoding.UTF8.GetString(data);
                Log.Debug("sending: " + text);

                try
                {
                    IPEndPoint endPoint = null;
                    if (connections.TryGetValue(session, out endPoint))
                    {
                        server.Send(endPoint, data);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Failed to send {0} bytes to {1} ; {2}", len, session, ex.Message));
                    RemoveConection(session);
                    ilwHandler.RemoveConection(session);
                }
                return len;
            });

            return 0;
        }

        public void Start()
        {
            shouldStop = false;
            Task.Run(() => { ProcessInQueue(); });
            server.DataReceived += DataReceived;
            server.PSKIdentities.AddIdentity(Encoding.UTF8.GetBytes("<psk-identity-1>"), HexToBytes("<psk-key-1-hex>"));
            server.PSKIdentities.AddIdentity(Encoding.UTF8.GetBytes("<psk-identity-2>"), HexToBytes("<psk-key-2-hex>"));
            server.Start();
            Log.Info("LWM2M is listening ...");
        }

        private void DataReceived(EndPoint endPoint, byte[] input)
        {
            if (input.Length == 0)
            {
                return;
            }

            try
            {
                var ep = endPoint as IPEndPoint;
                var session = sessions.GetOrAdd(ep, e => Interlocked.Increment(ref nextSession));
                connections[session] = ep;
                var data = new Tuple<int, byte[]>(session, input);

                var text = Encoding.UTF8.GetString(input);
                Log.Debug("received: " + text);

                while (!inQueue.TryAdd(data))
                {
                    Tuple<int, byte[]> item;
                    inQueue.TryTake(out item);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error {0} {1}", endPoint, ex.Message));
            }
        }

        private void ProcessInQueue()
        {
            while (!shouldStop)
            {
                Tuple<int, byte[]> input;
                if ((input = inQueue.Take()) != null)
                {
                    try
                    {
                        ilwHandler.ProcessMessage(input.Item1, input.Item2, input.Item2.Length);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("Error processing message from {0} ; {1}", input.Item1, ex.Message));
                    }
                }
            }
        }
    }
}

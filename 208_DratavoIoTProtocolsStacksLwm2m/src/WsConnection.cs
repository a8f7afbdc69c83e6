/*
 * Keeps a secure websocket link to an IoT server and acts as an ILWHandler in both directions.
 * Outgoing JSON handed to ProcessMessage(string) is sent asynchronously. Incoming text is buffered
 * in a bounded queue and passed to another handler on a worker task. A 20-second timer drives
 * reconnection: errors and unrequested closes start it, and each tick builds a fresh client. Calls
 * must follow the order of the constructor, Init, Start and then Close.
 */
using Dratavo.IoT.WebSocket.Client;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class WsConnection : ILWHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int MaxQueueSize = 10000;
        private const int Reconect = 20; //in second

        private readonly string certAuthCertPath;
        private readonly string certPath;
        private readonly BlockingCollection<string> inQueue;
        private readonly string protocolId;
        private readonly string serverAddr;
        private readonly int serverPort;
        private readonly string componentId;

        /// <summary>
        /// Counts errors since the last successful open and is reset by OnOpened.
        /// </summary>
        private int attempts;
        private int dropped;

        /// <summary>
        /// Volatile because the worker task and the websocket event handlers read it on other
        /// threads.
        /// </summary>
        private volatile bool shouldStop;
        private System.Timers.Timer timer;

        private ILWHandler handler;
        private Task inQueueWorker;
        private WssClient ws;

        public WsConnection(string addr, int port, string protocolId, string certPath, string certAuthCertPath, string componentId)
        {
            serverAddr = addr;
            serverPort = port;
            this.protocolId = protocolId;
            this.certPath = certPath;
            this.certAuthCertPath = certAuthCertPath;
            this.componentId = componentId;
            inQueue = new BlockingCollection<string>(MaxQueueSize);
        }

        public void Close()
        {
            shouldStop = true;
            inQueue.Dispose();
            ws.Close();
        }

        public void Init(ILWHandler handler)
        {
            this.handler = handler;
            inQueueWorker = new Task(ProcessInQueue);
            timer = new System.Timers.Timer();
            timer.Elapsed += OnTimedEvent;
            // A System.Timers.Timer repeats by default, so after an error it keeps reconnecting
            // every 20 s until OnOpened stops it.
            timer.Interval = 20000;
            WSOpenConnection();
        }

        public void ProcessMessage(int session, byte[] data, int len)
        {
            // The byte-level and session-based ILWHandler members throw here, so only the JSON
            // string path works on this class.
            throw new NotImplementedException();
        }

        public void ProcessMessage(string json)
        {
            Log.Info($"sending to IoT server {json}");
            // The send runs on a pool task, so this returns before the message leaves. ws is read
            // when the task runs, so after a reconnect the send may use the newer client.
            Task.Run(() => ws.Send(json, false));
        }

        public void RemoveConection(int session)
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            shouldStop = false;
            // The worker is created in Init, so Init must come first. A Task can be started only
            // once, so a second call to Start throws.
            inQueueWorker.Start();
        }


        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            WSOpenConnection();
        }

        private void ProcessInQueue()
        {
            while (!shouldStop)
            {
                string data;
                if ((data = inQueue.Take()) != null)
                {
                    Log.Info($"received from IoT server {data}");
                    try
                    {
                        // Handler failures are logged, and the loop goes on to the next message.
                        handler.ProcessMessage(data);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"failed to process message from IoT server {data}", ex);
                    }
                }
            }
        }

        private void WSOpenConnection()
        {
            // Each attempt reloads both certificates from their paths and builds a new WssClient
            // that replaces ws, with its handlers attached again.
            var cgLocalClientX509 = new X509Certificate2(certPath);
            var caCert = new X509Certificate2(certAuthCertPath);

            ws = new WssClient(cgLocalClientX509, caCert,
                serverAddr, serverPort, componentId, new[] { $"uuid={protocolId}" }, 10000);

            ws.OnOpened += delegate
            {
                //reset the attempts;
                attempts = 0;
                timer.Stop();
                Log.Info("Connection to server is open!");
            };

            ws.OnMessagedString += delegate (string message)
            {
                // At 10000 queued messages the oldest is removed before the add is retried, and
                // each discard is counted.
                while (!inQueue.TryAdd(message))
                {
                    inQueue.TryTake(out var del);
                    dropped++;
                    Log.Debug($"droped {dropped}");
                }
            };

            ws.OnMessagedBinary += delegate (byte[] bytes)
            {
                Log.Debug("Binary data: " + bytes.ToString());
            };

            ws.OnErrored += delegate (Exception ex, string message)
            {
                Log.Error(message, ex);
                attempts++;
                // After more than 180 errors the timer is stopped and closed, so no further
                // automatic reconnects happen. If every error came from one 20-second retry, 180 ×
                // 20 s is about an hour of attempts.
                if (attempts > 180)
                {
                    timer.Stop();
                    timer.Close();
                }
                else
                {
                    timer.Start();
                }
            };

            ws.OnClosed += delegate (int code, bool clean)
            {
                Log.Debug($"Connection closed with code {code} and clean {clean} ");
                // Close sets shouldStop before calling ws.Close, so a requested close does not
                // restart the reconnect timer.
                if (!shouldStop)
                {
                    timer.Start();
                }
            };

            ws.Connect();
        }
    }
}

/*
 * Request-response client over a PipeClient. Each request gets an id from a running counter and a
 * TaskCompletionSource stored under that id. The receive handler parses incoming JSON as a
 * ResponseMsg and completes the matching entry, and SendAndWait blocks on that entry. The
 * connection flag follows the pipe's MessengerConnected event.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.NamedPipes;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers
{
    [SupportedOSPlatform("windows")]
    class RpcClient : Disposable, IpcClient
    {
        PipeClient? client;
        long msgCount;

        public bool isConnected { get; private set; }

        readonly Dictionary<long, TaskCompletionSource<ResponseMsg>> responseCache = new();

        public RpcClient(string progId)
        {
            client = new PipeClient(progId);
            client.MessengerConnected += ClientOnMessengerConnected;
            client.MessageReceived += ClientOnMessageReceived;
        }

        private void ClientOnMessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            var response = JsonConvert.DeserializeObject<ResponseMsg>(e.message);
            if (response == null)
            {
                return;
            }

            // A response whose id has no entry is dropped. Completed entries stay in the cache.
            responseCache.GetValueOrDefault(response.id)?.SetResult(response);
        }

        private void ClientOnMessengerConnected(object? sender, bool connected)
        {
            isConnected = connected;
        }

        public bool Connect()
        {
            Log.D(nameof(RpcClient), "Awaiting connection!");
            var connectTask = new TaskCompletionSource<bool>();

            void handleConnection(object? sender, bool b)
            {
                connectTask.SetResult(b);
            }

            client.MessengerConnected += handleConnection;
            client.StartOrConnect();
            // Waits at most 3000 ms; both a timeout and a false notification give false.
            var connection = connectTask.Task.Wait(3000) && connectTask.Task.Result;
            client.MessengerConnected -= handleConnection;

            Log.D(nameof(RpcClient), $"connection: {connection}");
            return connection;
        }

        public ResponseMsg? SendAndWait(RequestMsg msg)
        {
            Log.D(nameof(RpcClient), "request: " + msg.function);
            // Returns null without sending when MessengerConnected last reported false or has
            // never fired.
            if (!isConnected)
            {
                return null;
            }

            // Ids start at 0 and rise by one per sent request; for example, the third request
            // carries id 2.
            msg.id = msgCount++;

            var complete = new TaskCompletionSource<ResponseMsg>();
            responseCache[msg.id] = complete;
            client?.Send(JsonConvert.SerializeObject(msg));
            // Waits up to 2000 ms. A response that arrives later still completes the cached task,
            // but this call has already returned null.
            complete.Task.Wait(2000);

            return complete.Task.IsCompleted ? complete.Task.Result : null;
        }

        public void Disconnect()
        {
            client?.Dispose();
            client = null;
        }

        protected override void DisposeManaged()
        {
            Disconnect();
        }
    }
}

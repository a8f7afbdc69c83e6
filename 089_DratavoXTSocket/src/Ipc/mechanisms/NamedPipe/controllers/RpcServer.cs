/*
 * Server side of the pipe RPC. Each incoming message is parsed as a RequestMsg and dispatched by
 * its function name to the matching IpcServerAdapter method. The result goes back as a ResponseMsg
 * with the same id and function, so the client can pair it with its waiting call. Start only
 * begins waiting for a client; messages flow once the PipeServer reports a connection.
 */
using System;
using System.Runtime.Versioning;
using Newtonsoft.Json;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.adapters;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.models;
using Dratavo.XTSocket.NamedPipes;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers
{
    [SupportedOSPlatform("windows")]
    class RpcServer : Disposable
    {
        IpcServerAdapter? iRequest;
        PipeServer? server;
        /// <summary>
        /// Holds the last MessengerConnected value, and responses are written only while it is
        /// true.
        /// </summary>
        bool isConnected;
        readonly object lockObj = new();

        public RpcServer(Ipc.interfaces.Ipc iRequest, string progId)
        {
            this.iRequest = new IpcServerAdapter(iRequest);
            server = new PipeServer(progId);
            server.MessageReceived += ServerOnMessageReceived;
            server.MessengerConnected += ServerOnMessengerConnected;
            Log.D(nameof(RpcServer), "server started at ProgID: " + progId);
        }

        public void Start()
        {
            server?.StartOrConnect();
        }

        private void ServerOnMessengerConnected(object? sender, bool connected)
        {
            Log.I(nameof(RpcServer), $"Client connected?: {connected}");
            isConnected = connected;
        }

        private void ServerOnMessageReceived(object? b, MessageReceivedEventArgs e)
        {
            Log.D(nameof(RpcServer), "got msg: " + e.message);
            var request = JsonConvert.DeserializeObject<RequestMsg>(e.message);
            var result = CallMethod(request!);
            SendResponse(request!, result);
        }

        private void SendResponse(RequestMsg request, object? response)
        {
            var msg = new ResponseMsg
            {
                function = request.function,
                id = request.id,
                output = response
            };

            // If the client has dropped, the result is discarded instead of being written to the
            // pipe.
            if (isConnected)
            {
                server?.Send(JsonConvert.SerializeObject(msg));
            }
        }

        private object? CallMethod(RequestMsg request)
        {
            // The lock lets only one adapter call run at a time, even when messages arrive on
            // different threads.
            lock (lockObj)
            {
                // Wire names are the Ipc interface method names taken through nameof, so renaming
                // an interface method changes the protocol. An unknown name throws
                // ArgumentOutOfRangeException inside the message handler, and no response is sent.
                return request.function switch
                {
                    nameof(Ipc.interfaces.Ipc.GetSchema) => iRequest?.GetSchema(request),
                    nameof(Ipc.interfaces.Ipc.Subscribe) => iRequest?.Subscribe(request),
                    nameof(Ipc.interfaces.Ipc.GetInfo) => iRequest?.GetInfo(request),
                    nameof(Ipc.interfaces.Ipc.Init) => iRequest?.Init(request),
                    nameof(Ipc.interfaces.Ipc.RequestData) => iRequest?.RequestData(request),
                    nameof(Ipc.interfaces.Ipc.RegisterCallBack) => iRequest?.RegisterCallBack(request),
                    nameof(Ipc.interfaces.Ipc.UnregisterCallBack) => iRequest?.UnregisterCallBack(request),
                    nameof(Ipc.interfaces.Ipc.IsValidationEnabled) => iRequest?.IsValidationEnabled(request),
                    nameof(Ipc.interfaces.Ipc.GetSocketVersion) => iRequest?.GetSocketVersion(request),
                    _ => throw new ArgumentOutOfRangeException(request.function)
                };
            }
        }

        /// <summary>
        /// Unhooks both handlers before disposing the pipe, so no later event reaches this object,
        /// then drops both references. After that, CallMethod yields null for every known function.
        /// </summary>
        protected override void DisposeManaged()
        {
            if (server is not null)
            {
                server.MessageReceived -= ServerOnMessageReceived;
                server.MessengerConnected -= ServerOnMessengerConnected;
                server.Dispose();
            }

            server = null;

            iRequest = null;
        }
    }
}

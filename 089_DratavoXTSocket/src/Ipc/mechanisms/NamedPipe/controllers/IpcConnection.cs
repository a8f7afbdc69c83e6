/*
 * Client-side IPC connection over named pipes. Connect asks ConnectionController for an RpcClient
 * on the ProgId. On success it wraps that client in an IpcClientAdapter, and every interface call
 * is forwarded to the adapter. Before a successful Connect, each forwarding method returns null
 * instead of a response.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.Ipc.interfaces;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.adapters;
using Dratavo.XTSocket.Ipc.models;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers
{
    [SupportedOSPlatform("windows")]
    class IpcConnection : Disposable, IIpcConnection
    {
        readonly ConnectionController connController = new();

        /// <summary>
        /// Set only by a successful Connect and null until then; the forwarding methods pass that
        /// null on as their result.
        /// </summary>
        public Ipc.interfaces.Ipc? iRequest { get; private set; }

        public XTSResponse? GetSchema()
        {
            return iRequest?.GetSchema();
        }

        public XTSResponse? Subscribe(List<string> values)
        {
            return iRequest?.Subscribe(values);
        }

        public XTSResponse? Init(JObject parameters)
        {
            return iRequest?.Init(parameters);
        }

        public XTSResponse? GetInfo(List<Request> attributes)
        {
            return iRequest?.GetInfo(attributes);
        }

        public Dictionary<string, XTSResponse>? RequestData(List<Request> requests)
        {
            return iRequest?.RequestData(requests);
        }

        public XTSResponse? RegisterCallBack(IResponse callback)
        {
            return iRequest?.RegisterCallBack(callback);
        }

        public XTSResponse? UnregisterCallBack()
        {
            return iRequest?.UnregisterCallBack();
        }

        public XTSResponse? IsValidationEnabled()
        {
            return iRequest?.IsValidationEnabled();
        }

        public XTSResponse? GetSocketVersion()
        {
            return iRequest?.GetSocketVersion();
        }

        /// <summary>
        /// Returns this connection as the Ipc on success, or null when the pipe did not report a
        /// connection within RpcClient's three-second wait.
        /// </summary>
        public Ipc.interfaces.Ipc? Connect(string progId)
        {
            Log.D("Ipc", "Connect");
            var isConnected = connController.Connect(progId);
            if (!isConnected)
            {
                return null;
            }

            iRequest = new IpcClientAdapter(connController.client!);
            if (iRequest == null)
            {
                return null;
            }

            return this;
        }

        /// <summary>
        /// Disposes the adapter first, then the controller that owns the underlying RpcClient.
        /// </summary>
        protected override void DisposeManaged()
        {
            iRequest?.Dispose();
            connController.Dispose();
        }
    }
}

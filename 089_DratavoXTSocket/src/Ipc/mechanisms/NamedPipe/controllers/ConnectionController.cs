/*
 * Holds the RpcClient for a client-side connection. Connect creates an RpcClient for the ProgId,
 * stores it even when connecting fails, and returns the client's connection result. Disposing the
 * controller disposes and clears the stored client.
 */
using System.Runtime.Versioning;
using Dratavo.XTSocket.Ipc.controller;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers
{
    [SupportedOSPlatform("windows")]
    class ConnectionController : Disposable
    {
        public RpcClient? client { get; private set; }

        public bool Connect(string progId)
        {
            Log.D(nameof(ConnectionController), "Connect " + progId);
            client = new RpcClient(progId);
            return client.Connect();
        }

        void Disconnect()
        {
            Log.D(nameof(ConnectionController), "Disconnect");
            client?.Dispose();
            client = null;
        }

        protected override void DisposeManaged()
        {
            Disconnect();
        }
    }
}

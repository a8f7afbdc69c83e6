// Stand-in for Dratavo.TelnoNex.DeploymentServer.Server (the deployment server's comm end point), declared nowhere
// in this tree: its WebSocket service and the comm environment of the connections it opens.
using System;
using System.Net;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DeploymentServer
{
    /// <summary>
    /// Accepts WebSocket clients on an HTTP listener and hands each connection to <see cref="WebSocketProtocol"/>.
    /// </summary>
    public class Server : IDisposable
    {
        private HttpListener listener;

        public Server()
        {
            Environment.Configuration.Protocol = Protocol;
            Protocol.Start();
        }

        /// <summary>Comm environment of the connections this server opens to other servers.</summary>
        public CommEnvironment Environment { get; } = new CommEnvironment();

        /// <summary>Comm message protocol of those connections.</summary>
        public MessageProtocolHandler Protocol { get; } = new MessageProtocolHandler { Name = "DeploymentServer" };

        /// <summary>Host name of the listener prefix; "+" takes every address.</summary>
        public string Host { get; set; } = "+";

        /// <summary>Handler of accepted WebSocket connections (web remote-control requests by default).</summary>
        public IProtocolHandler WebSocketProtocol { get; set; } = new WebRemoteControlHandler();

        /// <summary>Checks the upgrade request of a new connection; a false answer refuses it with 401.</summary>
        public Func<IConnection, HttpListenerRequest, bool> Authenticate { get; set; }

        public void StartWebSocketService(string servicePath, int port, bool secure)
        {
            if (listener != null)
            {
                throw new InvalidOperationException("WebSocket service already started");
            }
            var path = "/" + (servicePath ?? string.Empty).Trim('/');
            var prefix = $"{(secure ? "https" : "http")}://{Host}:{port}{path.TrimEnd('/')}/";
            var newListener = new HttpListener();
            newListener.Prefixes.Add(prefix);
            newListener.Start();
            listener = newListener;
            Log.Event($"Server: WebSocket service listening on {prefix}");
            _ = AcceptLoopAsync(newListener);
        }

        public void StopWebSocketService()
        {
            var current = listener;
            listener = null;
            if (current?.IsListening == true)
            {
                current.Stop();
                Log.Event("Server: WebSocket service stopped");
            }
        }

        public void Dispose()
        {
            StopWebSocketService();
            Protocol.Dispose();
            GC.SuppressFinalize(this);
        }

        private async Task AcceptLoopAsync(HttpListener current)
        {
            while (listener == current)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                _ = AcceptAsync(context);
            }
        }

        private async Task AcceptAsync(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            var connection = new WebSocketConnection { CustomProtocol = WebSocketProtocol };
            if (Authenticate != null && !Authenticate(connection, context.Request))
            {
                context.Response.StatusCode = 401;
                context.Response.Close();
                return;
            }

            try
            {
                var webSocketContext = await context.AcceptWebSocketAsync(null).ConfigureAwait(false);
                await connection.RunAsync(webSocketContext.WebSocket, context.Request.LocalEndPoint, context.Request.RemoteEndPoint).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Server: WebSocket connection from {context.Request.RemoteEndPoint} failed: {ex.Message}");
                connection.Close();
            }
        }
    }
}

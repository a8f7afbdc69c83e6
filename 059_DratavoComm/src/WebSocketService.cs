using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// Implements a web service listening and accepting websocket connections
    /// </summary>
    public class WebSocketService
    {
        readonly ConnectionConfiguration config;
        readonly ConnectionIdManager idManager;
        readonly IBufferManager buffermgr;
        HttpListener listenerInst;

        /// <summary>
        /// Constructor
        /// </summary>
        public WebSocketService(ConnectionConfiguration config, ConnectionIdManager idmgr, IBufferManager buffermgr)
        {
            this.config = config;
            this.idManager = idmgr;
            this.buffermgr = buffermgr;
        }

        /// <summary>
        /// Gets or sets the keepalive interval of accepted connections
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>
        /// Start listening on specified servicePath and port
        /// </summary>
        /// <param name="servicePath">Service path</param>
        /// <param name="port">Port number, either 80 or 443</param>
        /// <param name="secure">Accept HTTPS</param>
        public void Start(string servicePath, int port = 443, bool secure = true)
        {
            // asynchronously start the service
            _ = RunAsync(servicePath, port, secure);
        }

        /// <summary>
        /// Async task start listening on specified servicePath and port
        /// </summary>
        /// <param name="servicePath">Service path</param>
        /// <param name="port">Port number, either 80 or 443</param>
        /// <param name="secure">Accept HTTPS</param>
        public async Task RunAsync(string servicePath, int port = 443, bool secure = true)
        {
            string scheme = secure ? "https" : "http";
            string prefix = $"{scheme}://+:{port}{servicePath}";

            try
            {
                Log.Event($"WebSocketService: Start listening on {prefix}");

                // The listener is also stored in a field so that Stop can reach it from another
                // thread while this method is blocked in GetContextAsync.
                using (HttpListener listener = listenerInst = new HttpListener())
                {
                    listener.Prefixes.Add(prefix);
                    listener.Start();

                    while (true)
                    {
                        try
                        {
                            WebSocketConnection wsConnection;

                            Log.Debug("WebSocketService: Waiting for request...");
                            var context = await listener.GetContextAsync();

                            if (!context.Request.IsWebSocketRequest)
                            {
                                Log.Error($"WebSocketService: Invalid request received from {context.Request.RemoteEndPoint}: {context.Request.Url}");
                                // A plain request is logged, answered with 400 and closed, or
                                // aborted when the client has already gone. The loop keeps listening.
                                context.Response.StatusCode = 400;
                                try
                                {
                                    context.Response.Close();
                                }
                                catch (HttpListenerException)
                                {
                                    context.Response.Abort();
                                }
                                continue;
                            }

                            // Each accepted request gets its own connection object sharing the
                            // same configuration, id manager and buffer manager. Process is not
                            // awaited, so the loop returns to waiting at once and one slow
                            // connection does not hold up the next accept.
                            wsConnection = new WebSocketConnection(config, idManager, buffermgr);
                            wsConnection.Process(context, KeepAliveInterval);
                        }
                        catch (Exception ex)
                        {
                            // Any failure here ends the loop, including the exception
                            // GetContextAsync raises once Stop has called listener.Stop. After
                            // that the listener is disposed and the service has to be started
                            // again.
                            Log.Error($"WebSocketService: Error waiting request: {ex}");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"WebSocketService: Error starting service on: {prefix}: {ex}");
                // A start failure, such as a bad prefix or a port already in use, is rethrown.
                // When called through Start, the task is discarded, so only the log records it.
                throw;
            }

            // This is reached only after the loop breaks. A later Stop then finds no listener and
            // does nothing.
            listenerInst = null;
            Log.Event("WebSocketService: Service stopped");
        }

        /// <summary>
        /// Stop service
        /// </summary>
        public void Stop()
        {
            try
            {
                var listener = listenerInst;
                // The field is read once into a local because RunAsync may set it to null at any
                // time. A listener that is already stopped or not yet started is skipped.
                if (listener?.IsListening == true)
                {
                    Log.Event("WebSocketService: Stopping service");
                    listener.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"WebSocketService: Error stopping service: {ex}");
            }
        }
    }
}
